/*
 * Removes two rows of the board starting at the clicked row. While hovering, it shows a preview
 * across the board where that is allowed. OnClick and OnHoverStay apply the same three checks, so
 * the preview appears only where a click would act.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using QuameVio.BubbleShooter;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class MinusTwoBubblesPaintable : BasePaintable
	{
		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			int n_rows = 2;

			// The start row must leave two rows to remove: with 10 rows, row 8 removes rows 8 and
			// 9, but row 9 is rejected.
			if (gridPosition.row > levelEditor.board.rowCount - n_rows)
				return;

			if (gridPosition.row < 0)
				return;

			if (levelEditor.board.rowCount <= n_rows)
				return;

			// Subscribed only for this call, so each bubble removed with the rows has its
			// GameObject destroyed without affecting removals made elsewhere.
			levelEditor.board.BubbleRemovedEvent += OnBubbleRemoved;
			levelEditor.board.RemoveRows(gridPosition.row, n_rows);
			levelEditor.board.BubbleRemovedEvent -= OnBubbleRemoved;
		}

		void OnBubbleRemoved(IBubble bubble)
		{
			Destroy(bubble.gameObject);
		}

		public override void OnHoverStay(LevelEditor levelEditor, VectorHex gridPosition)
		{
			int n_rows = 2;

			if (gridPosition.row > levelEditor.board.rowCount - n_rows)
			{
				preview.SetActive(false);
				return;
			}

			if (gridPosition.row < 0)
			{
				preview.SetActive(false);
				return;
			}

			if (levelEditor.board.rowCount <= n_rows)
			{
				preview.SetActive(false);
				return;
			}

			preview.SetActive(true);

			IBoard board = levelEditor.board;

			float previewCenterX = board.bubbleContainer.position.x +
									board.cellRadius * 2 * board.colCount / 2;

			// The preview sits half a row spacing below the hovered row's local y.
			float previewCenterY = board.bubbleContainer.position.y +
									board.GetLocalPosition(gridPosition).y -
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
