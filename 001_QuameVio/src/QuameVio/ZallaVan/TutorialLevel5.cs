/*
 * Teaches the bubble swap in two steps. Turn 1 shows a tooltip, a dim and prefab1, and spawns a
 * FakeBubbleLauncherFTUE over the bubble queue's first child. It copies the first two bubbles'
 * sprites and the bubble count into it. Its blocker button calls the queue's SwapGeneric and then
 * HideStep1Elements, which plays the swap animation, turns off the button and the dim raycasts,
 * and goes to step 2. Step 2 shows an arrow and turns shooter input off. m_step2Shown then lets
 * the next tap start destroy the launcher instance and turn input back on.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
	public class TutorialLevel5 : BaseTutorialController
	{
		public string speechBubbleText1;

		public Transform prefab1;

		public FakeBubbleLauncherFTUE fakeLauncherPrefab;

		/// <summary>
		/// Created in ShowStep1Elements and destroyed in HideStep2Elements.
		/// </summary>
		private FakeBubbleLauncherFTUE launcherFake;

		/// <summary>
		/// Reset in step 1, so tap starts before the swap click do nothing.
		/// </summary>
		private bool m_step2Shown;

		protected override void OnTurnStart(int turn)
		{
			if (turn == 1)
			{
				ShowStep1Elements();
				return;
			}
			if (turn != 2)
			{
				return;
			}
			// Turn 2 turns raycast blocking back on for the dim image that HideStep1Elements
			// turned off.
			Image dimImage = tutorial.dim.gameObject.GetComponentInChildren<Image>();
			if (dimImage != null)
			{
				dimImage.raycastTarget = true;
			}
		}

		private void ShowStep1Elements()
		{
			m_step2Shown = false;
			Sony.Analytics.Tutorial_Event(TutorialNames.swapBubbles);
			tutorial.tutorialTooltip.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
			tutorial.tutorialTooltip.localizationKey = speechBubbleText1;
			tutorial.tutorialTooltip.showButton = false;
			tutorial.tutorialTooltip.isOn = true;
			tutorial.dim.isOn = true;
			ShowPrefab(prefab1);
			BubbleQueue bubbleQueue = tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleQueue;
			launcherFake = Instantiate(fakeLauncherPrefab);
			launcherFake.transform.SetParent(tutorial.centerAnchor);
			// The world position is copied first; then only local z is set to 0, keeping local x
			// and y.
			launcherFake.transform.position = bubbleQueue.transform.GetChild(0).position;
			launcherFake.transform.localPosition = new Vector3(launcherFake.transform.localPosition.x, launcherFake.transform.localPosition.y, 0f);
			launcherFake.transform.localScale = Vector3.one * 110f;
			// bubbles[1] needs at least two bubbles in the queue.
			launcherFake.firstBubble.sprite = bubbleQueue.bubbles[0].bubbleArt.transform.GetComponentInChildren<SpriteRenderer>().sprite;
			launcherFake.secondBubble.sprite = bubbleQueue.bubbles[1].bubbleArt.transform.GetComponentInChildren<SpriteRenderer>().sprite;
			launcherFake.counterText.text = bubbleQueue.bubbleCount.ToString();
			// Added in this order, so the real queue swaps before the step-1 hide runs.
			launcherFake.blockerButton.onClick.AddListener(bubbleQueue.SwapGeneric);
			launcherFake.blockerButton.onClick.AddListener(HideStep1Elements);
		}

		private void HideStep1Elements()
		{
			BubbleQueue bubbleQueue = tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleQueue;
			tutorial.tutorialTooltip.isOn = false;
			tutorial.tutorialArrow.isOn = false;
			launcherFake.swapAnimator.SetBool("swap", true);
			// Both listeners are removed, and the button is made non-interactable and hidden, so a
			// second click cannot swap again.
			launcherFake.blockerButton.onClick.RemoveListener(bubbleQueue.SwapGeneric);
			launcherFake.blockerButton.onClick.RemoveListener(HideStep1Elements);
			launcherFake.blockerButton.interactable = false;
			Image blockerImage = launcherFake.blockerButton.gameObject.GetComponentInChildren<Image>();
			if (blockerImage != null)
			{
				blockerImage.raycastTarget = false;
			}
			launcherFake.blockerButton.gameObject.SetActive(false);
			launcherFake.swapAnimationObject.SetActive(false);
			launcherFake.arrowObject.SetActive(false);
			Image dimImage = tutorial.dim.gameObject.GetComponentInChildren<Image>();
			if (dimImage != null)
			{
				dimImage.raycastTarget = false;
			}
			ShowStep2Elements();
		}

		private void ShowStep2Elements()
		{
			// Input stays off until the next tap start runs HideStep2Elements.
			tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = false;
			RectTransform arrow = tutorial.tutorialArrow.GetComponent<RectTransform>();
			arrow.SetParent(tutorial.centerAnchor);
			arrow.anchoredPosition = new Vector2(0f, -20f);
			arrow.localRotation = Quaternion.Euler(0f, 0f, 0f);
			tutorial.tutorialArrow.isOn = true;
			m_step2Shown = true;
		}

		private void HideStep2Elements()
		{
			tutorial.dim.isOn = false;
			HidePrefab();
			tutorial.tutorialArrow.isOn = false;
			// Unity's null check also covers an instance that was already destroyed.
			if (launcherFake != null)
			{
				Object.Destroy(launcherFake.gameObject);
			}
			tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = true;
		}

		protected override void OnTapStart()
		{
			// Tap starts before step 2 is shown are ignored.
			if (m_step2Shown)
			{
				HideStep2Elements();
			}
		}
	}
}
