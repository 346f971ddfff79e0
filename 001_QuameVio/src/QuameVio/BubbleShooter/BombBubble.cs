/*
 * Blasts the six neighbouring cells when touched or popped, then pops itself. A touch activates it
 * before or after the touch's own activation, depending on m_activateBefore. Activation schedules
 * each live neighbour: bubbles that implement ISchedulableActivation get a delayed
 * ScheduleActivate, and all others get a delayed SchedulePop, so chained bombs go off in waves. A
 * bomb waiting on a scheduled activation locks the board until it pops or drops, and Pop is
 * ignored while that schedule is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	public class BombBubble : BaseBubble, IHandleBubbleTouchBeforeActivation, IHandleBubbleTouchAfterActivation, ISchedulableActivation
	{
		/// <summary>
		/// Base delay fed to Ease; m_maxChain is the chain value at which the delay falls to zero.
		/// </summary>
		[SerializeField] private float m_chainInterval = 0.4f;
		[SerializeField] private float m_maxChain = 4;

		[SerializeField] private GameObject m_artPrefab;
		/// <summary>
		/// Accumulated delay along a bomb chain, written by the bomb that triggers this one; it
		/// only shapes the delays this bomb hands on.
		/// </summary>
		[NonSerialized] public float chain;

		[SerializeField] private bool m_activateBefore;

		private readonly VectorHex[] neighborIndices = new VectorHex[6];

		private bool m_hasActivated;
		private bool m_scheduled;
		private bool m_hasLock;

		public override void OnSpawn( )
		{
			chain = 0;
			this.SetArt(m_artPrefab, artPlacement);
			m_scheduled = false;
			m_hasActivated = false;
			base.OnSpawn();
		}

		public override void Pop( )
		{
			// A scheduled bomb pops through Activate, which clears m_scheduled before calling Pop.
			if (m_scheduled)
			{
				return;
			}
			if (!m_hasActivated)
			{
				Activate();
			}
			if (m_hasLock)
			{
				m_hasLock = false;
				UnlockBoard();
			}
			base.Pop();
		}


		public override void Drop()
		{
			if (!isDropped)
			{
				// Release the lock taken in ScheduleActivate so that a dropped pending bomb does
				// not keep the board locked.
				if (m_scheduled && m_hasLock)
				{
					m_hasLock = false;
					UnlockBoard();
				}

				base.Drop();
			}
		}

		public void OnBubbleTouchBeforeActivation(IBubble bubble)
		{
			if (!m_activateBefore)
			{
				return;
			}
			if (!isScheduledToPop)
			{
				Activate();
			}
		}

		public void OnBubbleTouchAfterActivation(IBubble bubble)
		{
			if (m_activateBefore)
			{
				return;
			}
			if (!isScheduledToPop)
			{
				Activate();
			}
		}

		public override void Activate()
		{
			// Only the first call blasts, so repeated touches or pops cannot reschedule the
			// neighbours.
			if (!m_hasActivated)
			{
				m_hasActivated = true;
				Position.GetNeighborsNonAlloc(neighborIndices);
				for (int i = 0; i < neighborIndices.Length; i++)
				{
					if (this.board.IsValidGridPosition(neighborIndices[i]))
					{
						List<IBubble> bubbles = this.board.GetCells(neighborIndices[i]);

						if (bubbles == null)
						{
							continue;
						}

						foreach (IBubble bubble in bubbles)
						{
							if (!bubble.isScheduledToPop && !bubble.isDropped && !bubble.isPopped)
							{
								ISchedulableActivation scheduledBomb = bubble as ISchedulableActivation;
								if (scheduledBomb != null)
								{
									// A triggered bomb carries the chain forward by the same delay
									// it is given, which makes later waves fire faster.
									if (bubble is BombBubble)
									{
										(bubble as BombBubble).chain = chain + Ease(chain, m_maxChain, m_chainInterval);
									}
									scheduledBomb.ScheduleActivate(Ease(chain, m_maxChain, m_chainInterval));
								}
								else
								{
									bubble.SchedulePop(Ease(chain, m_maxChain, m_chainInterval), false);
								}
							}
						}
					}
				}
				m_scheduled = false;
				this.Pop();
			}
		}

		/// <summary>
		/// Delay for one chain step: startValue·((count/max)−1)², with the base clamped at −0.7.
		/// With the defaults 0.4 and 4, chain 0 clamps to 0.4·0.49 = 0.196 s, as does any chain
		/// below 1.2; chain 2 gives 0.4·0.25 = 0.1 s, and chain 4 gives 0.
		/// </summary>
		public static float Ease( float count, float max, float startValue )
		{
			float value = ( count / max ) - 1;
			if( value < -0.7f ) {
				value = -0.7f;
			}
			return startValue * ( value * value );
		}

		#region ISchedulableActivation implementation

		public void ScheduleActivate(float howMuchTime)
		{
			// A second schedule is ignored, so the board is locked at most once per pending
			// activation.
			if (!m_scheduled)
			{
				m_scheduled = true;
				m_hasLock = true;
				LockBoard();
				StartCoroutine(DoScheduleActivate(howMuchTime));
			}
		}

		#endregion

		private IEnumerator DoScheduleActivate( float howMuchTime )
		{
			yield return new WaitForSeconds(howMuchTime);
			Activate();
		}
	}
}
