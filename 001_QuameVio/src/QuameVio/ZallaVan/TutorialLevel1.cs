/*
 * Runs a two-step guided intro. It plays a welcome voice clip when the bubble shooter's intro
 * starts. On turn 1 it dims the screen and shows prefab1, a tooltip and an arrow. On turn 2 it
 * shows prefab2 with a second tooltip and arrow, and turns shooter input off. The next tap start
 * hides both steps' elements, which also turns input back on. The dim, tooltip and arrow are
 * shared tutorial objects, so each Show call sets their position, text and parent again.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class TutorialLevel1 : BaseTutorialController
	{
		public string speechBubbleText1;

		public Transform prefab1;

		public string speechBubbleText2;

		public Transform prefab2;

		public Vector2 arrowPosition;

		private const float TOOLTIP_Y_POS = 463f;

		private const float STEP_1_ARROW_Y_POS = -210f;

		[SerializeField]
		private AudioClip welcomeVO;

		[SerializeField]
		private AudioClip step1VO;

		[SerializeField]
		private AudioClip step2VO;

		protected override void Bind()
		{
			base.Bind();
			// OnIntroStarted unsubscribes itself, so the welcome clip plays at most once for each
			// Bind.
			tutorial.game.zallavanBubbleShooter.bubbleShooter.IntroEventStart += OnIntroStarted;
		}

		private void OnIntroStarted()
		{
			// Unity's bool check on the clip skips playback when no clip is assigned in the
			// Inspector.
			if (welcomeVO)
			{
				AudioManager.instance.PlaySoundEffect(welcomeVO);
			}
			tutorial.game.zallavanBubbleShooter.bubbleShooter.IntroEventStart -= OnIntroStarted;
		}

		protected override void OnTurnStart(int turn)
		{
			base.OnTurnStart(turn);
			// Turns other than 1 and 2 get only the base behavior.
			switch (turn)
			{
			case 1:
				ShowStep1();
				break;
			case 2:
				ShowStep2();
				break;
			}
		}

		private void ShowStep1()
		{
			Sony.Analytics.Tutorial_Event(TutorialNames.tapToThrow1);
			if (step1VO)
			{
				AudioManager.instance.PlaySoundEffect(step1VO);
			}
			tutorial.dim.isOn = true;
			tutorial.scrimSolid = false;
			ShowPrefab(prefab1);
			tutorial.tutorialTooltip.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, TOOLTIP_Y_POS);
			tutorial.tutorialTooltip.localizationKey = speechBubbleText1;
			tutorial.tutorialTooltip.showButton = false;
			tutorial.tutorialTooltip.isOn = true;
			RectTransform arrow = tutorial.tutorialArrow.GetComponent<RectTransform>();
			// The arrow is reparented before anchoredPosition is set, so the -210 offset is
			// measured from centerAnchor.
			arrow.SetParent(tutorial.centerAnchor);
			arrow.anchoredPosition = new Vector2(0f, STEP_1_ARROW_Y_POS);
			arrow.localRotation = Quaternion.Euler(0f, 0f, 0f);
			tutorial.tutorialArrow.isOn = true;
		}

		protected override void OnTapStart()
		{
			// Both hides run on every tap start whichever step is showing; HideStep2 also sets
			// inputEnabled to true, even after step 1.
			HideStep1();
			HideStep2();
		}

		private void HideStep1()
		{
			HidePrefab();
			tutorial.dim.isOn = false;
			tutorial.tutorialTooltip.isOn = false;
			tutorial.tutorialArrow.isOn = false;
		}

		private void ShowStep2()
		{
			Sony.Analytics.Tutorial_Event(TutorialNames.matchThreeToPop);
			if (step2VO)
			{
				AudioManager.instance.PlaySoundEffect(step2VO);
			}
			tutorial.dim.isOn = true;
			ShowPrefab(prefab2);
			// Input stays off until the next tap start reaches HideStep2.
			tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = false;
			tutorial.tutorialTooltip.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, TOOLTIP_Y_POS);
			tutorial.tutorialTooltip.localizationKey = speechBubbleText2;
			tutorial.tutorialTooltip.isOn = true;
			RectTransform arrow = tutorial.tutorialArrow.GetComponent<RectTransform>();
			arrow.SetParent(tutorial.centerAnchor);
			arrow.anchoredPosition = arrowPosition;
			arrow.localRotation = Quaternion.Euler(0f, 0f, 0f);
			tutorial.tutorialArrow.isOn = true;
		}

		private void HideStep2()
		{
			HidePrefab();
			tutorial.dim.isOn = false;
			tutorial.tutorialTooltip.isOn = false;
			tutorial.tutorialArrow.isOn = false;
			tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = true;
		}
	}
}
