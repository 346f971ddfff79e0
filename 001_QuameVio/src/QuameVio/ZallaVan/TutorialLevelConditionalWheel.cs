using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using DG.Tweening;

namespace QuameVio.ZallaVan{
	/// <summary>
	/// Two-step tutorial driven by the steps counter. When the super meter first reaches half, a
	/// coroutine waits 0.5 s and then shows a tooltip over the dim with copies of the super button
	/// and its fill meter. The next inserted bubble moves the tooltip and shows a copy of the
	/// launcher with an arrow. Starting a tap or aim hides everything, destroys the copies and
	/// unlocks shooter input.
	/// </summary>
	public class TutorialLevelConditionalWheel : BaseTutorialController {
		public string speechBubbleTextHalfFull;
		public string speechBubbleText2;
		RectTransform arrow;
		/// <summary>
		/// 0 means waiting for half fill, 1 means waiting for a bubble insert, 2 means done; each
		/// step advances once.
		/// </summary>
		private int steps = 0;
		SuperButton superFake;
		ImageFillMeter superFillFake;

		public Vector2 arrowPos;
		public Vector2 toolPos;
		public FakeBubbleLauncherFTUE fakeLauncherPrefab;

		private FakeBubbleLauncherFTUE launcherFake;

		//only used by the tutorial 
		public Vector2 oldToolPos;

		protected override void OnSuperFillChanged(float fill) {
			if (fill >= 0.5f) {
				// steps is raised right after StartCoroutine, not after the delay, so fill changes
				// during the wait don't start a second coroutine.
				if(steps == 0){
					StartCoroutine(ShowStep1Elements());
					steps++;
				}
			}
		}

		protected override void OnBubbleInserted(IBubble bubble){
			if(steps == 1){
				ShowStep2Elements();
				steps++;
			}
		}

		[ContextMenu("Show Step 1")]
		private IEnumerator ShowStep1Elements() {

			yield return new WaitForSeconds(0.5f);

			tutorial.tutorialTooltip.localizationKey = speechBubbleTextHalfFull;
			tutorial.tutorialTooltip.showButton = true;
			tutorial.tutorialTooltip.isOn = true;
			tutorial.dim.isOn = true;

			SuperButton tempSuper= tutorial.game.zallaVanGameplayHud.superButton;
			ImageFillMeter tempSuperFill = tutorial.game.zallaVanGameplayHud.superButton.FillMeter;

			// SetParent with true keeps the world position; each copy is then placed exactly over
			// its original, and the fill copy takes the real meter's current fillAmount.
			superFillFake = Instantiate<ImageFillMeter> (tempSuperFill);
			superFillFake.transform.SetParent (tutorial.centerAnchor, true);
			superFillFake.transform.position = tempSuperFill.transform.position;
			superFillFake.transform.localScale = Vector3.one;
			superFillFake.fillAmount = tempSuperFill.fillAmount;

			superFake = Instantiate<SuperButton> (tempSuper);
			superFake.transform.SetParent (tutorial.centerAnchor, true);
			superFake.transform.position = tempSuper.transform.position;
			superFake.transform.localScale = Vector3.one * 0.9f;
		}

		[ContextMenu("Show Step 2")]
		private void ShowStep2Elements() {
			Sony.Analytics.Tutorial_Event(TutorialNames.fillSpinMeter);

			// Saved so HideElements can put the tooltip back; toolPos is applied as a world
			// position.
			oldToolPos = tutorial.tutorialTooltip.transform.position;
			tutorial.tutorialTooltip.transform.position = toolPos;
			tutorial.tutorialTooltip.localizationKey = speechBubbleText2;
			tutorial.tutorialTooltip.showButton = false;
			tutorial.tutorialTooltip.isOn = true;
			tutorial.dim.isOn = true;
			// Lets clicks pass through the dim while this step is shown.
			tutorial.scrimSolid = false;

			BubbleQueue queue = tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleQueue;

			launcherFake = Instantiate<FakeBubbleLauncherFTUE> (fakeLauncherPrefab);
			launcherFake.transform.SetParent (tutorial.centerAnchor);
			launcherFake.transform.position = queue.transform.GetChild(0).position;
			// Keeps the local x and y under the anchor but zeroes the local z.
			launcherFake.transform.localPosition = new Vector3 (launcherFake.transform.localPosition.x, launcherFake.transform.localPosition.y, 0f);
			launcherFake.transform.localScale = Vector3.one * 110f;
			launcherFake.firstBubble.sprite = queue.bubbles [0].bubbleArt.transform.GetComponentInChildren<SpriteRenderer>().sprite;
			launcherFake.secondBubble.sprite = queue.bubbles [1].bubbleArt.transform.GetComponentInChildren<SpriteRenderer>().sprite;
			// Shows the queue's count minus one, e.g. 10 queued bubbles read "9".
			launcherFake.counterText.text = (queue.bubbleCount - 1).ToString();
			launcherFake.arrowObject.SetActive (false);
			launcherFake.swapAnimationObject.SetActive (false);
						
			RectTransform arrow = tutorial.tutorialArrow.GetComponent<RectTransform> ();
			arrow.SetParent (tutorial.centerAnchor);
			arrow.anchoredPosition = arrowPos;
			arrow.localRotation = Quaternion.Euler(0, 0, 0);
			tutorial.tutorialArrow.isOn = true;
		}

		protected override void OnTapStart(){
			HideElements ();
		}

		protected override void OnAimingStarted(int turn){
			HideElements ();
		}
						
		/// <summary>
		/// Runs on every tap start and aim start. The null checks skip copies that were never made
		/// or are already destroyed, since Unity's equality treats destroyed objects as null.
		/// </summary>
		[ContextMenu("Hide elements")]
		private void HideElements(){
			tutorial.tutorialTooltip.transform.position = oldToolPos;
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.shootingLocked = false;		
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleQueue.swappingLocked = false;		
			tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = true;		
			tutorial.tutorialTooltip.isOn = false;
			tutorial.tutorialArrow.isOn = false;
			tutorial.dim.isOn = false;

			if (superFake != null){
				Destroy(superFake.gameObject);
			}

			if (superFillFake != null) {
				Destroy (superFillFake.gameObject);
			}

			if (launcherFake != null) {
				Destroy (launcherFake.gameObject);
			}

		}
	}
}
