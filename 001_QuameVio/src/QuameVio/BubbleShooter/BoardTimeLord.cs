using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Undo and redo for the level editor's board. The editor calls TakeSnapshot after each change
	/// (a finished stroke, a paste), so the history is a list of board states: undo goes back to the
	/// state recorded before the current one, redo forward again. A snapshot holds the board's size
	/// and the saved data of every bubble; going back or forward rebuilds the board from it.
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
		// The state last recorded, the one undo steps back from; null after Reset until the next
		// TakeSnapshot.
		private Snapshot m_current;

		public BoardTimeLord(IBoard board, IBubbleDatabase bubbleDatabase)
		{
			m_board = board;
			m_bubbleDatabase = bubbleDatabase;
			m_current = Capture();
		}

		/// <summary>
		/// Records the board as it is now, after a change; the redo history is dropped.
		/// </summary>
		public void TakeSnapshot()
		{
			if (m_current != null)
			{
				m_past.Push(m_current);
			}
			m_current = Capture();
			m_future.Clear();
		}

		public void Undo()
		{
			if (m_past.Count == 0)
			{
				return;
			}
			m_future.Push(m_current);
			m_current = m_past.Pop();
			Restore(m_current);
		}

		public void Redo()
		{
			if (m_future.Count == 0)
			{
				return;
			}
			m_past.Push(m_current);
			m_current = m_future.Pop();
			Restore(m_current);
		}

		/// <summary>
		/// Forgets the history, e.g. before another level is loaded.
		/// </summary>
		public void Reset()
		{
			m_past.Clear();
			m_future.Clear();
			m_current = null;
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
