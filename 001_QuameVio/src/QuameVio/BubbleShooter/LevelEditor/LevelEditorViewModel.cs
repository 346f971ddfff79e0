/*
 * Each frame the view calls UpdateInput, which reads the mouse, tracks the pressed cell and the
 * drag corners, and on release calls Copy or Paste. Copy gathers the cells whose world centres lie
 * inside the drag box, and SetClipboard makes them relative to the selection's top-left cell. The
 * rotate and flip commands run SetClipboard again on transformed cells. Paste rebuilds bubbles
 * from their prefabs and saved data around the clicked cell, then takes an undo snapshot. Property
 * setters raise PropertyChanged only when a value changes, and that is what refreshes bound views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using UnityEngine;
using QuameVio.Windowing;

namespace QuameVio.BubbleShooter.LevelEditor
{
	// The selection tool of the level editor. While it is active, a left drag over the board copies
	// the cells inside the box to the clipboard; a left click (press and release on one cell) with a
	// clipboard pastes it with its top-left cell on the clicked cell. The clipboard can be rotated
	// and flipped; with PasteNegativeSpace the empty cells of the selection clear the board too.
	public class LevelEditorViewModel : IViewModel, INotifyPropertyChanged, ILevelEditorBoardViewModel, IRightToolsPanelViewModel
	{
		private readonly LevelEditor m_levelEditor;

		private bool m_selectionToolActive;
		private bool m_pasteNegativeSpace;
		private Vector2? m_selectionStartWorldPosition;
		private Vector2? m_selectionLastWorldPosition;
		private Vector3 m_currentMouseWorldPosition;
		private LevelEditorSelection m_clipboard;
		/// <summary>
		/// The cell under the mouse when the left button went down, or null when no press is
		/// tracked. A release counts only when it matches a press made while the tool was on.
		/// </summary>
		private VectorHex? m_pressedCell;

		public event PropertyChangedEventHandler PropertyChanged;

		public LevelEditorViewModel(LevelEditor levelEditor)
		{
			m_levelEditor = levelEditor;
		}

		public ILevelEditor LevelEditor
		{
			get { return m_levelEditor; }
		}

		public bool SelectionToolActive
		{
			get { return m_selectionToolActive; }
			private set { SetProperty(ref m_selectionToolActive, value); }
		}

		public bool PasteNegativeSpace
		{
			get { return m_pasteNegativeSpace; }
			private set { SetProperty(ref m_pasteNegativeSpace, value); }
		}

		public Vector2? SelectionStartWorldPosition
		{
			get { return m_selectionStartWorldPosition; }
			private set { SetProperty(ref m_selectionStartWorldPosition, value); }
		}

		public Vector2? SelectionLastWorldPosition
		{
			get { return m_selectionLastWorldPosition; }
			private set { SetProperty(ref m_selectionLastWorldPosition, value); }
		}

		public Vector3 CurrentMouseWorldPosition
		{
			get { return m_currentMouseWorldPosition; }
			private set { SetProperty(ref m_currentMouseWorldPosition, value); }
		}

		public LevelEditorSelection Clipboard
		{
			get { return m_clipboard; }
			// Unlike the other setters, this one has no equality check and raises PropertyChanged
			// on every assignment.
			private set
			{
				m_clipboard = value;
				OnPropertyChanged("Clipboard");
			}
		}

		private IBoard board
		{
			get { return m_levelEditor.board; }
		}

		public void ToggleSelectionTool()
		{
			// Turning the tool on or off drops any half-done drag, so a press made before the
			// toggle cannot end in a copy or a paste.
			SelectionToolActive = !SelectionToolActive;
			m_pressedCell = null;
			SelectionStartWorldPosition = null;
			SelectionLastWorldPosition = null;
		}

		public void SetPasteNegativeSpace(bool pasteNegativeSpace)
		{
			PasteNegativeSpace = pasteNegativeSpace;
		}

		public void RotateSelectionClockwise()
		{
			// This is a 60-degree turn in cube coordinates, so six turns bring every cell back.
			// For example, (1, -1, 0) becomes (0, -1, 1). SetClipboard then moves the result back
			// to a top-left origin.
			TransformClipboard(v => new VectorHex(-v.z, -v.x, -v.y));
		}

		public void RotateSelectionCounterClockwise()
		{
			// Composing this with the clockwise map gives (x, y, z) back, so each undoes the
			// other.
			TransformClipboard(v => new VectorHex(-v.y, -v.z, -v.x));
		}

		public void FlipSelectionHorizontally()
		{
			// Swapping x and y mirrors the cells; doing it twice gives them back.
			TransformClipboard(v => new VectorHex(v.y, v.x, v.z));
		}

		public void FlipSelectionVertically()
		{
			// This is the horizontal flip followed by a half turn (all three coordinates negated),
			// so it also undoes itself.
			TransformClipboard(v => new VectorHex(-v.y, -v.x, -v.z));
		}

		// Called every frame by the LevelEditorView.
		public void UpdateInput()
		{
			// Returning before any input is read means a press made while the tool is off never
			// sets m_pressedCell.
			if (!SelectionToolActive || board == null || Camera.main == null)
			{
				return;
			}

			Vector3 mouseWorld = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			CurrentMouseWorldPosition = mouseWorld;
			VectorHex cell = board.GetIndexFromWorldPoint(mouseWorld);

			// Press and hold are if/else, so on the frame of the press only the drag start is
			// recorded.
			if (Input.GetMouseButtonDown(0))
			{
				m_pressedCell = cell;
				SelectionStartWorldPosition = mouseWorld;
				SelectionLastWorldPosition = mouseWorld;
			}
			else if (Input.GetMouseButton(0) && m_pressedCell.HasValue)
			{
				SelectionLastWorldPosition = mouseWorld;
			}

			// The release is checked apart from the branches above, so a press and release in the
			// same frame still finishes.
			if (Input.GetMouseButtonUp(0) && m_pressedCell.HasValue)
			{
				// A click is judged by cell, not by distance: a drag that ends on its start cell
				// counts as a click and pastes when the clipboard has cells, and anything else
				// copies.
				bool isClick = m_pressedCell.Value == cell;
				bool hasClipboard = Clipboard.SelectionPositions != null && Clipboard.SelectionPositions.Length > 0;
				if (isClick && hasClipboard)
				{
					Paste(cell);
				}
				else if (SelectionStartWorldPosition.HasValue)
				{
					// The release point is used as the second corner, not
					// SelectionLastWorldPosition.
					Copy(SelectionStartWorldPosition.Value, mouseWorld);
				}

				m_pressedCell = null;
				SelectionStartWorldPosition = null;
				SelectionLastWorldPosition = null;
			}
		}

		private void Copy(Vector2 corner1, Vector2 corner2)
		{
			// The corners can come in any order. For example, (3, 1) and (1, 4) give x from 1 to 3
			// and y from 1 to 4.
			float minX = Mathf.Min(corner1.x, corner2.x);
			float maxX = Mathf.Max(corner1.x, corner2.x);
			float minY = Mathf.Min(corner1.y, corner2.y);
			float maxY = Mathf.Max(corner1.y, corner2.y);

			List<VectorHex> positions = new List<VectorHex>();
			// Every valid cell's world centre is tested against the box, so a cell is copied only
			// when its centre lies inside; each copy costs rows × cols checks.
			for (int row = 0; row < board.rowCount; row++)
			{
				for (int col = 0; col < board.colCount; col++)
				{
					VectorHex position = VectorHex.FromColumnRowCoordinates(col, row);
					if (!board.IsValidGridPosition(position))
					{
						continue;
					}
					Vector3 world = board.GetWorldPosition(position);
					if (world.x >= minX && world.x <= maxX && world.y >= minY && world.y <= maxY)
					{
						positions.Add(position);
					}
				}
			}

			// A click on a single cell selects that cell.
			if (positions.Count == 0)
			{
				// corner2 is the release point, so a tiny box that holds no centre selects the
				// cell under the mouse.
				VectorHex cell = board.GetIndexFromWorldPoint(corner2);
				if (board.IsValidGridPosition(cell))
				{
					positions.Add(cell);
				}
			}

			List<BubbleTypeBubbleDataPair> bubbleData = new List<BubbleTypeBubbleDataPair>();
			List<VectorHex> bubblePositions = new List<VectorHex>();
			foreach (VectorHex position in positions)
			{
				// Bubbles on every layer of the cell are copied, and each one's cell goes into
				// bubblePositions at the same index. Empty cells stay in positions, and that is
				// what PasteNegativeSpace later uses.
				List<IBubble> bubbles = board.GetCells(position);
				if (bubbles == null)
				{
					continue;
				}
				foreach (IBubble bubble in bubbles)
				{
					if (bubble == null)
					{
						continue;
					}
					bubbleData.Add(BubbleTypeBubbleDataPair.FromBubble(bubble));
					bubblePositions.Add(position);
				}
			}

			SetClipboard(positions.ToArray(), bubbleData.ToArray(), bubblePositions.ToArray());
		}

		private void Paste(VectorHex target)
		{
			LevelEditorSelection clipboard = Clipboard;
			// Bubbles are grouped by the relative cell stored in their data, so a cell with
			// bubbles on several layers pastes all of them.
			Dictionary<VectorHex, List<BubbleTypeBubbleDataPair>> bubblesByCell = new Dictionary<VectorHex, List<BubbleTypeBubbleDataPair>>();
			foreach (BubbleTypeBubbleDataPair pair in clipboard.BubbleData)
			{
				VectorHex cell = GetDataPosition(pair);
				List<BubbleTypeBubbleDataPair> list;
				if (!bubblesByCell.TryGetValue(cell, out list))
				{
					list = new List<BubbleTypeBubbleDataPair>();
					bubblesByCell.Add(cell, list);
				}
				list.Add(pair);
			}

			foreach (VectorHex relative in clipboard.SelectionPositions)
			{
				// Adding the clicked cell puts the selection's top-left cell, at VectorHex.Zero,
				// on the clicked cell; cells that fall off the board are skipped.
				VectorHex position = target + relative;
				if (!board.IsValidGridPosition(position))
				{
					continue;
				}

				List<BubbleTypeBubbleDataPair> pairs;
				bool hasBubbles = bubblesByCell.TryGetValue(relative, out pairs);
				// An empty selection cell leaves the board as it is, unless PasteNegativeSpace is
				// on, in which case it clears the board cell.
				if (!hasBubbles && !PasteNegativeSpace)
				{
					continue;
				}

				// The cell is cleared before placing, so pasted bubbles replace what was there
				// instead of stacking on it.
				ClearCell(position);

				if (!hasBubbles)
				{
					continue;
				}

				foreach (BubbleTypeBubbleDataPair pair in pairs)
				{
					GameObject prefab = m_levelEditor.bubbleDatabase.GetBubblePrefab(pair.bubbleType);
					if (prefab == null)
					{
						LogIt.Error(this, "No bubble prefab for type " + pair.bubbleType);
						continue;
					}
					IBubble bubble = UnityEngine.Object.Instantiate(prefab).GetComponent<IBubble>();
					// The data is copied, so writing the absolute col/row here leaves the
					// clipboard's relative values intact for later pastes.
					Dictionary<string, object> data = new Dictionary<string, object>(pair.bubbleData);
					data["col"] = position.col;
					data["row"] = position.row;
					// Position, board and type are set before Load, so Load runs on a bubble that
					// already knows its cell and board.
					bubble.Position = position;
					bubble.board = board;
					bubble.bubbleType = pair.bubbleType;
					bubble.Load(data);
					board.SetCell(position, bubble, bubble.layer);
				}
			}

			((IUndo)m_levelEditor).TakeSnapshot();
		}

		private void ClearCell(VectorHex position)
		{
			// The list is fetched before RemoveCells, so the bubbles are still known when their
			// GameObjects are destroyed.
			List<IBubble> existing = board.GetCells(position);
			board.RemoveCells(position);
			if (existing == null)
			{
				return;
			}
			foreach (IBubble bubble in existing)
			{
				if (bubble != null && bubble.gameObject != null)
				{
					UnityEngine.Object.Destroy(bubble.gameObject);
				}
			}
		}

		private void TransformClipboard(Func<VectorHex, VectorHex> transform)
		{
			LevelEditorSelection clipboard = Clipboard;
			// With an empty clipboard, rotate and flip do nothing.
			if (clipboard.SelectionPositions == null || clipboard.SelectionPositions.Length == 0)
			{
				return;
			}

			VectorHex[] positions = new VectorHex[clipboard.SelectionPositions.Length];
			for (int i = 0; i < positions.Length; i++)
			{
				positions[i] = transform(clipboard.SelectionPositions[i]);
			}

			BubbleTypeBubbleDataPair[] bubbleData = clipboard.BubbleData ?? new BubbleTypeBubbleDataPair[0];
			VectorHex[] bubblePositions = new VectorHex[bubbleData.Length];
			for (int i = 0; i < bubbleData.Length; i++)
			{
				// Each bubble's cell comes from the relative col/row that SetClipboard stored, so
				// the transformed data stays aligned with the transformed cells.
				bubblePositions[i] = transform(GetDataPosition(bubbleData[i]));
			}

			SetClipboard(positions, bubbleData, bubblePositions);
		}

		// Moves the cells so the top row is row 0 and the leftmost column is col 0, and writes the
		// relative col/row into copies of the bubbles' data.
		private void SetClipboard(VectorHex[] positions, BubbleTypeBubbleDataPair[] bubbleData, VectorHex[] bubblePositions)
		{
			// An empty selection gives an empty clipboard, which UpdateInput treats as no
			// clipboard, so the next click copies.
			if (positions.Length == 0)
			{
				Clipboard = new LevelEditorSelection(new VectorHex[0], new BubbleTypeBubbleDataPair[0]);
				return;
			}

			int minRow = int.MaxValue;
			foreach (VectorHex position in positions)
			{
				minRow = Math.Min(minRow, position.row);
			}
			// The origin is built in two steps. It first stands on the lowest row number; columns
			// are then measured from it, and it moves along that row by the smallest one. If the
			// rows are 2 to 4 and the smallest measured column is 1, the cell at column 1 of row 2
			// becomes the origin.
			VectorHex origin = new VectorHex(0, -minRow, minRow);
			int minCol = int.MaxValue;
			foreach (VectorHex position in positions)
			{
				minCol = Math.Min(minCol, (position - origin).col);
			}
			origin = origin + VectorHex.FromColumnRowCoordinates(minCol, 0);

			VectorHex[] relativePositions = new VectorHex[positions.Length];
			for (int i = 0; i < positions.Length; i++)
			{
				relativePositions[i] = positions[i] - origin;
			}

			BubbleTypeBubbleDataPair[] relativeData = new BubbleTypeBubbleDataPair[bubbleData.Length];
			for (int i = 0; i < bubbleData.Length; i++)
			{
				// bubblePositions is used instead of the data's col/row, so the same method serves
				// Copy (absolute cells) and TransformClipboard (transformed relative cells).
				VectorHex relative = bubblePositions[i] - origin;
				BubbleTypeBubbleDataPair pair = new BubbleTypeBubbleDataPair();
				pair.bubbleType = bubbleData[i].bubbleType;
				// A fresh dictionary is made for each bubble, so the relative col/row never
				// changes the source data.
				pair.bubbleData = bubbleData[i].bubbleData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(bubbleData[i].bubbleData);
				pair.bubbleData["col"] = relative.col;
				pair.bubbleData["row"] = relative.row;
				relativeData[i] = pair;
			}

			Clipboard = new LevelEditorSelection(relativePositions, relativeData);
		}

		private static VectorHex GetDataPosition(BubbleTypeBubbleDataPair pair)
		{
			// The values are unboxed straight to int, so "col" and "row" must be boxed ints, as
			// SetClipboard and Paste write them.
			return VectorHex.FromColumnRowCoordinates((int)pair.bubbleData["col"], (int)pair.bubbleData["row"]);
		}

		/// <summary>
		/// When the value is equal, this returns false and raises nothing; CallerMemberName
		/// supplies the property's name, e.g. "PasteNegativeSpace".
		/// </summary>
		private bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}

		private void OnPropertyChanged(string propertyName)
		{
			// The handler is copied to a local, so an unsubscribe between the null check and the
			// call cannot leave it null.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
