/*
 * Inserts two rows at the clicked row and, while hovering, places a preview across the board. Rows
 * at or past rowCount are ignored and hide the preview.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using QuameVio.BubbleShooter;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class PlusTwoBubblesPaintable : BasePaintable
	{
		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			if (gridPosition.row >= levelEditor.board.rowCount)
				return;

			int n_rows = 2;
			int rowIndex = gridPosition.row;
			levelEditor.board.InsertRows(rowIndex, n_rows);
		}

		public override void OnHoverStay(LevelEditor levelEditor, VectorHex gridPosition)
		{
			if (gridPosition.row >= levelEditor.board.rowCount)
			{
				preview.SetActive(false);
				return;
			}

			preview.SetActive(true);

			IBoard board = levelEditor.board;

			// Centers the preview on the board: cellRadius times 2 is one cell width, and times
			// colCount over 2 gives half the board width. For example, radius 0.5 with 10 columns
			// gives container x + 5. In y the preview sits half a spacing above the row.
			float previewCenterX = board.bubbleContainer.position.x +
									board.cellRadius * 2 * board.colCount / 2;

			float previewCenterY = board.bubbleContainer.position.y +
									board.GetLocalPosition(gridPosition).y +
									board.verticalDistanceBetweenBubbles / 2;

			preview.transform.position = new Vector3(previewCenterX, previewCenterY, 0);
		}

		public override void OnHoverExit(LevelEditor levelEditor)
		{
			base.OnHoverExit(levelEditor);

			preview.SetActive(false);
		}
	}
}
