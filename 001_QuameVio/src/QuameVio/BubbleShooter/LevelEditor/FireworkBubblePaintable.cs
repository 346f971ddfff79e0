/*
 * Paints a firework bubble facing left or right. If the cell's front layer already holds a
 * FireworkBubble, only its ShootLeft flag changes; otherwise a new one is created, given the flag
 * and placed through the inherited SetCell.
 */
using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class FireworkBubblePaintable : BubblePaintable
	{
		public bool m_shootLeft;

		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			IBubble bubble = levelEditor.board.GetCell(gridPosition, BubbleLayers.FrontBubble);
			FireworkBubble fireworkBubble = null;
			bool isNew = false;

			if (bubble is FireworkBubble)
			{
				fireworkBubble = bubble as FireworkBubble;
			}
			else
			{
				fireworkBubble = GetBubble(levelEditor) as FireworkBubble;
				isNew = true;
			}

			fireworkBubble.ShootLeft = m_shootLeft;

			if (isNew)
			{
				SetCell(levelEditor.board, gridPosition, fireworkBubble);
			}
		}
	}
}
