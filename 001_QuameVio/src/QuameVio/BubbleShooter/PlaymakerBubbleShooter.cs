using System;
using System.Collections;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A shooter whose game flow is the turn loop a PlayMaker state machine runs in the editor
	/// version: intro, then turns until the level is won or lost. A turn starts, the player shoots,
	/// the shot lands and pops what it scheduled, and the turn ends while those bubbles still pop
	/// and drop (EndTurn counts them into the combo); once the board has settled (no bubble
	/// popping, dropping or jiggling) the loop checks for a win, then for a loss, else starts the
	/// next turn. A turn ended by the game itself (EndTurn called elsewhere) is followed the same
	/// way. Before each turn the queue is filled up to the active and the next shot, as the shots
	/// left allow, and shooting is enabled until the turn's shot is thrown.
	/// </summary>
	public abstract class PlaymakerBubbleShooter : BubbleShooter
	{
		private bool m_loopStarted;
		private bool m_shotPending;
		private bool m_turnEnding;

		public override void StartGame()
		{
			if (m_loopStarted)
			{
				return;
			}
			m_loopStarted = true;

			bubbleLauncher.BubbleThrownEvent += OnLoopBubbleThrown;
			TurnEndEvent += OnLoopTurnEnd;
			SecondChanceEvent += OnLoopSecondChance;
			StartCoroutine(IntroThenFirstTurn());
		}

		protected override void OnDestroy()
		{
			if (m_loopStarted)
			{
				if (bubbleLauncher)
				{
					bubbleLauncher.BubbleThrownEvent -= OnLoopBubbleThrown;
				}
				TurnEndEvent -= OnLoopTurnEnd;
				SecondChanceEvent -= OnLoopSecondChance;
			}
			base.OnDestroy();
		}

		private IEnumerator IntroThenFirstTurn()
		{
			// One frame first, so whoever called StartGame can subscribe to the intro events.
			yield return null;

			bool introDone = false;
			Action onIntro = () => introDone = true;
			IntroEvent += onIntro;
			Intro();
			while (!introDone)
			{
				yield return null;
			}
			IntroEvent -= onIntro;

			if (!isGameOver)
			{
				FillQueue();
				StartTurn();
			}
		}

		private void OnLoopBubbleThrown(IBubble bubble)
		{
			if (isGameOver || m_shotPending)
			{
				return;
			}
			m_shotPending = true;
			bubbleLauncher.shootingEnabled = false;
			StartCoroutine(EndTurnWhenPopsStarted());
		}

		private IEnumerator EndTurnWhenPopsStarted()
		{
			do
			{
				yield return null;
			}
			while (bubbleLauncher.shooting || areThereBubblesScheduledToPop);

			m_shotPending = false;
			if (!isGameOver && !m_turnEnding)
			{
				EndTurn();
			}
		}

		private void OnLoopTurnEnd()
		{
			if (m_turnEnding)
			{
				return;
			}
			StartCoroutine(NextTurnOrGameOver());
		}

		private IEnumerator NextTurnOrGameOver()
		{
			m_turnEnding = true;
			while (!IsSettled())
			{
				yield return null;
			}
			m_turnEnding = false;

			if (isGameOver)
			{
				yield break;
			}
			yield return StartCoroutine(AfterTurnSequence());
		}

		/// <summary>
		/// Runs once the board has settled after a turn: win, else loss, else the next turn.
		/// </summary>
		protected virtual IEnumerator AfterTurnSequence()
		{
			if (IsGameWon())
			{
				EndGame(true);
			}
			else if (IsGameLost())
			{
				EndGame(false);
			}
			else
			{
				FillQueue();
				StartTurn();
			}
			yield break;
		}

		/// <summary>
		/// Recolours the queued shots whose colour has left the board, tops the queue up to two
		/// shots (fewer when fewer are left), puts them on their spawn points, as
		/// SecondChanceSequence does, and lets the launcher shoot.
		/// </summary>
		private void FillQueue()
		{
			bubbleQueue.ReplaceInvalidBubblesOnQueue();
			while (bubbleQueue.bubbles.Length < 2 && bubbleQueue.bubbles.Length < bubbleQueue.bubbleCount)
			{
				if (!bubbleQueue.GenerateNextBubble(false))
				{
					break;
				}
			}
			bubbleQueue.Reposition();
			bubbleLauncher.shootingEnabled = true;
		}

		protected void EndGame(bool won)
		{
			isGameOver = true;
			if (won)
			{
				Win();
			}
			else
			{
				Lose();
			}
		}

		/// <summary>
		/// SecondChanceRoutine leaves the input counter one disable short of enabled; the
		/// second-chance state enables input again before the next turn.
		/// </summary>
		private void OnLoopSecondChance()
		{
			inputEnabled = true;
			FillQueue();
			StartTurn();
		}

		private bool IsSettled()
		{
			return !bubbleLauncher.shooting && !areThereBubblesScheduledToPop && !areBubblesPopping && !areBubblesDropping && !isJiggling;
		}
	}
}
