/*
 * A layer-2 blocker that holds the bubble in its own cell from each turn start, and pops when that
 * bubble pops or when a neighbouring bubble pops. Its activation spreads to adjacent cover bubbles
 * as a chain. Each link is scheduled after a delay computed by Ease from the accumulated chain
 * value. Scheduling an activation locks the board, and Pop or Drop releases that lock, so the game
 * waits while the chain runs.
 */
namespace QuameVio.BubbleShooter
{
	using System.Collections;
	using UnityEngine;

	public class CoverBubble : BaseBubble, IHandleTurnStart, IHandleBubblePop, ISchedulableActivation
	{
		private const int LAYER = 2;

		#region Attribute

		[SerializeField]
		private GameObject artPrefab;

		[SerializeField]
		private float m_chainInterval = .4f;
		[SerializeField]
		private float m_maxChain = 4;

		[System.NonSerialized]
		public float chain;

		private bool m_hasActivated = false;
		private bool m_scheduled = false;
		private bool m_hasLock = false;

		private VectorHex[] neighborIndices = new VectorHex[6];
		private IBubble m_affectedBubble;

		#endregion Attribute

		#region Property

		public override int layer { get { return LAYER; } }

		/// <summary>
		/// The setter moves the lock and the pop subscription from the previous bubble to the new
		/// one, so at most one bubble is held; assigning null releases it.
		/// </summary>
		private IBubble affectedBubble
		{
			get { return m_affectedBubble;  }
			set {

				if (m_affectedBubble != null) {
					m_affectedBubble.PopEvent -= this.OnAffectedBubblePopped;
					m_affectedBubble.RemoveLock();
				}
				m_affectedBubble = value;
				if (m_affectedBubble != null) {
					m_affectedBubble.AddLock();
					m_affectedBubble.PopEvent += this.OnAffectedBubblePopped;
				}
			}
		}

		#endregion Property

		#region Public Methods

		public override void Pop()
		{
			// Activate clears m_scheduled before it calls Pop, so a scheduled cover gets past this
			// check only through its own activation.
			if (this.m_scheduled) {
				// Only pop once
				return;
			}

			if (!this.m_hasActivated) {
				// Activate marks the cover as activated and calls Pop back, which skips this
				// branch, so the recursion stops after one level.
				this.Activate();
			}

			// Release the board lock taken when the activation was scheduled
			if (this.m_hasLock) {
				this.m_hasLock = false;
				this.UnlockBoard();
			}

			base.Pop();

			// Clearing the held bubble unsubscribes from its pop event and removes the lock this
			// cover placed on it.
			this.affectedBubble = null;
		}

		public override void Drop()
		{
			if (!this.isDropped) {
				// Release board lock if one exists
				// When blockers are activating, the board is locked until the drop animation ends
				// Prevent board from staying locked because of this blocker
				if (this.m_scheduled && this.m_hasLock)
				{
					this.m_hasLock = false;
					this.UnlockBoard();
				}
				base.Drop();
			}
		}

		#endregion Public Methods

		#region Abstracts

		public override void OnSpawn()
		{
			base.OnSpawn();

			this.chain = 0;
			this.m_scheduled = false;
			this.m_hasActivated = false;

			SetArt(artPrefab, artPlacement);

			this.affectedBubble = null;
		}

		public override void OnDespawn()
		{
			this.affectedBubble = null;

			base.OnDespawn();
		}

		private void OnAffectedBubblePopped(IBubble bubble)
		{
			this.Pop();
			this.affectedBubble = null;
		}

		public void OnTurnStart()
		{
			// Each turn start replaces the held bubble with whatever the board reports at this
			// cell, and the setter releases the previous one.
			this.affectedBubble = board.GetCell(this.col, this.row);
		}

		public virtual void OnBubblePopped(IBubble bubble)
		{
			if (bubble == this) {
				return;
			}

			// Only handle neighbor bubbles
			Position.GetNeighborsNonAlloc(this.neighborIndices);
			// The chain value is passed directly as the delay, so a cover that is not part of a
			// chain (chain 0) activates after a zero-second wait.
			foreach (VectorHex n in this.neighborIndices)
			{
				if (bubble.col == n.col && bubble.row == n.row)
				{
					this.ScheduleActivate(this.chain);
					break;
				}
			}
		}

		#endregion Abstracts

		public override void Activate()
		{
			if (!this.m_hasActivated)
			{
				this.m_hasActivated = true;

				Position.GetNeighborsNonAlloc(this.neighborIndices);
				for (int i = 0; i < neighborIndices.Length; i++)
				{
					// Neighbour positions outside the grid are skipped before their cells are
					// fetched.
					if (!this.board.IsValidGridPosition(this.neighborIndices[i])) {
						continue;
					}

					var cells = this.board.GetCells(this.neighborIndices[i]);
					if (cells == null) {
						continue;
					}

					foreach (IBubble bb in cells)
					{
						if (!bb.isScheduledToPop && !bb.isDropped && !bb.isPopped)
						{
							CoverBubble cover = bb as CoverBubble;
							if (cover != null) {
								// With the defaults (max 4, interval 0.4), a cover with chain 0
								// gives its neighbours a delay of 0.196 s, and their chain becomes
								// 0.196.
								cover.chain = this.chain + Ease(this.chain, this.m_maxChain, this.m_chainInterval);
								cover.ScheduleActivate(Ease(this.chain, this.m_maxChain, this.m_chainInterval));
							}
						}
					}
				}

				// Cleared so the Pop call below is not stopped by the only-pop-once check.
				this.m_scheduled = false;
				this.Pop();
			}
		}

		public static float Ease(float count, float max, float startValue)
		{
			// delta is -1 at count 0 and rises to 0 at count = max. It is clamped at -0.7, so
			// every count below 0.3*max gives 0.49*startValue. Above that point the result shrinks
			// toward 0 as count nears max, and it grows again beyond max.
			float delta = (count/max) - 1;
			if (delta < -.7f) {
				delta = -.7f;
			}
			return startValue * (delta*delta);
		}

		public virtual void OnBubblePopEnded(IBubble bubble)
		{
			// Not needed
		}

		public void ScheduleActivate(float howMuchTime)
		{
			// Only the first request takes effect; later ones are ignored while scheduled, so one
			// board lock is taken per activation.
			if (!this.m_scheduled) {
				this.m_scheduled = true;

				// Lock the board so the game waits until the blocker has popped
				this.m_hasLock = true;
				this.LockBoard();
				StartCoroutine(this.DoScheduleActivate(howMuchTime));
			}
		}

		private IEnumerator DoScheduleActivate(float howMuchTime)
		{
			// Activate checks m_hasActivated, so it does nothing if the cover already activated
			// during the wait.
			yield return new WaitForSeconds(howMuchTime);
			this.Activate();
		}
	}
}
