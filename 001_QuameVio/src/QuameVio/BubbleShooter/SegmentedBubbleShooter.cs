using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A shooter whose level is a stack of segments of segmentRowCount rows, counted from the bottom
	/// of the level: segment 0 is the bottom rows and is played first. After loading, only segment 0
	/// stays on the board, on its level rows; the bubbles of the other segments are kept (inactive) in
	/// segments, each segment's rows raised by segmentRowCount for every segment above it, so that
	/// adding (segmentRowCount + gap) rows per such segment stacks it above segment 0 with gap rows
	/// between (as the intro shows them). A cleared segment runs NextSegmentSequence, then the next
	/// segment takes the rows segment 0 had and the board scrolls to it; clearing the last one wins.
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

		/// <summary>
		/// Only segment 0's bubbles join the board's bookkeeping (OnBubbleAddedOnBoard) here; those
		/// of a later segment join when it is put on the board.
		/// </summary>
		public override void Load(ILevelData levelData)
		{
			board.BubbleAddedEvent -= OnBubbleAddedOnBoard;
			base.Load(levelData);
			board.BubbleAddedEvent += OnBubbleAddedOnBoard;
			SplitIntoSegments();
			foreach (IBubble bubble in board.cells)
			{
				OnBubbleAddedOnBoard(bubble);
			}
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
				yield return StartCoroutine(NextSegmentSequence());
				PutNextSegmentOnBoard();
			}
			else if (IsSegmentClear())
			{
				EndGame(true);
				yield break;
			}
			yield return StartCoroutine(base.AfterTurnSequence());
		}

		/// <summary>
		/// Runs when a segment is cleared, before the next one is put on the board.
		/// </summary>
		protected virtual IEnumerator NextSegmentSequence()
		{
			yield break;
		}

		/// <summary>
		/// Puts the next segment on the rows segment 0 had, scrolls the board so that its top row is
		/// at the top of the play area and lets the launcher shoot again.
		/// </summary>
		private void PutNextSegmentOnBoard()
		{
			currentSegmentIndex++;
			foreach (IBubble bubble in segments[currentSegmentIndex])
			{
				bubble.row += (segmentCount - 1) * segmentRowCount;
				bubble.gameObject.SetActive(true);
				board.SetCell(bubble.col, bubble.row, bubble, bubble.layer);
			}
			board.bubbleContainer.position += Vector3.up * board.GetScrollAmount(board.lastOccupiedRow - board.firstOccupiedRow + 1, true);
			UpdateFirstRowIndex();
			UpdateCeilingPosition();
			bubbleLauncher.shootingLocked = false;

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
				board.RemoveCell(bubble.col, bubble.row, bubble.layer);
				bubble.row -= (count - 1 - index) * segmentRowCount;
				bubble.gameObject.SetActive(false);
			}
		}
	}
}
