using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// The hex grid the bubbles hang on. Bubbles are children of bubbleContainer; row 0 is at the
	/// container's origin and rows go downward. Odd rows are shifted half a cell to the right.
	/// </summary>
	public class Board : MonoBehaviour, IBoard
	{
		[SerializeField]
		private int m_colCount = 11;
		[SerializeField]
		private int m_rowCount = 12;
		[SerializeField]
		private float m_cellRadius = 0.5f;
		[SerializeField]
		private int m_maxRowsOnScreen = 11;

		[SerializeField]
		private Transform m_bubbleContainer;
		[SerializeField]
		private Transform m_ceiling;

		private BaseGrid<IBubble> m_grid;
		private float m_maxY;

		public event Action<IBubble> BubbleAddedEvent;
		public event Action<IBubble> BubbleRemovedEvent;
		public event Action<int, int> BoardSizeChanged;

		#region Properties
		public Transform Transform { get { return transform; } }
		public Transform bubbleContainer { get { return m_bubbleContainer; } }
		public Transform ceiling { get { return m_ceiling; } }

		public int colCount { get { return m_colCount; } }
		public int rowCount { get { return m_rowCount; } }
		public int maxRowsOnScreen { get { return m_maxRowsOnScreen; } }
		public float cellRadius { get { return m_cellRadius; } }

		public float verticalDistanceBetweenBubbles
		{
			get { return m_cellRadius * Mathf.Sqrt(3f); }
		}

		/// <summary>
		/// World y of the top of the play area: where the container's origin sits when the board is
		/// at rest.
		/// </summary>
		public float maxY { get { return m_maxY; } }

		/// <summary>
		/// World y of the bottom of the play area, maxRowsOnScreen rows below maxY.
		/// </summary>
		public float minY { get { return m_maxY - m_maxRowsOnScreen * verticalDistanceBetweenBubbles; } }

		/// <summary>
		/// The colours the level started with, kept for refilling the queue when the board runs out
		/// of colours.
		/// </summary>
		public BubbleColorMask levelBubbleColors { get; set; }

		/// <summary>
		/// Every bubble on the board, all layers, ordered by layer, row and column. A new array on
		/// each call, so handlers may change the board while iterating it.
		/// </summary>
		public IBubble[] cells
		{
			get
			{
				List<IBubble> result = new List<IBubble>();
				if (m_grid == null)
				{
					return result.ToArray();
				}
				List<int> layers = new List<int>(m_grid.layers);
				layers.Sort();
				foreach (int layer in layers)
				{
					for (int row = 0; row < m_rowCount; row++)
					{
						for (int col = 0; col < m_colCount; col++)
						{
							IBubble bubble = m_grid.Get(col, row, layer);
							if (bubble != null)
							{
								result.Add(bubble);
							}
						}
					}
				}
				return result.ToArray();
			}
		}

		/// <summary>
		/// The top row holding a bubble, or -1 on an empty board.
		/// </summary>
		public int firstOccupiedRow
		{
			get
			{
				for (int row = 0; row < m_rowCount; row++)
				{
					if (IsRowOccupied(row))
					{
						return row;
					}
				}
				return -1;
			}
		}

		/// <summary>
		/// The bottom row holding a bubble, or -1 on an empty board.
		/// </summary>
		public int lastOccupiedRow
		{
			get
			{
				for (int row = m_rowCount - 1; row >= 0; row--)
				{
					if (IsRowOccupied(row))
					{
						return row;
					}
				}
				return -1;
			}
		}
		#endregion

		#region Initialization
		// A board that its caller never Init()s (the level editor's ghost copy) is ready too.
		private void Awake()
		{
			Init();
		}

		public virtual void Init()
		{
			if (m_bubbleContainer == null)
			{
				GameObject container = new GameObject("bubbleContainer");
				container.transform.SetParent(transform, false);
				m_bubbleContainer = container.transform;
			}
			if (m_ceiling == null)
			{
				GameObject ceilingObject = new GameObject("ceiling");
				ceilingObject.transform.SetParent(m_bubbleContainer, false);
				m_ceiling = ceilingObject.transform;
			}
			m_maxY = m_bubbleContainer.position.y;
			m_grid = new BaseGrid<IBubble>(m_colCount, m_rowCount);
		}
		#endregion

		#region Grid
		/// <summary>
		/// Inside the columns and between row 0 and the last row.
		/// </summary>
		public virtual bool IsValidGridPosition(VectorHex position)
		{
			return position.col >= 0 && position.col < m_colCount && position.row >= 0 && position.row < m_rowCount;
		}

		public IBubble GetCell(int col, int row)
		{
			return GetCell(col, row, 0);
		}

		public IBubble GetCell(int col, int row, int layer)
		{
			return m_grid == null ? null : m_grid.Get(col, row, layer);
		}

		public IBubble GetCell(VectorHex position)
		{
			return GetCell(position.col, position.row, 0);
		}

		public IBubble GetCell(VectorHex position, int layer)
		{
			return GetCell(position.col, position.row, layer);
		}

		/// <summary>
		/// The bubbles of every layer at a position, lowest layer first; a new list, empty when the
		/// cell is empty.
		/// </summary>
		public List<IBubble> GetCells(VectorHex position)
		{
			List<IBubble> result = new List<IBubble>();
			if (m_grid == null)
			{
				return result;
			}
			List<int> layers = new List<int>(m_grid.layers);
			layers.Sort();
			foreach (int layer in layers)
			{
				IBubble bubble = m_grid.Get(position.col, position.row, layer);
				if (bubble != null)
				{
					result.Add(bubble);
				}
			}
			return result;
		}

		/// <summary>
		/// Every bubble of one layer, in row-major order.
		/// </summary>
		public List<IBubble> GetCells(int layer)
		{
			List<IBubble> result = new List<IBubble>();
			for (int row = 0; row < m_rowCount; row++)
			{
				for (int col = 0; col < m_colCount; col++)
				{
					IBubble bubble = GetCell(col, row, layer);
					if (bubble != null)
					{
						result.Add(bubble);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Puts a bubble in a cell: the board grows downward when row is past the last row, a
		/// different bubble already in that cell and layer is taken off first, and the bubble is
		/// moved under bubbleContainer to the cell's position.
		/// </summary>
		public void SetCell(int col, int row, IBubble bubble, int layer)
		{
			if (bubble == null)
			{
				RemoveCell(col, row, layer);
				return;
			}
			if (col < 0 || col >= m_colCount || row < 0)
			{
				LogIt.Error(this, "SetCell outside the board: " + col + ", " + row);
				return;
			}
			if (row >= m_rowCount)
			{
				Resize(m_colCount, row + 1);
			}

			IBubble existing = m_grid.Get(col, row, layer);
			if (existing == bubble)
			{
				PlaceBubble(bubble, col, row);
				return;
			}
			if (existing != null)
			{
				RemoveCell(col, row, layer);
			}

			m_grid.Set(col, row, layer, bubble);
			bubble.board = this;
			PlaceBubble(bubble, col, row);

			if (BubbleAddedEvent != null)
			{
				BubbleAddedEvent(bubble);
			}
		}

		public void SetCell(VectorHex position, IBubble bubble, int layer)
		{
			SetCell(position.col, position.row, bubble, layer);
		}

		public void RemoveCell(int col, int row)
		{
			RemoveCell(col, row, 0);
		}

		/// <summary>
		/// Takes the bubble off the grid; the bubble keeps its col, row and transform.
		/// </summary>
		public void RemoveCell(int col, int row, int layer)
		{
			IBubble bubble = GetCell(col, row, layer);
			if (bubble == null)
			{
				return;
			}
			m_grid.Set(col, row, layer, null);
			if (BubbleRemovedEvent != null)
			{
				BubbleRemovedEvent(bubble);
			}
		}

		public void RemoveCell(VectorHex position, int layer)
		{
			RemoveCell(position.col, position.row, layer);
		}

		public void RemoveCells(VectorHex position)
		{
			RemoveWhere(position.row, position.row + 1, position.col, position.col + 1);
		}

		public void Clear()
		{
			if (m_grid == null)
			{
				return;
			}
			RemoveWhere(0, m_rowCount, 0, m_colCount);
			m_grid.Clear();
		}

		/// <summary>
		/// Changes the number of columns and rows; bubbles that no longer fit are taken off.
		/// </summary>
		public void Resize(int cols, int rows)
		{
			cols = Mathf.Max(0, cols);
			rows = Mathf.Max(0, rows);
			RemoveWhere(rows, m_rowCount, 0, m_colCount);
			RemoveWhere(0, Mathf.Min(rows, m_rowCount), cols, m_colCount);
			m_grid.Resize(cols, rows);
			m_colCount = cols;
			m_rowCount = rows;
			RaiseBoardSizeChanged();
		}

		/// <summary>
		/// Adds count empty rows before rowIndex; the bubbles from rowIndex down move down by count
		/// rows.
		/// </summary>
		public void InsertRows(int rowIndex, int count)
		{
			if (count <= 0)
			{
				return;
			}
			rowIndex = Mathf.Clamp(rowIndex, 0, m_rowCount);
			List<KeyValuePair<int, IBubble>> moved = TakeRowsFrom(rowIndex);
			m_grid.Resize(m_colCount, m_rowCount + count);
			m_rowCount += count;
			foreach (KeyValuePair<int, IBubble> pair in moved)
			{
				IBubble bubble = pair.Value;
				bubble.row += count;
				m_grid.Set(bubble.col, bubble.row, pair.Key, bubble);
				PlaceBubble(bubble, bubble.col, bubble.row);
			}
			RaiseBoardSizeChanged();
		}

		/// <summary>
		/// Removes count rows starting at rowIndex; their bubbles are taken off (BubbleRemovedEvent)
		/// and the rows below move up.
		/// </summary>
		public void RemoveRows(int rowIndex, int count)
		{
			if (rowIndex < 0)
			{
				count += rowIndex;
				rowIndex = 0;
			}
			count = Mathf.Min(count, m_rowCount - rowIndex);
			if (count <= 0)
			{
				return;
			}
			RemoveWhere(rowIndex, rowIndex + count, 0, m_colCount);
			List<KeyValuePair<int, IBubble>> moved = TakeRowsFrom(rowIndex + count);
			m_grid.Resize(m_colCount, m_rowCount - count);
			m_rowCount -= count;
			foreach (KeyValuePair<int, IBubble> pair in moved)
			{
				IBubble bubble = pair.Value;
				bubble.row -= count;
				m_grid.Set(bubble.col, bubble.row, pair.Key, bubble);
				PlaceBubble(bubble, bubble.col, bubble.row);
			}
			RaiseBoardSizeChanged();
		}

		/// <summary>
		/// Number of bubbles on the board, all layers.
		/// </summary>
		public int GetSize()
		{
			return cells.Length;
		}

		/// <summary>
		/// The colours of the bubbles still in play (not popped, dropped or scheduled to pop).
		/// </summary>
		public BubbleColorMask GetBubbleColorsOnBoard()
		{
			BubbleColorMask mask = BubbleColorMask.None;
			foreach (IBubble bubble in cells)
			{
				if (bubble.isPopped || bubble.isDropped || bubble.isScheduledToPop)
				{
					continue;
				}
				mask |= bubble.bubbleColorMask;
			}
			return mask;
		}
		#endregion

		#region Positions
		public virtual Vector2 GetLocalPosition(VectorHex position)
		{
			return GetGridLocalPosition(position);
		}

		public Vector3 GetWorldPosition(VectorHex position)
		{
			return m_bubbleContainer.TransformPoint(GetLocalPosition(position));
		}

		/// <summary>
		/// The cell whose centre is nearest to a point in bubbleContainer space.
		/// </summary>
		public virtual VectorHex GetIndexFromLocalPoint(Vector2 localPosition)
		{
			float rowHeight = verticalDistanceBetweenBubbles;
			int approxRow = Mathf.RoundToInt(-localPosition.y / rowHeight);
			VectorHex best = VectorHex.FromColumnRowCoordinates(0, approxRow);
			float bestDistance = float.MaxValue;
			for (int row = approxRow - 1; row <= approxRow + 1; row++)
			{
				float offset = (row & 1) != 0 ? m_cellRadius : 0f;
				int col = Mathf.RoundToInt((localPosition.x - m_cellRadius - offset) / (2f * m_cellRadius));
				VectorHex candidate = VectorHex.FromColumnRowCoordinates(col, row);
				float distance = (GetGridLocalPosition(candidate) - localPosition).sqrMagnitude;
				if (distance < bestDistance)
				{
					bestDistance = distance;
					best = candidate;
				}
			}
			return best;
		}

		public VectorHex GetIndexFromWorldPoint(Vector3 worldPoint)
		{
			return GetIndexFromLocalPoint(m_bubbleContainer.InverseTransformPoint(worldPoint));
		}

		/// <summary>
		/// The empty cell (layer 0) nearest to a world point, searched within two cells of the point.
		/// Rows below the last row count as free, the board grows when a bubble is set there.
		/// </summary>
		public bool GetNearestAvailableIndexFromWorldPoint(Vector3 worldPoint, out VectorHex index)
		{
			Vector2 localPoint = m_bubbleContainer.InverseTransformPoint(worldPoint);
			VectorHex center = GetIndexFromLocalPoint(localPoint);
			index = center;
			float bestDistance = float.MaxValue;
			bool found = false;
			foreach (VectorHex candidate in center.GetInRange(2))
			{
				if (candidate.col < 0 || candidate.col >= m_colCount || candidate.row < 0)
				{
					continue;
				}
				if (candidate.row < m_rowCount && !IsValidGridPosition(candidate))
				{
					continue;
				}
				if (GetCell(candidate.col, candidate.row, 0) != null)
				{
					continue;
				}
				float distance = (GetLocalPosition(candidate) - localPoint).sqrMagnitude;
				if (distance < bestDistance)
				{
					bestDistance = distance;
					index = candidate;
					found = true;
				}
			}
			return found;
		}

		/// <summary>
		/// How far bubbleContainer must move up (negative: down) so that the last occupied row is the
		/// visibleRows-th row below maxY. With clampToTop the container never ends below maxY.
		/// </summary>
		public float GetScrollAmount(int visibleRows, bool clampToTop = true)
		{
			int lastRow = lastOccupiedRow;
			float targetY = m_maxY + (lastRow - visibleRows + 1) * verticalDistanceBetweenBubbles;
			if (clampToTop)
			{
				targetY = Mathf.Max(targetY, m_maxY);
			}
			return targetY - m_bubbleContainer.position.y;
		}

		/// <summary>
		/// Puts every bubble back at its cell's position, e.g. after the layout changed.
		/// </summary>
		public void RepositionBubbles()
		{
			foreach (IBubble bubble in cells)
			{
				bubble.gameObject.transform.localPosition = GetLocalPosition(bubble.Position);
			}
		}
		#endregion

		#region Helpers
		private bool IsRowOccupied(int row)
		{
			if (m_grid == null)
			{
				return false;
			}
			foreach (int layer in m_grid.layers)
			{
				for (int col = 0; col < m_colCount; col++)
				{
					if (m_grid.Get(col, row, layer) != null)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Cell centre in bubbleContainer space: column 0 touches x = 0, odd rows are half a cell to
		/// the right.
		/// </summary>
		private Vector2 GetGridLocalPosition(VectorHex position)
		{
			float x = m_cellRadius + position.col * 2f * m_cellRadius + ((position.row & 1) != 0 ? m_cellRadius : 0f);
			return new Vector2(x, -position.row * verticalDistanceBetweenBubbles);
		}

		/// <summary>
		/// Takes off (with BubbleRemovedEvent) every bubble in rows [rowFrom, rowTo) and columns
		/// [colFrom, colTo), all layers.
		/// </summary>
		private void RemoveWhere(int rowFrom, int rowTo, int colFrom, int colTo)
		{
			if (m_grid == null)
			{
				return;
			}
			List<int> layers = new List<int>(m_grid.layers);
			foreach (int layer in layers)
			{
				for (int row = rowFrom; row < rowTo; row++)
				{
					for (int col = colFrom; col < colTo; col++)
					{
						RemoveCell(col, row, layer);
					}
				}
			}
		}

		/// <summary>
		/// Takes every bubble at or below fromRow off the grid (no events) and returns it with its
		/// layer.
		/// </summary>
		private List<KeyValuePair<int, IBubble>> TakeRowsFrom(int fromRow)
		{
			List<KeyValuePair<int, IBubble>> taken = new List<KeyValuePair<int, IBubble>>();
			List<int> layers = new List<int>(m_grid.layers);
			foreach (int layer in layers)
			{
				for (int row = fromRow; row < m_rowCount; row++)
				{
					for (int col = 0; col < m_colCount; col++)
					{
						IBubble bubble = m_grid.Get(col, row, layer);
						if (bubble != null)
						{
							taken.Add(new KeyValuePair<int, IBubble>(layer, bubble));
							m_grid.Set(col, row, layer, null);
						}
					}
				}
			}
			return taken;
		}

		private void PlaceBubble(IBubble bubble, int col, int row)
		{
			bubble.col = col;
			bubble.row = row;
			Transform bubbleTransform = bubble.gameObject.transform;
			bubbleTransform.SetParent(m_bubbleContainer, false);
			bubbleTransform.localPosition = GetLocalPosition(VectorHex.FromColumnRowCoordinates(col, row));
			bubbleTransform.localRotation = Quaternion.identity;
			bubbleTransform.localScale = Vector3.one;
			// A bubble fired from the queue (layer 9, BubbleQueue) joins the board's bubble layer,
			// the one the launcher's aim casts against (12, BubbleLauncher).
			if (bubble.gameObject.layer == 9)
			{
				bubble.gameObject.layer = 12;
			}
		}

		private void RaiseBoardSizeChanged()
		{
			if (BoardSizeChanged != null)
			{
				BoardSizeChanged(m_colCount, m_rowCount);
			}
		}
		#endregion
	}
}
