/*
 * A shot that does not land on the board. After Activate it sweeps upward through the board,
 * scheduling a pop for each eligible bubble its circle overlaps. Every FixedUpdate checks two end
 * conditions: reaching rowLength rows above the lowest bubble first touched, or standing still
 * within one row of the ceiling. On either, it marks itself done, schedules its own pop and raises
 * its activate event. OnSpawn clears the per-flight state so a pooled instance can fly again.
 */
namespace QuameVio.BubbleShooter
{
	using UnityEngine;

	public class FireballBubble : BaseBubble, IDontLandOnBoard
	{
		#region Attribute

		[SerializeField]
		private GameObject artPrefab;

		[SerializeField]
		private int rowLength = 6;

		[SerializeField]
		private AudioClip swooshSfx;
		public float widthMultiplier = 1;

		private bool m_isDone = false;

		public bool popUnpoppableBubble = true;
		private bool isActivated = false;
		/// <summary>
		/// The y of the lowest bubble in the first overlap that contained any bubble; it stays null
		/// until then.
		/// </summary>
		private float? firstBubblePosition = null;
		private Vector3? previousPosition = null;

		#endregion Attribute

		#region Property

		public bool isDone { get { return m_isDone; }
			private set { m_isDone = value; }
		}

		#endregion Property

		#region Abstracts

		public override void Activate()
		{
			this.isActivated = true;

			if (swooshSfx) { AudioManager.instance.PlaySoundEffect(swooshSfx); }
		}

		private void FixedUpdate()
		{
			if (!isActivated || isDone) {
				return;
			}

			bool reachedEnd = false;
			if (this.firstBubblePosition != null) {
				// With rowLength 6 the limit is that first y plus 5 row spacings, and the fireball
				// is clamped there, so it covers 6 rows including the first.
				if (gameObject.transform.position.y >= this.firstBubblePosition.Value + (this.rowLength - 1) * board.verticalDistanceBetweenBubbles) {
					var pos = gameObject.transform.position;
					pos.y = this.firstBubblePosition.Value + (this.rowLength - 1) * board.verticalDistanceBetweenBubbles;
					gameObject.transform.position = pos;
					reachedEnd = true;
				}
			}
			if (this.previousPosition != null) {
				var ceilingVPos = board.ceiling.transform.position.y;
				var distance = Mathf.Abs(ceilingVPos - transform.position.y);
				// Standing still counts as an end only near the ceiling, so a stall lower on the
				// board does not end the sweep.
				bool didntMove = ((gameObject.transform.position-this.previousPosition.Value).magnitude <= float.Epsilon);
				bool isCloseToCeiling = (distance < this.board.verticalDistanceBetweenBubbles);
				if (didntMove && isCloseToCeiling) {
					reachedEnd = true;
				}
			}
			if (reachedEnd) {
				this.isDone = true;
				this.SchedulePop();
				this.RaiseActivateEvent();
			}

			// Only colliders on layer 8 are tested, within a radius of half a cell times
			// widthMultiplier.
			int layerMask2 = 1 << 8;
			Collider2D[] colliders = Physics2D.OverlapCircleAll(gameObject.transform.position, board.cellRadius * .5f * widthMultiplier, layerMask2);
			if (colliders != null) {
				// Set only once, from the first overlap that held any bubble, taking the smallest
				// y among those bubbles.
				if (this.firstBubblePosition == null) {
					foreach (var c in colliders) {
						IBubble ignore = c.GetComponent<IBubble>();
						if (ignore != null) {
							if (this.firstBubblePosition == null) {
								this.firstBubblePosition = ignore.gameObject.transform.position.y;
							}
							else {
								this.firstBubblePosition = Mathf.Min(this.firstBubblePosition.Value, ignore.gameObject.transform.position.y);
							}
						}
					}
				}

				foreach (var c in colliders) {
					IBubble bb = c.GetComponent<IBubble>();
					if (bb != null)
					{
						if (!bb.isDropped && !bb.isPopped && !bb.isScheduledToPop && (bb.isPoppable || this.popUnpoppableBubble))
						{
							if (this.firstBubblePosition != null) {
								// Bubbles above the row limit are left alone even when the circle
								// reaches them.
								if (bb.gameObject.transform.position.y > this.firstBubblePosition.Value + (this.rowLength - 1) * board.verticalDistanceBetweenBubbles) {
									continue;
								}
							}
							bb.SchedulePop();
						}
					}
				}
			}

			// Stored after the checks, so the next step compares against this step's position.
			this.previousPosition = gameObject.transform.position;
		}

		public override void OnSpawn()
		{
			base.OnSpawn();
			this.m_isDone = false;
			this.isActivated = false;
			this.firstBubblePosition = null;
			this.previousPosition = null;
			SetArt(artPrefab, artPlacement);
		}

		#endregion
	}
}
