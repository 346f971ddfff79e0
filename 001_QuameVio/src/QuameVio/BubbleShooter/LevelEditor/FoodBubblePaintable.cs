/*
 * Turns a plain colored bubble into a food bubble of the same color. Only a front-layer bubble
 * whose exact type is ColoredBubble qualifies, so empty cells and subclasses of ColoredBubble are
 * left untouched. The new bubble is placed through BubblePaintable.SetCell, which clears the cell
 * according to its bubbleType.
 */
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class FoodBubblePaintable : BubblePaintable
	{
		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			IBubble bubble = levelEditor.board.GetCell(gridPosition, BubbleLayers.FrontBubble);
			ColoredBubble existing = bubble as ColoredBubble;

			if (existing == null)
			{
				return;
			}

			if (!System.Object.ReferenceEquals(existing.GetType(), typeof(ColoredBubble)))
			{
				return;
			}

			FoodBubble newBubble = GetBubble(levelEditor) as FoodBubble;
			newBubble.bubbleColorMask = existing.bubbleColorMask;
			newBubble.isRandomizable = existing.isRandomizable;
			
			// Randomization settings are copied only when the source is randomizable, and
			// Normalize runs after all four have been set.
			if (newBubble.isRandomizable)
			{
				newBubble.randomType = existing.randomType;
				newBubble.colorRandomizer = existing.colorRandomizer;
				newBubble.isRandomComplement = existing.isRandomComplement;
				newBubble.randomComplementMethod = existing.randomComplementMethod;
				newBubble.Normalize();
			}

			SetCell(levelEditor.board, gridPosition, newBubble);
		}
	}
}
