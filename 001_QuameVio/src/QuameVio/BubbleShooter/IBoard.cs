/*
 * Declares the board contract that the shooter and the level editor use. Cells are addressed by
 * column and row or by VectorHex, and a cell can hold several layers. Callers read and write
 * cells, resize the board or shift rows, and convert between grid, local and world positions.
 * BubbleAddedEvent and BubbleRemovedEvent report changes to the cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// The hex grid of bubbles. A cell (col, row) holds one bubble per layer; layer 0 is the main
	/// bubble grid.
	/// </summary>
	public interface IBoard
	{
		event Action<IBubble> BubbleAddedEvent;
		event Action<IBubble> BubbleRemovedEvent;
		event Action<int, int> BoardSizeChanged;

		Transform Transform { get; }
		Transform bubbleContainer { get; }
		Transform ceiling { get; }

		IBubble[] cells { get; }
		int colCount { get; }
		int rowCount { get; }
		int firstOccupiedRow { get; }
		int lastOccupiedRow { get; }
		float cellRadius { get; }
		float verticalDistanceBetweenBubbles { get; }
		float maxY { get; }
		float minY { get; }
		BubbleColorMask levelBubbleColors { get; set; }

		void Init();
		bool IsValidGridPosition(VectorHex position);

		IBubble GetCell(int col, int row);
		IBubble GetCell(int col, int row, int layer);
		IBubble GetCell(VectorHex position);
		IBubble GetCell(VectorHex position, int layer);
		List<IBubble> GetCells(VectorHex position);
		List<IBubble> GetCells(int layer);

		void SetCell(int col, int row, IBubble bubble, int layer);
		/// <summary>
		/// The level editor's Paste passes the bubble's own layer here, so each placed bubble goes
		/// to the layer it reports.
		/// </summary>
		void SetCell(VectorHex position, IBubble bubble, int layer);
		void RemoveCell(int col, int row);
		void RemoveCell(int col, int row, int layer);
		void RemoveCell(VectorHex position, int layer);
		void RemoveCells(VectorHex position);

		void Clear();
		void Resize(int cols, int rows);
		void InsertRows(int rowIndex, int count);
		void RemoveRows(int rowIndex, int count);

		int GetSize();
		BubbleColorMask GetBubbleColorsOnBoard();
		float GetScrollAmount(int visibleRows, bool clampToTop = true);

		Vector2 GetLocalPosition(VectorHex position);
		Vector3 GetWorldPosition(VectorHex position);
		/// <summary>
		/// The level editor uses this to map mouse world points to cells, and GetWorldPosition to
		/// test cell centres against a drag box.
		/// </summary>
		VectorHex GetIndexFromWorldPoint(Vector3 worldPoint);
	}
}
