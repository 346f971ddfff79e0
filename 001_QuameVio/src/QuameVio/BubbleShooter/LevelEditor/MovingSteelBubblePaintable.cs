/*
 * Attaches a moving steel bubble with a direction to a cell whose front layer holds a bubble of
 * type 1. A new bubble is created first to learn its layer. If that layer already has a
 * MovingSteelBubble, only its direction changes and the new bubble is destroyed.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class MovingSteelBubblePaintable : BubblePaintable
	{
		public MovingSteelBubble.Direction direction;

		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			IBubble bubble = levelEditor.board.GetCell(gridPosition, BubbleLayers.FrontBubble);

			if (bubble == null || bubble.bubbleType != 1)
			{
				return;
			}

			MovingSteelBubble newBubble = GetBubble(levelEditor) as MovingSteelBubble;

			IBubble existing = levelEditor.board.GetCell(gridPosition, newBubble.layer);
			if (existing is MovingSteelBubble)
			{
				var existingBubble = existing as MovingSteelBubble;
				existingBubble.direction = direction;
				Destroy(newBubble.gameObject);
			}
			else
			{
				newBubble.direction = direction;
				SetCell(levelEditor.board, gridPosition, newBubble);
			}
		}

		/// <summary>
		/// Adds the bubble without removing or destroying anything already on the board.
		/// </summary>
		protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
		{
			board.SetCell(gridPosition, bubble, bubble.layer);
		}
	}
}
