/*
 * Extension helpers that show a one-time low-bubbles tutorial popup with a display-only copy of
 * the launcher, and that trigger that copy's swap animation. Swapping is locked while the popup is
 * up and unlocked through its confirm event, which also closes the popup. The end of the popup's
 * intro resets the time scale.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
	public static class ZallaVanBubbleShooterExtentions
	{
		public static void DisplayLowBubblesFTUE(this IZallaVanBubbleShooter shooter)
		{
			// Runs only when exactly 10 bubbles remain and the popup has never been shown. The
			// flag is saved before the popup opens, so it cannot show again.
			if (shooter.bubbleShooter.bubbleQueue.bubbleCount != 10 || SaveService.instance.playerData.hasShownLowBubblesPopup)
				return;

			SaveService.instance.playerData.hasShownLowBubblesPopup = true;

			ConfirmPopup popup = PopupService.instance.GetPopup<ConfirmPopup>("LowBubblesFTUEPopup");
			popup.ConfirmEvent += CloseLowBubblesFTUE;
			popup.ConfirmEvent += shooter.bubbleShooter.bubbleQueue.UnlockSwapping;
			popup.IntroEndEvent += ResumeFTUE;

			shooter.bubbleShooter.bubbleQueue.swappingLocked = true;

			BubbleQueue queue = shooter.bubbleShooter.bubbleQueue;

			//Show a copy of the launcher on top of the popup.
			shooter.launcherFake = Object.Instantiate(shooter.fakeLauncherPrefab);
			Transform fakeTransform = shooter.launcherFake.transform;
			fakeTransform.SetParent(popup.transform);
			// The copy is placed at the queue's first child, then its z is zeroed in the popup's
			// local space. The sprite copies below need at least two entries in queue.bubbles.
			fakeTransform.position = queue.transform.GetChild(0).position;
			fakeTransform.localPosition = new Vector3(fakeTransform.localPosition.x, fakeTransform.localPosition.y, 0.0f);
			fakeTransform.localScale = Vector3.one * 110.0f;

			shooter.launcherFake.firstBubble.sprite = queue.bubbles[0].bubbleArt.transform.GetComponentInChildren<SpriteRenderer>().sprite;
			shooter.launcherFake.secondBubble.sprite = queue.bubbles[1].bubbleArt.transform.GetComponentInChildren<SpriteRenderer>().sprite;
			shooter.launcherFake.counterText.text = queue.bubbleCount.ToString();
			shooter.launcherFake.arrowObject.SetActive(false);
			shooter.launcherFake.swapAnimationObject.SetActive(false);

			shooter.bubbleShooter.bubbleQueue.LockSwapping();

			PopupService.instance.OpenPopup(popup);
		}

		private static void CloseLowBubblesFTUE()
		{
			ConfirmPopup popup = PopupService.instance.GetPopup<ConfirmPopup>("LowBubblesFTUEPopup");
			// Unsubscribes so that a later reuse of the same popup does not call these handlers
			// twice.
			popup.ConfirmEvent -= CloseLowBubblesFTUE;
			popup.IntroEndEvent -= ResumeFTUE;

			PopupService.instance.ClosePopup(popup);
		}

		private static void ResumeFTUE(IPopup popup)
		{
			// Ignores the popup argument and just resets time to normal speed.
			Time.timeScale = 1.0f;
		}

		private static void CloseSuperFTUE()
		{
			LogIt.Tom("end This FTUE", null);

			TutorialTooltipPopup popup = PopupService.instance.GetPopup<TutorialTooltipPopup>("TutorialPopup");
			if (popup == null || popup.isTransitioningIn || !popup.isOn)
				return;

			popup.IntroEndEvent -= ResumeFTUE;
			PopupService.instance.ClosePopup(popup);
		}

		public static void FakeLauncherSwap(this IZallaVanBubbleShooter shooter)
		{
			// Does nothing when no fake launcher has been created.
			if (shooter.launcherFake != null)
				shooter.launcherFake.swapAnimator.SetBool("swap", true);
		}
	}
}
