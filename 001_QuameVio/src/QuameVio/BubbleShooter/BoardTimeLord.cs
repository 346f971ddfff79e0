using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Undo and redo for the level editor's board: a snapshot holds the board's size and the saved
	/// data of every bubble; going back or forward rebuilds the board from it.
	/// </summary>
	public class BoardTimeLord
	{
		private class BubbleRecord
		{
			public BubbleTypeBubbleDataPair pair;
			public ColorRandomizer colorRandomizer;
		}

		private class Snapshot
		{
			public int colCount;
			public int rowCount;
			public List<BubbleRecord> bubbles = new List<BubbleRecord>();
		}

		private readonly IBoard m_board;
		private readonly IBubbleDatabase m_bubbleDatabase;
		private readonly Stack<Snapshot> m_past = new Stack<Snapshot>();
		private readonly Stack<Snapshot> m_future = new Stack<Snapshot>();

		public BoardTimeLord(IBoard board, IBubbleDatabase bubbleDatabase)
		{
			m_board = board;
			m_bubbleDatabase = bubbleDatabase;
		}

		/// <summary>
		/// Records the board as it is now, before a change; the redo history is dropped.
		/// </summary>
		public void TakeSnapshot()
		{
			m_past.Push(Capture());
			m_future.Clear();
		}

		public void Undo()
		{
			if (m_past.Count == 0)
			{
				return;
			}
			m_future.Push(Capture());
			Restore(m_past.Pop());
		}

		public void Redo()
		{
			if (m_future.Count == 0)
			{
				return;
			}
			m_past.Push(Capture());
			Restore(m_future.Pop());
		}

		public void Reset()
		{
			m_past.Clear();
			m_future.Clear();
		}

		private Snapshot Capture()
		{
			Snapshot snapshot = new Snapshot();
			snapshot.colCount = m_board.colCount;
			snapshot.rowCount = m_board.rowCount;
			foreach (IBubble bubble in m_board.cells)
			{
				BubbleRecord record = new BubbleRecord();
				record.pair = BubbleTypeBubbleDataPair.FromBubble(bubble);
				ColoredBubbleBase colored = bubble as ColoredBubbleBase;
				record.colorRandomizer = colored != null ? colored.colorRandomizer : null;
				snapshot.bubbles.Add(record);
			}
			return snapshot;
		}

		private void Restore(Snapshot snapshot)
		{
			IBubble[] oldBubbles = m_board.cells;
			m_board.Clear();
			foreach (IBubble bubble in oldBubbles)
			{
				Object.Destroy(bubble.gameObject);
			}
			m_board.Resize(snapshot.colCount, snapshot.rowCount);

			foreach (BubbleRecord record in snapshot.bubbles)
			{
				GameObject prefab = m_bubbleDatabase.GetBubblePrefab(record.pair.bubbleType);
				if (prefab == null)
				{
					continue;
				}
				IBubble bubble = Object.Instantiate(prefab).GetComponent<IBubble>();
				bubble.board = m_board;
				bubble.bubbleType = record.pair.bubbleType;
				bubble.Load(new Dictionary<string, object>(record.pair.bubbleData));
				ColoredBubbleBase colored = bubble as ColoredBubbleBase;
				if (colored != null && record.colorRandomizer != null)
				{
					colored.colorRandomizer = record.colorRandomizer;
					if (colored.isRandomizable)
					{
						colored.Normalize();
					}
				}
				m_board.SetCell(bubble.col, bubble.row, bubble, bubble.layer);
			}
		}
	}
}
