/*
 * On turn 1 it shows a tooltip and an arrow on the bottom anchor. It starts a coroutine that sets
 * the shooting, swapping, super-button and vowel-button locks again every frame, so they stay on
 * even if other code clears them between frames. Only the HUD's scaled-solve button event ends
 * this. It stops the coroutine, clears all those locks and input, hides the tooltip and arrow, and
 * unsubscribes.
 */
using System.Collections;
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class TutorialLevel8 : BaseTutorialController
	{
		[SerializeField]
		private string m_speechBubbleText1;

		private const float ARROW_POS_X = -350f;

		private const float ARROW_POS_Y = 100f;

		/// <summary>
		/// Kept so OnBoosterButtonClicked can stop this exact coroutine.
		/// </summary>
		private Coroutine lockInputCoroutine;

		/// <summary>
		/// Set while the loop runs, so a second LockInput started meanwhile exits at once.
		/// </summary>
		private bool m_isRunning;

		protected override void OnTurnStart(int turn)
		{
			if (turn == 1)
			{
				ShowStep1Elements();
			}
		}

		private void ShowStep1Elements()
		{
			tutorial.tutorialTooltip.localizationKey = m_speechBubbleText1;
			tutorial.tutorialTooltip.showButton = false;
			tutorial.tutorialTooltip.isOn = true;
			RectTransform arrow = tutorial.tutorialArrow.GetComponent<RectTransform>();
			arrow.SetParent(tutorial.bottomAnchor);
			arrow.anchoredPosition = new Vector2(ARROW_POS_X, ARROW_POS_Y);
			arrow.localRotation = Quaternion.Euler(0f, 0f, 0f);
			tutorial.tutorialArrow.isOn = true;
			lockInputCoroutine = StartCoroutine(LockInput());
			tutorial.game.zallaVanGameplayHud.ScaledSolveButtonClickEvent += OnBoosterButtonClicked;
		}

		private IEnumerator LockInput()
		{
			if (!m_isRunning)
			{
				m_isRunning = true;
				// The loop ends only by StopCoroutine or by the object's destruction.
				while (base.gameObject != null)
				{
					tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.shootingLocked = true;
					tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleQueue.swappingLocked = true;
					tutorial.game.zallaVanGameplayHud.superButtonLocked = true;
					tutorial.game.zallaVanGameplayHud.VowelButtonSetLock(true);
					// Yielding null resumes next frame, so the locks are set again once per frame.
					yield return null;
				}
				m_isRunning = false;
			}
		}

		private void OnBoosterButtonClicked()
		{
			// The coroutine is stopped first; otherwise next frame would lock everything again
			// after the hide.
			StopCoroutine(lockInputCoroutine);
			HideStep1Elements();
		}

		private void HideStep1Elements()
		{
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.shootingLocked = false;
			tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleQueue.swappingLocked = false;
			tutorial.game.zallaVanGameplayHud.superButtonLocked = false;
			tutorial.game.zallaVanGameplayHud.VowelButtonSetLock(false);
			tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = true;
			tutorial.tutorialTooltip.isOn = false;
			tutorial.tutorialArrow.isOn = false;
			tutorial.game.zallaVanGameplayHud.ScaledSolveButtonClickEvent -= OnBoosterButtonClicked;
		}
	}
}
