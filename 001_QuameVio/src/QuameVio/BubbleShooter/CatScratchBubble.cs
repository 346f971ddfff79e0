/*
 * Clears this bubble's row and the row above it when activated. Each cell in those rows gets a
 * random delay between 0 and 1 second. A scratch effect starts after that delay, and any bubble in
 * the cell pops 0.3 s after the effect. The bubble then schedules its own pop at once.
 */
namespace QuameVio.BubbleShooter
{
	using System.Collections;
	using UnityEngine;

	public class CatScratchBubble : BaseBubble
	{
		#region Attribute

		[SerializeField]
		private GameObject artPrefab;

		[SerializeField]
		protected GameObject scratchEffectPrefab;

		#endregion Attribute

		#region Public Methods

		public override void Activate()
		{
			for (int row = this.row - 1; row <= this.row; row++)
			{
				// Even rows hold colCount cells and odd rows hold one fewer.
				var colCount = row % 2 == 0 ? this.board.colCount : this.board.colCount - 1;
				// A row above the first occupied row is skipped entirely, so no effects are
				// started for it.
				if (row >= this.board.firstOccupiedRow)
				{
					for (int col = 0; col < colCount; col++)
					{
						var delay = Random.Range(0f, 1f);
						StartCoroutine(this.PlayScratchEffect(delay, col, row));

						IBubble bubble = (IBubble)this.board.GetCell(col, row);
						if (bubble != null && !bubble.isPopped && !bubble.isDropped && !bubble.isScheduledToPop && bubble != this)
						{
							bubble.SchedulePop(delay + .3f);
						}
					}
				}
			}

			this.SchedulePop(0f);
			base.Activate();
		}

		private IEnumerator PlayScratchEffect(float delay, int col, int row)
		{
			var elapsedTime = 0f;
			// The wait adds up frame times, so it follows Time.deltaTime scaling.
			while (elapsedTime < delay)
			{
				yield return null;
				elapsedTime += Time.deltaTime;
			}

			var scratchEffect = PoolManager.GetInstance(scratchEffectPrefab);
			scratchEffect.transform.parent = board.bubbleContainer;
			scratchEffect.transform.localPosition = board.GetLocalPosition(this.Position);
			scratchEffect.transform.localScale = Vector3.one;
			scratchEffect.transform.localRotation = Quaternion.identity;
			var effectPoolable = scratchEffect.GetComponent<ParticleEffectPoolable>();
			// The effect is set to destroy itself and return to the pool, so no reference to it is
			// kept here.
			effectPoolable.autoDestroy = true;
			effectPoolable.poolOnDestroy = true;

			var particleSystem = scratchEffect.GetComponentInChildren<ParticleSystem>();
			particleSystem.Play(true);
		}

		#endregion Public Methods

		#region Abstracts

		public override void OnSpawn()
		{
			base.OnSpawn();
			SetArt(artPrefab, artPlacement);
		}

		#endregion
	}
}
