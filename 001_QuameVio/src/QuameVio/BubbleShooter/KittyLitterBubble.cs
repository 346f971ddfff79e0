/*
 * A colourless bubble that takes the colour of a single-coloured neighbour when that neighbour
 * pops. This happens once per spawn, and only if the board's bubble count has changed since the
 * last throw. Static fields shared by all instances hold the count taken in OnBubbleThrown.
 * OnSpawn resets the colour to empty and clears the revealed flag before the base spawn runs.
 */
namespace QuameVio.BubbleShooter
{
	using UnityEngine;

	public class KittyLitterBubble : ColoredBubble, IHandleBubblePop, IHandleBubbleThrown
	{
		public ParticleEffectPoolable transformPaticleEffectPrefab;
		public AudioClip transformSfx;

		/// <summary>
		/// Stays null until the first throw, so no reveal can happen before any shot.
		/// </summary>
		private static int? bubbleCountAtTurnStart = null;
		private static int turnCounter = 0;
		private static int lastBubbleCountUpdate = 0;

		public bool isRevealed { get; private set; }

		private VectorHex[] neighborIndices = new VectorHex[6];

		// IHandleBubblePop
		public virtual void OnBubblePopped(IBubble bubble)
		{
			if (bubble == this) {
				return;
			}

			// A litter bubble that is not poppable ignores its neighbours.
			if (!isPoppable) {
				return;
			}

			// Only handle neighbor bubbles
			Position.GetNeighborsNonAlloc(this.neighborIndices);
			foreach (VectorHex n in this.neighborIndices)
			{
				if (bubble.col == n.col && bubble.row == n.row)
				{
					this.OnAdjacentBubblePopped(bubble);
					break;
				}
			}
		}

		// IHandleBubblePop
		public virtual void OnBubblePopEnded(IBubble bubble)
		{
			// Not needed
		}

		private void OnAdjacentBubblePopped(IBubble bubble)
		{
			if (this.isRevealed) {
				return;
			}

			// Ignore bubbles with several colors or no color
			if (bubble.bubbleColorMask.HasMultipleColors() || !bubble.bubbleColorMask.HasColor()) {
				return;
			}

			// Ignore this unless the bubble count has changed since the shot
			var bubblesOnBoard = GetBubbleCountOnBoard();
			// For example, if the count was 40 at the throw and is still 40 now, no bubble has
			// left the board yet and the pop is ignored.
			if (bubbleCountAtTurnStart == null || bubbleCountAtTurnStart.Value == bubblesOnBoard) {
				return;
			}

			// Setting isRevealed here makes the colour change last until the next spawn.
			this.bubbleColorMask = bubble.bubbleColorMask;
			this.isRevealed = true;

			// Play the transform effect
			var transformEffect = PoolManager.GetInstance(transformPaticleEffectPrefab.gameObject);
			transformEffect.transform.parent = this.gameObject.transform;
			transformEffect.transform.localPosition = Vector3.zero;
			transformEffect.transform.localScale = Vector3.one;
			transformEffect.transform.localRotation = Quaternion.identity;

			if (transformSfx != null) { AudioManager.instance.PlaySoundEffect(transformSfx); }
		}

		// IHandleBubbleThrown
		public void OnBubbleThrown(IBubble ignore)
		{
			// Record the number of bubbles on the board when a bubble is thrown
			turnCounter++;
			if (bubbleCountAtTurnStart == null || lastBubbleCountUpdate != turnCounter) {
				var count = 0;
				var arr = this.board.cells;
				foreach(var c in arr) {
					// Popped cells and cells scheduled to pop are left out; GetBubbleCountOnBoard
					// applies the same rule, so the two counts can be compared.
					if (!c.isPopped && !c.isScheduledToPop) {
						count++;
					}
				}
				bubbleCountAtTurnStart = count;
				lastBubbleCountUpdate = turnCounter;
			}
		}

		private int GetBubbleCountOnBoard()
		{
			var count = 0;
			var arr = this.board.cells;
			foreach(var c in arr) {
				if (!c.isPopped && !c.isScheduledToPop) {
					count++;
				}
			}
			return count;
		}

		public override void OnSpawn() {
			// Cleared before base.OnSpawn so the base spawn runs with an empty colour.
			bubbleColorMask = BubbleColorMask.Empty;
			isRevealed = false;
			base.OnSpawn();
		}
	}
}
