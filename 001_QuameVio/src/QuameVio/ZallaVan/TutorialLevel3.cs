/*
 * On turn 1 it shows a tooltip, a dim, prefab1, an optional voice clip and an arrow at arrowPos.
 * The next tap start hides all of them.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class TutorialLevel3 : BaseTutorialController
	{
		public string speechBubbleText1;

		public Transform prefab1;

		public Vector2 arrowPos;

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
			Sony.Analytics.Tutorial_Event(TutorialNames.wallBounce);
			tutorial.tutorialTooltip.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -90f);
			tutorial.tutorialTooltip.localizationKey = speechBubbleText1;
			tutorial.tutorialTooltip.showButton = false;
			tutorial.tutorialTooltip.isOn = true;
			tutorial.dim.isOn = true;
			tutorial.scrimSolid = false;
			ShowPrefab(prefab1);
			if (step1VO)
			{
				AudioManager.instance.PlaySoundEffect(step1VO);
			}
			RectTransform arrow = tutorial.tutorialArrow.GetComponent<RectTransform>();
			arrow.SetParent(tutorial.centerAnchor);
			// arrowPos is an offset from centerAnchor, because the arrow is reparented first.
			arrow.anchoredPosition = arrowPos;
			arrow.localRotation = Quaternion.Euler(0f, 0f, 0f);
			tutorial.tutorialArrow.isOn = true;
		}

		protected override void OnTapStart()
		{
			HideStep1Elements();
			HidePrefab();
		}

		private void HideStep1Elements()
		{
			tutorial.dim.isOn = false;
			tutorial.tutorialTooltip.isOn = false;
			tutorial.tutorialArrow.isOn = false;
		}
	}
}
