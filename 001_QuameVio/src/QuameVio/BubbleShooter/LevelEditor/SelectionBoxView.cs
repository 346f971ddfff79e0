/*
 * Draws the level editor's drag-selection rectangle and a ghost preview of the clipboard that
 * follows the mouse. The rectangle is a closed five-point LineRenderer built from the view model's
 * selection start and last world positions. The ghost is a Board instantiated from a prefab and
 * filled with pooled bubbles built from the clipboard's bubble data. When negative-space pasting
 * is on, eraser markers are added on empty selected cells. Refreshes happen on property changes
 * and whenever the left mouse button is released, and a clipboard change destroys the ghost so it
 * is rebuilt from the new contents.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using QuameVio.Windowing;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class SelectionBoxView : BaseView<ILevelEditorBoardViewModel>
	{
		[SerializeField]
		private Board mGhostBoardPrefab;
		/// <summary>
		/// Depth shared by the rectangle corners, the ghost board and every eraser indicator.
		/// </summary>
		[SerializeField]
		private float zPosition = -5f;
		/// <summary>
		/// Added to the mouse world position, so by default the ghost sits 0.15 left of and 0.25
		/// above the cursor.
		/// </summary>
		[SerializeField]
		private Vector2 ghostOffset = new Vector2(-0.15f, 0.25f);
		[SerializeField]
		private GameObject m_willEraseIndicatorPrefab;

		/// <summary>
		/// Null while no preview is shown; it is filled once when created and afterwards only
		/// moved.
		/// </summary>
		private IBoard mGhostBoard;
		private LineRenderer mLineRenderer;

		private void Awake()
		{
			mLineRenderer = GetComponentInChildren<LineRenderer>();
			mLineRenderer.useWorldSpace = true;
			// Four corners plus a repeat of the first corner to close the outline.
			mLineRenderer.numPositions = 5;

			ClearRect();
		}

		private void Update()
		{
			// UpdateGhost hides the ghost while the button is held, so releasing it is what brings
			// the preview back.
			if (Input.GetMouseButtonUp(0)) {
				RefreshView();
			}
		}

		private void ClearRect()
		{
			// Guards calls made before Awake has found the renderer.
			if (mLineRenderer == null) return;

			mLineRenderer.enabled = false;
		}

		private void UpdateRect()
		{
			// No rectangle is drawn unless the tool is active and both drag corners are known.
			if (ViewModel.SelectionToolActive == false 
				|| (ViewModel.SelectionStartWorldPosition.HasValue == false || ViewModel.SelectionLastWorldPosition.HasValue == false)) {
				ClearRect();
				return;
			}

			Vector3 v1, v2, v3, v4;
			Vector2 start = ViewModel.SelectionStartWorldPosition.Value;
			Vector2 last = ViewModel.SelectionLastWorldPosition.Value;

			// Min and max make the drag direction irrelevant. For example, start (2,1) and last
			// (0,3) give v1 (0,3) top-left, v2 (2,3) top-right, v3 (0,1) bottom-left and v4 (2,1)
			// bottom-right.
			v1.x = Mathf.Min(start.x, last.x);
			v1.y = Mathf.Max(start.y, last.y);
			v2.x = Mathf.Max(start.x, last.x);
			v2.y = Mathf.Max(start.y, last.y);
			v3.x = Mathf.Min(start.x, last.x);
			v3.y = Mathf.Min(start.y, last.y);
			v4.x = Mathf.Max(start.x, last.x);
			v4.y = Mathf.Min(start.y, last.y);

			v1.z = v2.z = v3.z = v4.z = zPosition;

			mLineRenderer.enabled = true;
			// The order v1, v2, v4, v3 walks the perimeter; visiting v3 before v4 would draw a
			// diagonal across the box.
			mLineRenderer.SetPosition(0, v1);
			mLineRenderer.SetPosition(1, v2);
			mLineRenderer.SetPosition(2, v4);
			mLineRenderer.SetPosition(3, v3);
			mLineRenderer.SetPosition(4, v1);  // required for correctly rendering the outline.
		}

		protected override void RefreshView()
		{
			UpdateRect();
			UpdateGhost();
		}

		protected override void RefreshProperty(string key)
		{
			switch (key) {
				// The ghost is only filled when first created, so it has to be destroyed for new
				// clipboard contents to appear.
				case "Clipboard":
					DestroyGhost();
					UpdateGhost();
					break;
				default:
					RefreshView();
					break;
			}
		}

		private void UpdateGhost()
		{
			// The ghost is hidden while the left button is held, that is, while a new selection is
			// being dragged.
			bool shouldShowGhost = !Input.GetMouseButton(0) 
				&& ViewModel.SelectionToolActive
				&& ViewModel.Clipboard.SelectionPositions != null 
				&& ViewModel.Clipboard.SelectionPositions.Length > 0;

			if (!shouldShowGhost) {
				DestroyGhost();
				return;
			}

			UpdateGhost(ViewModel.Clipboard);
		}

		/// <summary>
		/// Bubbles are only added when the board is created; later calls just rebuild the eraser
		/// indicators and move the board to the cursor.
		/// </summary>
		private void UpdateGhost(LevelEditorSelection clipboard)
		{
			if (clipboard.SelectionPositions == null || clipboard.SelectionPositions.Length <= 0) {
				DestroyGhost();
				return;
			}

			if (mGhostBoard == null) {
				Board ghostBoard = Object.Instantiate(mGhostBoardPrefab);
				mGhostBoard = ghostBoard;
				
				foreach (BubbleTypeBubbleDataPair pair in clipboard.BubbleData) {
					// The casts expect a dictionary with integer "col" and "row" entries and throw
					// if the data has another shape.
					var bubbleData = (Dictionary<string, object>)pair.bubbleData;
					int col = (int)bubbleData["col"];
					int row = (int)bubbleData["row"];
					VectorHex coords = VectorHex.FromColumnRowCoordinates(col, row);
					// Positions are relative to the ghost board's origin.
					VectorHex position = VectorHex.Zero + coords;

					int bubbleType = pair.bubbleType;
					GameObject bubblePrefab = ViewModel.LevelEditor.bubbleDatabase.GetBubblePrefab(bubbleType);
					GameObject bubbleGO = PoolManager.GetInstance(bubblePrefab);

					var bubble = bubbleGO.GetComponent<IBubble>();
					bubble.Position = position;
					bubble.board = mGhostBoard;
					bubble.bubbleType = bubbleType;

					bubble.Load(bubbleData);

					mGhostBoard.SetCell(position, bubble, bubble.layer);
				}
			}
			UpdateEraseIndicators(clipboard);
			Vector3 pos = ViewModel.CurrentMouseWorldPosition + (Vector3)ghostOffset;
			pos.z = zPosition;
			mGhostBoard.Transform.position = pos;
		}

		private void UpdateEraseIndicators(LevelEditorSelection clipboard)
		{
			if (mGhostBoard == null) {
				if (clipboard.SelectionPositions != null && clipboard.SelectionPositions.Length > 0) {
					LogIt.Error(this, "Cannot update eraser indicators without an already existing GhostBoard.");
				}
				return;
			}

			// Indicators are rebuilt from scratch on each call by removing their whole parent
			// object.
			Transform existingIndicatorsParent = mGhostBoard.Transform.FindChild("EraserIndicators");
			if (existingIndicatorsParent != null) {
				Destroy(existingIndicatorsParent.gameObject);
			}

			// With negative-space pasting off, the old indicators are removed and no new ones are
			// made.
			if (!ViewModel.PasteNegativeSpace) return;

			var indicatorsParentGO = new GameObject("EraserIndicators");
			indicatorsParentGO.transform.SetParent(mGhostBoard.Transform);
			indicatorsParentGO.transform.localPosition = Vector3.zero;
			indicatorsParentGO.transform.localScale = Vector3.one;

			// Collects the occupied cells; any selected cell outside this set gets a marker
			// showing that pasting will erase there.
			HashSet<VectorHex> bubblePositions = new HashSet<VectorHex>();
			foreach (BubbleTypeBubbleDataPair pair in clipboard.BubbleData) {
				var bubbleData = (Dictionary<string, object>)pair.bubbleData;
				int col = (int)bubbleData["col"];
				int row = (int)bubbleData["row"];
				VectorHex coords = VectorHex.FromColumnRowCoordinates(col, row);
				bubblePositions.Add(coords);
			}

			foreach (var pos in clipboard.SelectionPositions) {
				// Don't have or want an eraser indicator for spaces with a bubble.
				if (bubblePositions.Contains(pos)) continue;

				GameObject indicator = Object.Instantiate(m_willEraseIndicatorPrefab, indicatorsParentGO.transform);
				// World positions come from the ghost board, and the indicators are parented to
				// it, so they move along with the preview.
				Vector3 position = mGhostBoard.GetWorldPosition(pos);
				position.z = zPosition;
				indicator.transform.position = position;
			}
		}

		private void DestroyGhost()
		{
			if (mGhostBoard != null) {
				Object.Destroy(mGhostBoard.Transform.gameObject);
			}
			// Cleared unconditionally so the next UpdateGhost builds a fresh board.
			mGhostBoard = null;
		}
	}
}
