/*
 * A wildcard bubble that takes several hits, shown by three art tiers, and blasts a hexagonal area
 * around itself when its last life is lost. A pop scheduled against it is turned into a pop one
 * frame later, and after that it reports itself not poppable for the rest of the turn. Pops that
 * leave lives keep it on the board but still dispatch the pop event. It is also scheduled to pop
 * when a neighbouring coloured bubble pops. Setting its colour shows a matching pooled effect, and
 * OnTurnStart clears the per-turn flags and the colour.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class MultiHitWildcardBubble : WildcardBubble, IHandleBubbleTouchBeforeActivation, IHandleBubblePop, IHandleTurnStart
	{
		protected override Dictionary<string, string> KeyAndPropertyNameMapping()
		{
			Dictionary<string,string> keyAndPropertyNameMap = base.KeyAndPropertyNameMapping();

			// Exposes LivesLeft under the "LivesLeft" key; its setter swaps the art.
			keyAndPropertyNameMap.Add( "LivesLeft", PropertyHelper<MultiHitWildcardBubble>.GetProperty( x => x.LivesLeft ).Name );

			return keyAndPropertyNameMap;
		}

		/// <summary>
		/// Set when a scheduled pop has been converted into a one-frame-delayed pop; makes
		/// isPoppable false until the next turn.
		/// </summary>
		private bool m_scheduleOverriden;
		/// <summary>
		/// The LivesLeft setter swaps art only after spawn.
		/// </summary>
		private bool m_bubbleHasBeenSpawned;
		/// <summary>
		/// True until this bubble has processed a pop in the current turn.
		/// </summary>
		private bool m_bubbleHasNotPopped = true;

		[SerializeField] private int m_radius = 2;
		[SerializeField] private GameObject m_oneLifeArtwork;
		[SerializeField] private GameObject m_twoLifeArtwork;
		[SerializeField] private GameObject m_threeLifeArtwork;
		[SerializeField] private ColorGameObjectPair[] m_colorEffectPrefabPairs;

		private GameObject m_colorEffectInstance;
		private Dictionary<BubbleColorMask, GameObject> m_colorEffectPrefabPairsDict;
		private Dictionary<BubbleColorMask, GameObject> ColorEffectPrefabPairsPrefabs
		{
			get
			{
				if (m_colorEffectPrefabPairsDict == null)
				{
					// Built on first use from the serialized pairs; a colour listed twice makes
					// Dictionary.Add throw.
					m_colorEffectPrefabPairsDict = new Dictionary<BubbleColorMask, GameObject>();
					foreach (ColorGameObjectPair pair in m_colorEffectPrefabPairs)
					{
						m_colorEffectPrefabPairsDict.Add(pair.color, pair.gameObject);
					}
				}

				return m_colorEffectPrefabPairsDict;
			}
		}

		private VectorHex[] neighborIndices = new VectorHex[6];

		private int m_livesLeft;
		public int LivesLeft
		{
			get
			{
				return m_livesLeft;
			}
			set
			{
				int old = m_livesLeft;
				m_livesLeft = value;
				if (m_bubbleHasBeenSpawned)
				{
					// Only 3, 2 and 1 have art; 0 or any other value keeps the current art.
					switch (m_livesLeft)
					{
						case 3 :
							SetArt(m_threeLifeArtwork, artPlacement);
							break;
						case 2 :
							SetArt(m_twoLifeArtwork, artPlacement);
							break;
						case 1 :
							SetArt(m_oneLifeArtwork, artPlacement);
							break;
						default :
							break;
					}
				}
			}
		}

		public override BubbleColorMask bubbleColorMask
		{
			get
			{
				return m_bubbleColorMask;
			}
			set
			{
				BubbleColorMask old = m_bubbleColorMask;
				m_bubbleColorMask = value;

				// Only a real change replaces the effect; when the new colour has no entry, the
				// old effect is still removed and nothing replaces it.
				if (old != m_bubbleColorMask)
				{
					CleanUpColorEffect();
					
					if(ColorEffectPrefabPairsPrefabs.ContainsKey(m_bubbleColorMask))
					{
						m_colorEffectInstance = PoolManager.GetInstance(ColorEffectPrefabPairsPrefabs[m_bubbleColorMask]);

						m_colorEffectInstance.transform.parent = gameObject.transform;
						m_colorEffectInstance.transform.localPosition = Vector3.zero;
						m_colorEffectInstance.transform.localScale = Vector3.one;
						m_colorEffectInstance.transform.localRotation = Quaternion.identity;

						SortingOrder sortingOrderComponent = m_colorEffectInstance.GetComponentInChildren<SortingOrder>();
						if (!sortingOrderComponent)
						{
							sortingOrderComponent = m_colorEffectInstance.AddComponent<SortingOrder>();
						}

						// The sorting order follows grid position plus one; for example, col 2 and
						// row 3 on a 10-column board give 33.
						sortingOrderComponent.sortingOrder = col + row * board.colCount + 1;

						SetSortingLayer setSortingLayerComponent = m_colorEffectInstance.GetComponentInChildren<SetSortingLayer>();
						if (!setSortingLayerComponent)
						{
							setSortingLayerComponent = m_colorEffectInstance.AddComponent<SetSortingLayer>();
						}

						setSortingLayerComponent.sortingLayer = "Board";
					}					
				}
			}
		}

		private void CleanUpColorEffect()
		{
			if (m_colorEffectInstance != null)
			{
				PoolManager.PoolObject(m_colorEffectInstance);
				m_colorEffectInstance = null;
			}
		}

		public int radius
		{
			get { return m_radius; }
			set { this.m_radius = value; }
		}

		public override void OnSpawn()
		{
			base.OnSpawn();
			SetArt(m_threeLifeArtwork, artPlacement);
			// Listens for its own pop scheduling so the scheduled pop can be cut short.
			PopScheduledEvent += InstantlyPopScheduledPop;

			m_bubbleHasBeenSpawned = true;
		}

		private void InstantlyPopScheduledPop(IBubble bubble)
		{
			// Acts only on this bubble's first scheduled pop in a turn: the schedule flag is
			// cleared and a pop is started one frame later.
			if (Equals(bubble) && bubble.isScheduledToPop && m_bubbleHasNotPopped && !m_scheduleOverriden)
			{
				this.isScheduledToPop = false;
				m_scheduleOverriden = true;
				StartCoroutine(DelayOneFramePop());
			}
		}

		public override void OnBubbleTouchBeforeActivation( IBubble bubble )
		{
			base.OnBubbleTouchBeforeActivation(bubble);
		}

		public virtual void OnBubblePopped( IBubble bubble )
		{
			if (Equals(bubble))
			{
				return;
			}

			if (!isPoppable)
			{
				return;
			}
			
			// Only pops in one of the six neighbouring cells count.
			this.Position.GetNeighborsNonAlloc(neighborIndices);
			foreach (VectorHex index in neighborIndices)
			{
				if (bubble.col == index.col && bubble.row == index.row)
				{
					OnAdjacentBubblePopped(bubble);
					return;
				}
			}
		}

		public virtual void OnBubblePopEnded( IBubble bubble )
		{
		}

		public override bool isPoppable
		{
			get
			{
				return base.isPoppable && !m_scheduleOverriden;
			}
		}

		public virtual void OnTurnStart()
		{
			m_bubbleHasNotPopped = true;
			m_scheduleOverriden = false;
			bubbleColorMask = 0;
		}

		private void OnAdjacentBubblePopped( IBubble bubble )
		{
			// Only coloured bubbles set it off.
			if (bubble is ColoredBubble == false)
			{
				return;
			}
			if (isPoppable)
			{
				SchedulePop(0.1f, false);
			}
		}

		public override void Pop()
		{
			if (isPopped || isDropped)
			{
				return;
			}

			m_bubbleHasNotPopped = false;
			// The setter swaps the art; for example, three lives become two.
			LivesLeft--;
			
			if (LivesLeft > 0)
			{
				// With lives left, the bubble stays on the board and re-registers in its cell,
				// while still dispatching the pop event and sound so listeners count the hit.
				this.isScheduledToPop = false;
				DispatchPopEvent();
				if (popSfx)
				{
					AudioManager.instance.PlaySoundEffect(popSfx);
				}
				this.board.SetCell(col, row, this, layer);
			}
			else
			{
				// With the override cleared, isPoppable reads as base.isPoppable during base.Pop;
				// the flag is restored afterwards.
				bool old = m_scheduleOverriden;
				m_scheduleOverriden = false;
				base.Pop();
				m_scheduleOverriden = old;
				// The final pop then runs the area blast.
				Activate();
			}
		}

		public override void Drop()
		{
			if (m_scheduleOverriden)
			{
				// A pending final hit stops the bubble from dropping; otherwise a dropped bubble
				// that was hit this turn dispatches a pop first.
				if (m_livesLeft <= 1 && m_bubbleHasNotPopped)
				{
					return;
				}

				DispatchPopEvent();
			}
			base.Drop();
		}

		/// <summary>
		/// Pops at once, skipping the lives count and the area blast.
		/// </summary>
		public void ForcePop()
		{
			m_scheduleOverriden = false;
			base.Pop();
		}

		public override void Activate()
		{
			if (LivesLeft <= 0)
			{
				Dictionary<int, HashSet<IBubble>> indexedNeighbours = new Dictionary<int, HashSet<IBubble>>();
				// One set per ring, so a bubble reached twice within a ring is scheduled only
				// once.
				for (int i = 1; i <= radius; i++)
				{
					indexedNeighbours.Add(i, new HashSet<IBubble>());
				}

				VectorHex[] siblingDirection =
				{
					VectorHex.UpLeft,
					VectorHex.Left,
					VectorHex.DownLeft,
					VectorHex.DownRight,
					VectorHex.Right,
					VectorHex.UpRight
				};

				for (int radIndex = 1; radIndex <= radius; radIndex++)
				{
					if (radIndex == 0)
					{
						indexedNeighbours[radIndex].Add(this);
					}
					else
					{
						// Each ring starts radIndex cells to the right and walks six sides of
						// radIndex steps, so ring r checks 6·r positions: 6 and 12 for the default
						// radius of 2.
						VectorHex innerMostCell = Position + radIndex * VectorHex.Right;
						VectorHex cellPosition = innerMostCell;
						foreach (VectorHex direction in siblingDirection)
						{
							for (int iter = 0; iter < radIndex; iter++)
							{
								cellPosition += direction;
								IBubble bubble = board.GetCell(cellPosition.col, cellPosition.row);

								if (bubble == null || bubble.isScheduledToPop || bubble.isPopped || bubble.isDropped || !bubble.isPoppable)
								{
									continue;
								}

								indexedNeighbours[radIndex].Add(bubble);
							}
						}
					}
				}

				// Ring r pops at 0.25 + 0.1·r s: 0.35 s for ring 1 and 0.45 s for ring 2.
				float startDelay = 0.25f;
				foreach (KeyValuePair<int, HashSet<IBubble>> row in indexedNeighbours)
				{
					int rad = row.Key;
					HashSet<IBubble> bubbles = row.Value;
					foreach (IBubble bubble in bubbles)
					{
						if (bubble.isPoppable)
						{
						 	bubble.SchedulePop(startDelay + rad * 0.1f);
						}
					}
				}
			}
			// Runs on every call, not only when the lives are gone.
			base.Activate();
		}

		IEnumerator DelayOneFramePop()
		{
			yield return null;
			// If something else popped the bubble during the wait, only the pop event is sent
			// again and the not-popped flag is set back to true.
			if (isPopped)
			{
				DispatchPopEvent();
				if (!m_bubbleHasNotPopped)
				{
					DebugLogger.LogWarning("Does not think it has popped.");
					m_bubbleHasNotPopped = true;
				}
			}
			else
			{
				Pop();
			}
		}
	}
}
