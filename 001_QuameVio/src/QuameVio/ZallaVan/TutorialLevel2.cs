/*
 * On turn 1 it shows a tooltip with its button, locks shooting and shows prefab1. It also puts the
 * word board's Animator into its "Tutorial" state, drawn above other sorting layers. The next tap
 * start hides the tooltip and prefab, resets the Animator bool and frees shooting 0.2 seconds
 * later through a coroutine.
 */
using System.Collections;
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class TutorialLevel2 : BaseTutorialController
	{
		public string speechBubbleText1;

		public Transform prefab1;

		/// <summary>
		/// Cached so the hide resets the same Animator; it stays null when the word board has none.
		/// </summary>
		private Animator m_wordboard;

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
			tutorial.tutorialTooltip.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 150f);
			tutorial.tutorialTooltip.localizationKey = speechBubbleText1;
			tutorial.tutorialTooltip.showButton = true;
			tutorial.tutorialTooltip.isOn = true;
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.shootingLocked = true;
			m_wordboard = tutorial.game.zallavanBubbleShooter.wordBoard.GetComponent<Animator>();
			// The sorting-layer raise happens only when the Animator exists.
			if (m_wordboard != null)
			{
				m_wordboard.SetBool("Tutorial", true);
				tutorial.game.zallavanBubbleShooter.wordBoard.SetSortingLayerAbove(true);
			}
			ShowPrefab(prefab1);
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
			if (m_wordboard != null)
			{
				m_wordboard.SetBool("Tutorial", false);
			}
			// Shooting stays locked for 0.2 seconds after this hide; WaitForSeconds uses scaled
			// time.
			StartCoroutine(DelayedUnlock());
		}

		private IEnumerator DelayedUnlock()
		{
			yield return new WaitForSeconds(0.2f);
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.shootingLocked = false;
		}
	}
}
