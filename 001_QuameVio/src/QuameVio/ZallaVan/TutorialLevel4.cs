/*
 * On turn 1, and only when BAD_LETTER_PENALTY is above zero, opens the three-panel popup, logs the
 * event and plays the optional clip.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class TutorialLevel4 : BaseTutorialController
	{
		[SerializeField]
		private AudioClip step1VO;

		protected override void OnTurnStart(int turn)
		{
			base.OnTurnStart(turn);
			if (turn == 1 && GameConstants.ints["BAD_LETTER_PENALTY"] > 0)
			{
				OpenThreePanelPopup();
				ShowStep1Elements();
			}
		}

		private void ShowStep1Elements()
		{
			Sony.Analytics.Tutorial_Event(TutorialNames.drainSpinMeter);
			if (step1VO)
			{
				AudioManager.instance.PlaySoundEffect(step1VO);
			}
		}
	}
}
