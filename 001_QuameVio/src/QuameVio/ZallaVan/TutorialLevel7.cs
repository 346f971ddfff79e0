using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class TutorialLevel7 : BaseTutorialController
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
			Sony.Analytics.Tutorial_Event(TutorialNames.buyVowel);
			tutorial.tutorialTooltip.localizationKey = speechBubbleText1;
			tutorial.tutorialTooltip.showButton = false;
			tutorial.tutorialTooltip.isOn = true;
			if (step1VO)
			{
				AudioManager.instance.PlaySoundEffect(step1VO);
			}
			RectTransform arrow = tutorial.tutorialArrow.GetComponent<RectTransform>();
			arrow.SetParent(tutorial.bottomAnchor);
			arrow.anchoredPosition = new Vector2(350f, 100f);
			arrow.localRotation = Quaternion.Euler(0f, 0f, 0f);
			tutorial.tutorialArrow.isOn = true;
			tutorial.game.zallaVanGameplayHud.VowelButtonClickEvent += OnVowelButtonClicked;
		}

		protected override void OnAimingStarted(int turn)
		{
			// Only turn 1 aiming hides here, unlike TutorialLevel6, which hides on any turn.
			if (turn == 1)
			{
				HideStep1Elements();
			}
		}

		private void OnVowelButtonClicked()
		{
			HideStep1Elements();
		}

		private void HideStep1Elements()
		{
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.shootingLocked = false;
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleQueue.swappingLocked = false;
			// The super-button lock is cleared here as well as the shooter locks.
			tutorial.game.zallaVanGameplayHud.superButtonLocked = false;
			tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = true;
			tutorial.tutorialTooltip.isOn = false;
			tutorial.tutorialArrow.isOn = false;
			tutorial.game.zallaVanGameplayHud.VowelButtonClickEvent -= OnVowelButtonClicked;
		}
	}
}
