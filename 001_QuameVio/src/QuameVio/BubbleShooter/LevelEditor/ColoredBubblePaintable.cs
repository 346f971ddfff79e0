/*
 * Paints a color onto a hex cell. An empty cell gets a new bubble of this paintable's type with
 * the color set, placed through BubblePaintable.SetCell. Otherwise each bubble already in the cell
 * is visited. A ColoredBubble flagged isLayer is recolored in place, and any other bubble gets a
 * freshly created, colored bubble placed instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using QuameVio.BubbleShooter;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class ColoredBubblePaintable : BubblePaintable
	{
		public BubbleColorMask color;

		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			List<IBubble> cells = levelEditor.board.GetCells(gridPosition);

			if (cells == null || cells.Count == 0)
			{
				IBubble bubble = GetBubble(levelEditor);
				bubble.bubbleColorMask = color;
				SetCell(levelEditor.board, gridPosition, bubble);
			}
			else
			{
				foreach (IBubble bubble in cells)
				{
					bool isNew = false;
					ColoredBubble colored = bubble as ColoredBubble;
					
					if (colored == null || !colored.isLayer)
					{
						isNew = true;
						colored = GetBubble(levelEditor) as ColoredBubble;
					}

					colored.bubbleColorMask = color;
					// A painted color is fixed: isRandomizable is cleared on reused and new
					// bubbles alike.
					colored.isRandomizable = false;
					if (isNew)
					{
						SetCell(levelEditor.board, gridPosition, colored);
					}
				}
			}
		}

		public override void OnHoverEnter(LevelEditor levelEditor, VectorHex gridPosition)
		{
			base.OnHoverEnter(levelEditor, gridPosition);
		}

		public override void OnHoverStay(LevelEditor levelEditor, VectorHex gridPosition)
		{ }

		public override void OnHoverExit(LevelEditor levelEditor)
		{
			base.OnHoverExit(levelEditor);
		}
	}
}
