/*
 * On turn 1 it shows a tooltip and an arrow on the bottom anchor, and listens for the super
 * button. The first aiming start or super click clears the shooting, swapping and input locks,
 * hides both and unsubscribes.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class TutorialLevel6 : BaseTutorialController
	{
		public string speechBubbleText1;

		[SerializeField]
		private AudioClip step1VO;

		protected override void OnTurnStart(int turn)
		{
			if (turn == 1)
			{
				ShowStep1Elements();
			}
		}

		private void ShowStep1Elements()
		{
			Sony.Analytics.Tutorial_Event(TutorialNames.buySpin);
			tutorial.tutorialTooltip.localizationKey = speechBubbleText1;
			tutorial.tutorialTooltip.isOn = true;
			if (step1VO)
			{
				AudioManager.instance.PlaySoundEffect(step1VO);
			}
			RectTransform arrow = tutorial.tutorialArrow.GetComponent<RectTransform>();
			arrow.SetParent(tutorial.bottomAnchor);
			arrow.anchoredPosition = new Vector2(-365f, 75f);
			arrow.localRotation = Quaternion.Euler(0f, 0f, 0f);
			tutorial.tutorialArrow.isOn = true;
			tutorial.game.zallaVanGameplayHud.SuperButtonClickEvent += OnSuperButtonClicked;
		}

		/// <summary>
		/// Runs on aiming start for any turn; repeats only clear flags again, and removing a
		/// handler that is not subscribed changes nothing.
		/// </summary>
		protected override void OnAimingStarted(int turn)
		{
			HideStep1Elements();
		}

		private void OnSuperButtonClicked()
		{
			HideStep1Elements();
		}

		private void HideStep1Elements()
		{
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.shootingLocked = false;
			// The swap lock is released on the same hide as shooting.
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleQueue.swappingLocked = false;
			tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = true;
			tutorial.tutorialTooltip.isOn = false;
			tutorial.tutorialArrow.isOn = false;
			tutorial.game.zallaVanGameplayHud.SuperButtonClickEvent -= OnSuperButtonClicked;
		}
	}
}
