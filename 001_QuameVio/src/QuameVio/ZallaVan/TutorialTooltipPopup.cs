/*
 * Tooltip popup whose text key goes to the localizer and whose button can be toggled; once its
 * intro ends, it auto-dismisses after 15 s unless the outro starts first.
 */
using System.Collections;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan{
	public class TutorialTooltipPopup : TapToClosePopup {
		[SerializeField] protected ZallaVanLocalizer localizer;
		[SerializeField] protected GameObject buttonObject; 

		Coroutine autoDismissCoroutine;

		public string localizationKey{ 
			get{
				return localizer.id;
			}
			set{
				localizer.id = value;
			}
		}

		public bool showButton {
			set{
				// A missing buttonObject is ignored.
				if(buttonObject != null){
					buttonObject.SetActive(value);
				}
			}
		}

		protected override void OnIntroEnd(){
			base.OnIntroEnd ();
			autoDismissCoroutine = StartCoroutine (AutoDismiss ());
		}

		protected override void OnOutroStart(){
			// autoDismissCoroutine is null until OnIntroEnd has run.
			if (autoDismissCoroutine != null) {
				StopCoroutine (autoDismissCoroutine);
				autoDismissCoroutine = null;
			}
			base.OnOutroStart ();
		}

		private IEnumerator AutoDismiss(){
			yield return new WaitForSeconds (15f);
			// Taps only if, after the wait, the popup is still on and still accepts taps.
			if (isOn && interactable && tappable) {
				OnTap ();
			}
		}
	}
}
