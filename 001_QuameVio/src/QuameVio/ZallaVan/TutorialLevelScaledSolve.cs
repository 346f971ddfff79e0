using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;

namespace QuameVio.ZallaVan{
	/// <summary>
	/// Shows a Solve-button tutorial once, on the first turn start with two good letters left. If
	/// the super meter is full then, it waits until an inserted bubble clears that state and shows
	/// on the following turn start. Showing waits for shooter input, locks shooting, highlights the
	/// word board, grants a Solve booster if the player has none and places a copy of the Solve
	/// button. Clicking the copy fires the real button, then restores input and takes back the
	/// granted booster if it wasn't spent.
	/// </summary>
	public class TutorialLevelScaledSolve : BaseTutorialController {

		public string speechBubbleTextHalfFull;
		public Vector2 arrowPosition;
		public Vector3 arrowRotation;

		private Animator m_wordboard;
		RectTransform arrow;

		Button solveFake;
		private int step;
		private bool tutorialReady;

		//Dif from past tutorials, this tutorial doesn't pause the game,
		// so when super shows up we just say tutorial is not ready then.
		private bool superShowing = false;

		private int numberOfSolves;

		protected override void OnTurnStart(int turn) {
			// A deferred show runs on the first turn start after superShowing has cleared.
			if (tutorialReady && !superShowing) {
				tutorialReady = false;
				StartCoroutine (WaitForControlThenShow ());
			} else if (tutorial.game.zallavanBubbleShooter.goodLettersRemaining == 2) {
				// step makes this run once. E.g. with super full it only sets tutorialReady; after
				// a bubble insert clears superShowing, the next turn start shows it.
				if (step == 0) {
					if(superShowing){
						tutorialReady = true;
					} else {
						StartCoroutine (WaitForControlThenShow ());
					}
					step++;
				}
			}
		}

		private IEnumerator WaitForControlThenShow(){
			LogIt.Jones ("Started", null);
			// The do-while waits at least one frame, then checks at the end of each frame until
			// inputEnabled is true.
			do{
				yield return new WaitForEndOfFrame ();
				LogIt.Jones ("Waiting for user input", null);
			} while(!tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled);
			LogIt.Jones ("Done Showing", null);

			ShowStep1Elements ();
		}

		protected override void OnSuperFillChanged(float fill) {
			if (fill >= 1) {
				superShowing = true;
			}
		}

		protected override void OnBubbleInserted(IBubble bubble){
			superShowing = false;
		}

		[ContextMenu("Show Step 1")]
		private void ShowStep1Elements() {
			tutorial.tutorialTooltip.localizationKey = speechBubbleTextHalfFull;
			tutorial.tutorialTooltip.showButton = false;
			tutorial.tutorialTooltip.isOn = true;
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.shootingLocked = true;

			m_wordboard = tutorial.game.zallavanBubbleShooter.wordBoard.GetComponent<Animator>();
			if (m_wordboard != null) {
				m_wordboard.SetBool("Tutorial",true);
			}

			tutorial.game.zallavanBubbleShooter.wordBoard.SetSortingLayerAbove (true);

			SetArrow ();

			// Pre-grant count, compared in HideElements to decide whether to take the free booster
			// back.
			numberOfSolves = SaveService.instance.playerData.GetTrackedBoosterQuantity(TrackedBoosterType.Ingame_Solve);
			if (numberOfSolves < 1) {
				SaveService.instance.playerData.ModifyTrackedBoosterQuantity (TrackedBoosterType.Ingame_Solve, 1);
			}


			Button solveButton = tutorial.game.zallaVanGameplayHud.scaledSolveButton;

			GameObject fake = Instantiate<GameObject> (solveButton.gameObject);
			fake.name = "SolveButtonFAKE";
			solveFake = fake.GetComponentInChildren<Button> ();
			// Clears runtime listeners on the clone, then routes clicks to the real button's
			// onClick followed by HideElements.
			solveFake.onClick.RemoveAllListeners (); 
			solveFake.transform.SetParent (tutorial.centerAnchor, true);
			solveFake.transform.position = solveButton.transform.position + new Vector3(0,0,-.1f);
			solveFake.transform.localScale = Vector3.one * 0.9f;
			solveFake.onClick.AddListener (solveButton.onClick.Invoke);
			solveFake.onClick.AddListener (HideElements);
			solveFake.interactable = true;

			tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = false;

		}


		[ContextMenu("Hide elements")]
		private void HideElements(){
			// E.g. with 0 owned and 1 granted, numberOfSolves is 0: if the solve wasn't spent the
			// count is 1 and one is removed, and if it was spent the count is 0 and nothing
			// changes. With 3 owned, none is granted and none is removed.
			if (SaveService.instance.playerData.GetTrackedBoosterQuantity (TrackedBoosterType.Ingame_Solve) > numberOfSolves) {
				SaveService.instance.playerData.ModifyTrackedBoosterQuantity (TrackedBoosterType.Ingame_Solve, -1);
			}

			tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = true;
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.shootingLocked = false;		
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleQueue.swappingLocked = false;		
			tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = true;		
			tutorial.tutorialTooltip.isOn = false;
			tutorial.tutorialArrow.isOn = false;
			tutorial.dim.isOn = false;

			if (solveFake != null){
				solveFake.onClick.RemoveAllListeners ();
				Destroy(solveFake.gameObject);
			}

			if (m_wordboard != null) {
				m_wordboard.SetBool("Tutorial",false);
			}

			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.shootingLocked = false;		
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
