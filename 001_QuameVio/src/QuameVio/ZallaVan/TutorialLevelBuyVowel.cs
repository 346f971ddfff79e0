/*
 * Guides a vowel purchase. Turn 1 dims the screen, shows a tooltip and an arrow, and clones the
 * HUD vowel button under centerAnchor. Update keeps the clone at the real button's position. A
 * click on the clone invokes the real button's onClick, then hides step 1 and destroys the clone.
 * It then moves the arrow onto the active popup and counts a step. HideVowelArrow, added to the
 * real button, hides that arrow later.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
	public class TutorialLevelBuyVowel : BaseTutorialController
	{
		public string speechBubbleText1;

		public Vector2 arrowPosition1;

		public Vector3 arrowRotation1;

		public Vector2 arrowPosition2;

		public Vector3 arrowRotation2;

		private Button vowelFake;

		/// <summary>
		/// OnTapStart hides only when this is above 1; one clone click moves it from 0 to 1, so 1
		/// &gt; 1 is false and taps do not hide.
		/// </summary>
		private int steps;

		private void Update()
		{
			if (vowelFake != null)
			{
				// Runs every frame while the clone exists, keeping it over the real button if that
				// button moves.
				vowelFake.transform.position = tutorial.game.zallaVanGameplayHud.vowelButton.transform.position;
			}
		}

		protected override void OnTurnStart(int turn)
		{
			if (turn == 1)
			{
				ShowStep1Elements();
			}
		}

		protected override void OnTapStart()
		{
			if (steps > 1)
			{
				HideStep1Elements();
			}
		}

		private void ShowStep1Elements()
		{
			Sony.Analytics.Tutorial_Event(TutorialNames.buyVowel);
			tutorial.tutorialTooltip.localizationKey = speechBubbleText1;
			tutorial.tutorialTooltip.showButton = false;
			tutorial.tutorialTooltip.isOn = true;
			tutorial.dim.isOn = true;
			RectTransform arrow = tutorial.tutorialArrow.GetComponent<RectTransform>();
			arrow.SetParent(tutorial.bottomAnchor);
			arrow.localPosition = arrowPosition1;
			arrow.localEulerAngles = arrowRotation1;
			tutorial.tutorialArrow.isOn = true;
			Button vowelButton = tutorial.game.zallaVanGameplayHud.vowelButton;
			vowelFake = Object.Instantiate(vowelButton);
			// World position is kept on reparenting, then set to the real button's position again.
			vowelFake.transform.SetParent(tutorial.centerAnchor, worldPositionStays: true);
			vowelFake.transform.position = vowelButton.transform.position;
			vowelFake.transform.localScale = Vector3.one * 0.9f;
			// Added first, so the real button's handlers run before OnVowelButtonClicked.
			vowelFake.onClick.AddListener(vowelButton.onClick.Invoke);
			vowelFake.onClick.AddListener(OnVowelButtonClicked);
		}

		private void ShowStep2Elements()
		{
			RectTransform arrow = tutorial.tutorialArrow.GetComponent<RectTransform>();
			// activePopup must be non-null when this runs, or the access throws.
			arrow.SetParent(QuameVio.BubbleShooter.PopupService.instance.activePopup.gameObject.transform);
			arrow.localPosition = arrowPosition2;
			arrow.localEulerAngles = arrowRotation2;
			tutorial.tutorialArrow.isOn = true;
			// After this, any click of the real vowel button hides the arrow.
			tutorial.game.zallaVanGameplayHud.vowelButton.onClick.AddListener(HideVowelArrow);
		}

		private void HideVowelArrow()
		{
			tutorial.tutorialArrow.isOn = false;
		}

		private void OnVowelButtonClicked()
		{
			HideStep1Elements();
			ShowStep2Elements();
			steps++;
		}

		private void HideStep1Elements()
		{
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.shootingLocked = false;
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleQueue.swappingLocked = false;
			tutorial.game.zallaVanGameplayHud.superButtonLocked = false;
			tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = true;
			tutorial.tutorialTooltip.isOn = false;
			tutorial.tutorialArrow.isOn = false;
			tutorial.dim.isOn = false;
			if (vowelFake != null)
			{
				// Clears both listeners added in ShowStep1Elements before the clone is destroyed.
				vowelFake.onClick.RemoveAllListeners();
				Object.Destroy(vowelFake.gameObject);
			}
		}

		public override bool HasPrefab()
		{
			// The clone counts as a shown prefab, on top of whatever base.HasPrefab checks.
			if (vowelFake != null)
			{
				return true;
			}
			return base.HasPrefab();
		}
	}
}
