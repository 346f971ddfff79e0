/*
 * Tints the editor's grid circles by row and by segment. All circles are recolored after each
 * redraw and whenever the board adds or removes a bubble. Bind and UnBind pair the two board event
 * handlers.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;
using UnityEngine;

namespace QuameVio.ZallaVan.LevelEditor
{
    public class ZallaVanBoardGridDrawer : BoardGridDrawer
    {
        public Color evenRowSegmentColor;

        public Color oddRowSegmentColor;

        public Color evenSegmentColor;

        public Color oddSegmentColor;

        protected override void Bind()
        {
            base.Bind();
            board.BubbleAddedEvent += OnBoardBubbleAdded;
            board.BubbleRemovedEvent += OnBoardBubbleRemoved;
        }

        protected override void UnBind()
        {
            if (board != null)
            {
                board.BubbleAddedEvent -= OnBoardBubbleAdded;
                board.BubbleRemovedEvent -= OnBoardBubbleRemoved;
            }
            base.UnBind();
        }

        /// <summary>
        /// Rows are counted from the first occupied row, which is reduced by one to an even number
        /// when it is 2 or more and odd; rows above it keep their color. Example: first occupied
        /// row 5 gives i = 4, so row 7 has offset 3 and takes the odd row tint. Its segment comes
        /// from GetSegmentIndex(3, 10, rowCount - 4). The tint is added to the segment color and
        /// the circle's old alpha is kept.
        /// </summary>
        void ColorCircle (GameObject circle, int col, int row)
        {
            SpriteRenderer spriteRenderer = circle.GetComponentInChildren<SpriteRenderer>();
            float a = spriteRenderer.color.a;
            int i = board.firstOccupiedRow;
            if (i >= 2 && i % 2 != 0)
            {
				i -= 1;
			}
            if (row - i >= 0)
            {
				Color rowOffsetColor = ((row-i) % 2 == 0) ? evenRowSegmentColor : oddRowSegmentColor;
				int seg_i = SegmentedBubbleShooter.GetSegmentIndex(row - i, 10, board.rowCount-i);
				if (seg_i % 2 == 0)
				{
					Color newColor = evenSegmentColor + rowOffsetColor;
					newColor.a = a;
					spriteRenderer.color = newColor;
				}
				else
				{
					Color newColor = oddSegmentColor + rowOffsetColor;
					newColor.a = a;
					spriteRenderer.color = newColor;
				}
			}
		}

		public override void Redraw()
        {
            base.Redraw();
            Recolor();
        }

        public virtual void Recolor()
        {
            foreach (KeyValuePair<int, GameObject> valuePair in circles)
            {
                // Circle keys are row * colCount + col; with 11 columns, key 25 is row 2, col 3.
                int row = valuePair.Key / board.colCount;
                int col = valuePair.Key % board.colCount;
                ColorCircle(valuePair.Value, col, row);
            }
        }
		private void OnBoardBubbleRemoved(IBubble obj)
		{
			Recolor();
		}

		private void OnBoardBubbleAdded(IBubble obj)
		{
			Recolor();
		}

	}
}
