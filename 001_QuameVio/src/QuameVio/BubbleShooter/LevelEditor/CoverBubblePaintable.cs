/*
 * Places cover bubbles by removing and destroying only what occupies the same layer of the cell,
 * whatever the bubble type, so bubbles on other layers at that position stay.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class CoverBubblePaintable : BubblePaintable
	{
		protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
		{
				//remove preexisting cell
				IBubble existingCell = board.GetCell(gridPosition, bubble.layer);
				if (existingCell != null)
				{
					board.RemoveCell(gridPosition, bubble.layer);
					Destroy(existingCell.gameObject);
				}

				//set a cell
				board.SetCell(gridPosition, bubble, bubble.layer);
		}
	}
}
