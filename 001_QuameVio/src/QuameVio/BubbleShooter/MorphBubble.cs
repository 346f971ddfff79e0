namespace QuameVio.BubbleShooter
{
	using System.Collections.Generic;
	using UnityEngine;
	using Random = UnityEngine.Random;

	/// <summary>
	/// Changes colour each turn, going in a shuffled order through the colours that are on the
	/// board.
	/// </summary>
	public class MorphBubble : BaseBubble, IHandleTurnStart
	{
		#region Attributes

		[SerializeField]
		private GameObject artPrefab;

		[SerializeField]
		private AudioClip morphSfx;
		/// <summary>
		/// Static, so all morph bubbles share one sound, and a new sound only starts when the last
		/// one has finished.
		/// </summary>
		static int? morphSfxId;

		private int currentColorIndex;

		private List<BubbleColorMask> colorSequence;

		private int turnCount;

		#endregion Attributes

		#region Public Properties

		public override BubbleColorMask bubbleColorMask {
			get { return base.bubbleColorMask; }
			set {
				var old = base.bubbleColorMask;
				base.bubbleColorMask = value;
				if (this.bubbleArt) {
					var animator = this.bubbleArt.GetComponentInChildren<Animator>();
					var idx = 0;
					// The indexes here have to match the integer states of the art's Animator; 0
					// covers any other mask.
					if (base.bubbleColorMask == BubbleColorMask.Red) { idx = 1; }
					else if (base.bubbleColorMask == BubbleColorMask.Yellow) { idx = 2; }
					else if (base.bubbleColorMask == BubbleColorMask.Green) { idx = 3; }
					else if (base.bubbleColorMask == BubbleColorMask.Silver) { idx = 4; }
					else if (base.bubbleColorMask == BubbleColorMask.Orange) { idx = 5; }
					else if (base.bubbleColorMask == BubbleColorMask.Blue) { idx = 6; }
					animator.SetInteger("Color", idx);

					if (base.bubbleColorMask != old && this.morphSfx != null) {
						if (morphSfxId != null) {
							int esid;
							if (!AudioManager.instance.IsSoundEffectPlaying(morphSfxId.Value) &&
							    AudioManager.instance.PlaySoundEffect(this.morphSfx, out esid)) {
								morphSfxId = esid;
							}
						}
						else {
							int sfx;
							if (AudioManager.instance.PlaySoundEffect(this.morphSfx, out sfx)) {
								morphSfxId = sfx;
							}
						}
					}
				}
			}
		}

		#endregion Public Properties

		#region Abstract Methods

		public override void OnSpawn()
		{
			SetArt(this.artPrefab, this.artPlacement);
			this.currentColorIndex = 0;
			this.turnCount = 0;
			base.OnSpawn();
		}

		public void OnTurnStart()
		{
			this.turnCount++;
			// lastUpdated is static and holds the frame the shared colour cache was last rebuilt
			// in, so the cache is rebuilt once per frame for all morph bubbles.
			if (Time.frameCount != lastUpdated) {
				cachedBubbleColorsOnBoard = this.GetBubbleColorsOnBoard().Split();
				lastUpdated = Time.frameCount;
			}
			this.NextColor();
		}

		#endregion Abstract Methods

		private void SetSequence()
		{
			// The order is kept until none of its colours are left on the board; then it is built
			// again from the colours on the board.
			this.colorSequence = new List<BubbleColorMask>(this.GetBubbleColorsOnBoard().Split());

			// Shuffle
			for (var i = 0; i < this.colorSequence.Count; i++) {
				var temp = this.colorSequence[i];
				var pos = Random.Range(i, this.colorSequence.Count);
				this.colorSequence[i] = this.colorSequence[pos];
				this.colorSequence[pos] = temp;
			}
		}

		private static int lastUpdated = -1;

		private static BubbleColorMask[] cachedBubbleColorsOnBoard;

		private BubbleColorMask GetNextColor()
		{
			var tmp = new HashSet<BubbleColorMask>(MorphBubble.cachedBubbleColorsOnBoard);

			if (tmp.Count == 0) {
				// There are no color bubbles on the board at this moment
				return this.bubbleColorMask;
			}

			if (!this.colorSequence.Exists(c => tmp.Contains(c))) {
				this.SetSequence();
			}

			// Jump to the next color on the color sequence that is still on the board
			// this gives up the appearance of sequenced colored transformation
			do {
				// The sequence holds at least one colour that is still on the board here.
				this.currentColorIndex = (this.currentColorIndex + 1) % this.colorSequence.Count;
			}
			while (!tmp.Contains(this.colorSequence[this.currentColorIndex]));
			return this.colorSequence[this.currentColorIndex];
		}

		private void NextColor()
		{
			if (this.colorSequence == null) {
				this.SetSequence();
			}

			this.bubbleColorMask = this.GetNextColor();
		}

		public BubbleColorMask GetBubbleColorsOnBoard()
		{
			BubbleColorMask mask = BubbleColorMask.Empty;
			var cells = this.board.cells;
			foreach (IBubble bb in cells) {
				if (bb == null) {
					continue;
				}

				// Other morph bubbles are left out so that their changing colours do not feed back
				// into the choice of colours.
				if (bb.isPopped || bb.isDropped || bb.isScheduledToPop || bb is MorphBubble) {
					continue;
				}

				mask = mask | bb.bubbleColorMask;
			}
			return mask;
		}
	}
}
