using UnityEngine;

namespace QuameVio.ZallaVan{
	/// <summary>
	/// On turn 1, shows a tooltip over the dim, an arrow at the bottom anchor and a copy of the
	/// super button that follows the real one each frame. Clicking the copy runs the real button's
	/// handler and then HideElements, which unlocks shooter input, hides the popups and destroys
	/// the copy.
	/// </summary>
	public class TutorialLevelMegaSpin : BaseTutorialController {

		public string speechBubbleTextHalfFull;
		public Vector2 arrowPosition;
		public Vector3 arrowRotation;

		RectTransform arrow;

		SuperButton superFake;

		protected override void OnTurnStart(int turn) {
			if (turn == 1) {
				ShowStep1Elements();
			}
		}

		[ContextMenu("Show Step 1")]
		private void ShowStep1Elements() {
			tutorial.tutorialTooltip.localizationKey = speechBubbleTextHalfFull;
			tutorial.tutorialTooltip.showButton = false;
			tutorial.tutorialTooltip.isOn = true;
			tutorial.dim.isOn = true;
			SetArrow ();

			SuperButton tempSuper= tutorial.game.zallaVanGameplayHud.superButton;

			superFake = Instantiate<SuperButton> (tempSuper);
			superFake.transform.SetParent (tutorial.centerAnchor, true);
			superFake.transform.position = tempSuper.transform.position;
			superFake.transform.localScale = Vector3.one * 0.9f;
			// Listeners run in the order added, so the real super action happens before the
			// tutorial closes.
			superFake.button.onClick.AddListener (tempSuper.OnButtonClicked);
			superFake.button.onClick.AddListener (HideElements);
		}

		void Update(){
			if (superFake != null) {
				// Re-reads the real button's position each frame so the copy stays over it.
				superFake.transform.position = tutorial.game.zallaVanGameplayHud.superButton.transform.position;
			}
		}

		[ContextMenu("Hide elements")]
		private void HideElements(){
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.shootingLocked = false;		
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleQueue.swappingLocked = false;		
			tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = true;		
			tutorial.tutorialTooltip.isOn = false;
			tutorial.tutorialArrow.isOn = false;
			tutorial.dim.isOn = false;

			if (superFake != null){
				// Listeners are removed before Destroy, which only takes effect at the end of the
				// frame.
				superFake.button.onClick.RemoveAllListeners ();
				Destroy(superFake.gameObject);
			}
		}

		[ContextMenu("Set Arrow")]
		private void SetArrow() {
			arrow = tutorial.tutorialArrow.GetComponent<RectTransform> ();
			arrow.SetParent (tutorial.bottomAnchor);
			arrow.anchoredPosition = arrowPosition;
			arrow.localRotation = Quaternion.Euler(arrowRotation);
			tutorial.tutorialArrow.isOn = true;
		}

		[ContextMenu("Set Arrow off")]
		private void SetArrowOff() {
			tutorial.tutorialArrow.isOn = false;
		}
	}
}
