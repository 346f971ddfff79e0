using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A shooter whose level is a stack of segments of segmentRowCount rows, counted from the bottom
	/// of the level: segment 0 is the bottom rows and is played first. After loading, only segment 0
	/// stays on the board; the bubbles of the other segments are kept (inactive) in segments, with
	/// rows counted from the top of their segment. A cleared segment brings on the next one; clearing
	/// the last one wins.
	/// </summary>
	public abstract class SegmentedBubbleShooter : PlaymakerBubbleShooter
	{
		[SerializeField]
		protected int segmentRowCount = 10;

		protected List<List<IBubble>> segments = new List<List<IBubble>>();

		/// <summary>
		/// Fired when a segment has been put on the board.
		/// </summary>
		public event Action SegmentLoadedEvent;

		public int segmentCount
		{
			get { return segments.Count; }
		}

		public int currentSegmentIndex { get; protected set; }

		/// <summary>
		/// The segment a row belongs to, counting segments of segmentRowCount rows up from the bottom
		/// row (rowCount - 1). E.g. with 10-row segments and 30 rows, rows 20-29 are segment 0 and
		/// rows 0-9 segment 2.
		/// </summary>
		public static int GetSegmentIndex(int row, int segmentRowCount, int rowCount)
		{
			if (segmentRowCount <= 0)
			{
				return 0;
			}
			int rowsFromBottom = rowCount - 1 - row;
			if (rowsFromBottom < 0)
			{
				return 0;
			}
			return rowsFromBottom / segmentRowCount;
		}

		public override void Load(ILevelData levelData)
		{
			base.Load(levelData);
			SplitIntoSegments();
		}

		/// <summary>
		/// True once no bubble of the current segment is left on the board.
		/// </summary>
		public virtual bool IsSegmentClear()
		{
			return board.GetSize() == 0;
		}

		protected override IEnumerator AfterTurnSequence()
		{
			if (IsSegmentClear() && currentSegmentIndex < segmentCount - 1)
			{
				int segmentBefore = currentSegmentIndex;
				yield return StartCoroutine(NextSegmentSequence());
				if (currentSegmentIndex == segmentBefore)
				{
					// The sequence did not bring on another segment: the level is done.
					EndGame(true);
					yield break;
				}
			}
			else if (IsSegmentClear())
			{
				EndGame(true);
				yield break;
			}
			yield return StartCoroutine(base.AfterTurnSequence());
		}

		/// <summary>
		/// Puts the next segment on the board above the bubbles left there.
		/// </summary>
		protected virtual IEnumerator NextSegmentSequence()
		{
			if (currentSegmentIndex >= segmentCount - 1)
			{
				yield break;
			}
			currentSegmentIndex++;
			List<IBubble> segment = segments[currentSegmentIndex];
			board.InsertRows(0, segmentRowCount);
			foreach (IBubble bubble in segment)
			{
				bubble.gameObject.SetActive(true);
				board.SetCell(bubble.col, bubble.row, bubble, bubble.layer);
			}
			UpdateFirstRowIndex();
			UpdateCeilingPosition();

			if (SegmentLoadedEvent != null)
			{
				SegmentLoadedEvent();
			}
		}

		private void SplitIntoSegments()
		{
			segments = new List<List<IBubble>>();
			currentSegmentIndex = 0;

			int rowCount = board.rowCount;
			int count = Mathf.Max(1, (rowCount + segmentRowCount - 1) / Mathf.Max(1, segmentRowCount));
			for (int i = 0; i < count; i++)
			{
				segments.Add(new List<IBubble>());
			}

			foreach (IBubble bubble in board.cells)
			{
				int index = Mathf.Min(GetSegmentIndex(bubble.row, segmentRowCount, rowCount), count - 1);
				segments[index].Add(bubble);
				if (index == 0)
				{
					continue;
				}
				// Rows of later segments count from the top of their segment's block.
				int blockTop = rowCount - (index + 1) * segmentRowCount;
				board.RemoveCell(bubble.col, bubble.row, bubble.layer);
				bubble.row -= blockTop;
				bubble.gameObject.SetActive(false);
			}
		}
	}
}
