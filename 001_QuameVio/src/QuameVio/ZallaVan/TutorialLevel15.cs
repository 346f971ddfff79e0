/*
 * On turn 1 it shows a tooltip and an arrow rotated 90 degrees on the bottom anchor, and listens
 * for the HUD super button. Either a tap end or a super button click hides them and clears the
 * shooting, swapping and input locks.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class TutorialLevel15 : BaseTutorialController
	{
		public string speechBubbleText1;

		[SerializeField]
		private AudioClip step1VO;

		/// <summary>
		/// Unlike TutorialLevel1, this does not call base.OnTurnStart.
		/// </summary>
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
			tutorial.tutorialTooltip.showButton = false;
			tutorial.tutorialTooltip.isOn = true;
			if (step1VO)
			{
				AudioManager.instance.PlaySoundEffect(step1VO);
			}
			RectTransform arrow = tutorial.tutorialArrow.GetComponent<RectTransform>();
			arrow.SetParent(tutorial.bottomAnchor);
			arrow.anchoredPosition = new Vector2(0f, 255f);
			arrow.localRotation = Quaternion.Euler(0f, 0f, 90f);
			tutorial.tutorialArrow.isOn = true;
			// HideStep1Elements removes this subscription, so a later super click does not hide
			// again.
			tutorial.game.zallaVanGameplayHud.SuperButtonClickEvent += OnSuperButtonClicked;
		}

		protected override void OnTapEnd()
		{
			HideStep1Elements();
		}

		private void OnSuperButtonClicked()
		{
			HideStep1Elements();
		}

		private void HideStep1Elements()
		{
			// These locks are cleared whoever set them, on the first tap end or super click.
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.shootingLocked = false;
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleQueue.swappingLocked = false;
			tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = true;
			tutorial.tutorialTooltip.isOn = false;
			tutorial.tutorialArrow.isOn = false;
			tutorial.game.zallaVanGameplayHud.SuperButtonClickEvent -= OnSuperButtonClicked;
		}
	}
}
