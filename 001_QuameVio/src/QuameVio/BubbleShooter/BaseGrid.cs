/*
 * Keeps one flat array per layer, created by the first non-null Set on that layer and indexed as
 * row * colCount + col. Get returns null for cells outside the grid or for layers that were never
 * created, and Set ignores cells outside the grid. Resize rebuilds every layer's array and copies
 * across the cells that fit both the old and the new size. Clear drops all the layers.
 */
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A grid of colCount x rowCount cells with any number of layers, stored per layer in row-major
	/// order.
	/// </summary>
	public class BaseGrid<T> where T : class
	{
		private readonly Dictionary<int, T[]> m_layers = new Dictionary<int, T[]>();

		public int colCount { get; private set; }
		public int rowCount { get; private set; }

		public BaseGrid(int colCount, int rowCount)
		{
			this.colCount = colCount;
			this.rowCount = rowCount;
		}

		public static int GetOneDimensionalIndex(int col, int row, int colCount)
		{
			return row * colCount + col;
		}

		/// <summary>
		/// Example on an 11 x 12 grid: col 3, row 1, layer 2 gives 2 * 132 + 1 * 11 + 3 = 278.
		/// </summary>
		public static int GetOneDimensionalIndex(int col, int row, int layer, int colCount, int rowCount)
		{
			return layer * colCount * rowCount + row * colCount + col;
		}

		public IEnumerable<int> layers
		{
			// Holds only the layers that have received a non-null value; a layer stays listed
			// after its cells are set back to null.
			get { return m_layers.Keys; }
		}

		public bool Contains(int col, int row)
		{
			return col >= 0 && row >= 0 && col < colCount && row < rowCount;
		}

		public T Get(int col, int row, int layer)
		{
			T[] cells;
			if (!Contains(col, row) || !m_layers.TryGetValue(layer, out cells))
			{
				return null;
			}
			return cells[GetOneDimensionalIndex(col, row, colCount)];
		}

		public void Set(int col, int row, int layer, T value)
		{
			if (!Contains(col, row))
			{
				return;
			}
			T[] cells;
			if (!m_layers.TryGetValue(layer, out cells))
			{
				// Clearing a cell on a layer that does not exist creates nothing.
				if (value == null)
				{
					return;
				}
				cells = new T[colCount * rowCount];
				m_layers.Add(layer, cells);
			}
			cells[GetOneDimensionalIndex(col, row, colCount)] = value;
		}

		/// <summary>
		/// Changes the size, keeping every cell that still fits at its col and row.
		/// </summary>
		public void Resize(int cols, int rows)
		{
			// The keys are copied first because the loop reassigns m_layers[layer], and changing
			// the dictionary while enumerating its Keys can invalidate the enumerator.
			List<int> keys = new List<int>(m_layers.Keys);
			foreach (int layer in keys)
			{
				T[] old = m_layers[layer];
				T[] cells = new T[cols * rows];
				for (int row = 0; row < rowCount && row < rows; row++)
				{
					for (int col = 0; col < colCount && col < cols; col++)
					{
						// The old and new indexes use different widths: col 2, row 1 moves from
						// index 13 at width 11 to index 11 at width 9.
						cells[GetOneDimensionalIndex(col, row, cols)] = old[GetOneDimensionalIndex(col, row, colCount)];
					}
				}
				m_layers[layer] = cells;
			}
			// The counts are updated only after copying, because the loops above read the old
			// colCount and rowCount.
			colCount = cols;
			rowCount = rows;
		}

		public void Clear()
		{
			m_layers.Clear();
		}
	}
}
