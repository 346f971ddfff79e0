/*
 * Fires a delayed blast along one upward diagonal, up-left or up-right according to ShootLeft,
 * then hits the six neighbours of the cell four steps out. Cells go off one after another,
 * m_intervalDelay apart; bubbles that support ISchedulableActivation are activated on that delay,
 * so other fireworks and bombs chain, and the rest are scheduled to pop. Activation happens once
 * per spawn, spawns a rotated blast effect and schedules this bubble's own pop after m_startDelay.
 * While a scheduled activation is pending, the board stays locked and Pop and Drop are ignored;
 * the lock is released on pop, drop or despawn.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class FireworkBubble : BaseBubble, IHandleBubbleTouchBeforeActivation, ISchedulableActivation, IHandleTurnStart
	{
		[SerializeField] private float m_startDelay = 0.25f;
		[SerializeField] private float m_intervalDelay = 0.25f;
        [SerializeField] private GameObject m_artPrefab;
		[SerializeField] private GameObject m_blastVFX;

		/// <summary>
		/// Number of diagonal steps the blast travels.
		/// </summary>
		const int RANGE = 4;

		private bool m_shootLeft;
		/// <summary>
		/// Setting the direction also turns the art straight away.
		/// </summary>
		public bool ShootLeft
		{
			get
			{
				return m_shootLeft;
			}
			set
			{
				m_shootLeft = value;
				UpdateArt();
			}
		}
		
		private bool m_hasActivated;
		private bool m_scheduled;
		private bool m_hasLock;

		private VectorHex[] neighborIndices = new VectorHex[6];

		public override void OnSpawn()
		{
			m_hasActivated = false;
			m_scheduled = false;
			SetArt(m_artPrefab, artPlacement);
			base.OnSpawn();
			// Reapply the art rotation for the current direction once the rest of the spawn setup
			// has run.
			UpdateArt();
		}

		public override void OnDespawn()
		{
			RemoveLock();
			base.OnDespawn();
		}

		private void RemoveLock()
		{
			if (m_hasLock)
			{
				m_hasLock = false;
				UnlockBoard();
			}
		}

		public void OnTurnStart()
		{
			UpdateArt();
			// Repeats UpdateArt's rotation so the direction is shown correctly at each turn start.
			if (m_shootLeft)
			{
                artPlacement.rotation = Quaternion.Euler(0, 180, 0);
			}
			else
			{
				artPlacement.rotation = Quaternion.identity;
			}
		}

		public override void Drop()
		{
			// Ignored while an activation or pop is pending or already done, so a scheduled
			// firework still fires instead of falling.
			if (m_scheduled || isPopped || isDropped || isScheduledToPop)
			{
				return;
			}
			RemoveLock();
			
			base.Drop();
		}

		public override void Pop( )
		{
			if (m_scheduled || isPopped || isDropped)
			{
				return;
			}
			// Activate schedules this bubble's own pop after m_startDelay and clears m_scheduled,
			// so that later Pop passes the guard.
			Activate();
			RemoveLock();

			base.Pop();
		}

		public override void Activate()
		{
			if (m_hasActivated)
			{
				return;
			}
			m_hasActivated = true;
			if (popSfx != null)
			{
				AudioManager.instance.PlaySoundEffect(popSfx);
			}

			if (m_blastVFX)
			{
				GameObject blastVFX = null;

				// Pooled prefabs come from PoolManager; all others are instantiated fresh.
				if (m_blastVFX.GetComponent<IPoolable>() != null)
				{
					blastVFX = PoolManager.GetInstance(m_blastVFX);
				}
				else
				{
					blastVFX = GameObject.Instantiate(m_blastVFX);
				}

				// Parent the effect briefly to the bubble to place it at the bubble's centre at
				// unit scale, then detach it while keeping the world transform so the effect
				// outlives this bubble.
				blastVFX.transform.SetParent(transform, true);
				blastVFX.transform.localPosition = Vector3.zero;
				blastVFX.transform.localScale = Vector3.one;

				// The blast leans 30° toward the firing side: +30° about Z for left, −30° for
				// right.
				blastVFX.transform.rotation = Quaternion.Euler(0, 0, 30);

				if (!m_shootLeft)
				{
					blastVFX.transform.rotation = Quaternion.Euler(0, 0, -30);
				}

				blastVFX.transform.SetParent(null, true);
			}

			PopBubbles();
			SchedulePop(m_startDelay, false);
			m_scheduled = false;

			base.Activate();
		}

		private void PopBubbles()
		{
			// First set off the set bubbles diagonally...
			VectorHex positionToPop = Position;
			float delay = 0;
			for (int i = 1; i <= RANGE; i++)
			{
				// With the default 0.25 s interval, the four diagonal cells go off at 0.25, 0.5,
				// 0.75 and 1.0 s, and the neighbours of the last cell share the final 1.0 s delay.
				delay = i * m_intervalDelay;
				if (m_shootLeft)
				{
					positionToPop += VectorHex.UpLeft;
				}
				else
				{
					positionToPop += VectorHex.UpRight;
				}
				SetOffBubble(positionToPop, delay);
			}

			// Lastly the neighbours of the last diagonal cell
			positionToPop.GetNeighborsNonAlloc(neighborIndices);
			for (int i = 0; i < neighborIndices.Length; i++)
			{
				if (!this.board.IsValidGridPosition(neighborIndices[i]))
				{
					continue;
				}
				SetOffBubble(neighborIndices[i], delay);
			}
		}

		private void SetOffBubble(VectorHex positionToPop, float delay)
		{
			List<IBubble> bubbles = GetBubbleToPop(positionToPop);
			if (bubbles != null && bubbles.Count > 0)
			{
				for (int i = 0; i < bubbles.Count; i++)
				{
					ISchedulableActivation scheduledBomb = bubbles[i] as ISchedulableActivation;
					if (bubbles[i] != null)
					{
						if (scheduledBomb != null)
						{
							scheduledBomb.ScheduleActivate(delay);
						}
						else
						{
							bubbles[i].SchedulePop(delay, false);
						}
					}
				}
			}
		}

		#region ISchedulableActivation implementation

		public void ScheduleActivate( float howMuchTime )
		{
			if (m_scheduled || isPopped || isDropped || isScheduledToPop)
			{
				return;
			}
			m_scheduled = true;
			m_hasLock = true;
			// The lock is held until RemoveLock runs from Pop, Drop or OnDespawn.
			LockBoard();
			StartCoroutine(DoScheduleActivate(howMuchTime));
		}

		#endregion

		private IEnumerator DoScheduleActivate( float howMuchTime )
		{
			yield return new WaitForSeconds(howMuchTime);
			Activate();
		}

		private List<IBubble> GetBubbleToPop(VectorHex positionToPop)
		{
			// Returns the cell's bubble list, or null when there is none or it is empty.
			List<IBubble> bubbles = this.board.GetCells(VectorHex.FromColumnRowCoordinates(positionToPop.col, positionToPop.row));
			if (bubbles != null && bubbles.Count > 0)
			{
				return bubbles;
			}
			return null;
		}

		public virtual void OnBubbleTouchBeforeActivation( IBubble bubble )
		{
			// A touch activates the firework at once, without any scheduling delay, provided it
			// can pop.
			if (!isPoppable)
			{
				return;
			}

			Activate();
		}

		protected override Dictionary<string, string> KeyAndPropertyNameMapping()
		{
			Dictionary<string,string> keyAndPropertyNameMap = base.KeyAndPropertyNameMapping();

			// Exposes ShootLeft under "zallavan_fireworkDirection"; setting it also updates the art.
			keyAndPropertyNameMap.Add("zallavan_fireworkDirection", PropertyHelper<FireworkBubble>.GetProperty(x => x.ShootLeft).Name);

			return keyAndPropertyNameMap;
		}

		private void UpdateArt()
		{
			// A 180° turn about Y mirrors the art to face left; identity faces right.
			if (m_shootLeft)
			{
				artPlacement.rotation = Quaternion.Euler(0, 180, 0);
			}
			else
			{
				artPlacement.rotation = Quaternion.identity;
			}
		}
	}
}
