/*
 * Converts the colored bubble in a cell's front layer into an ingredient bubble of the chosen
 * ingredient type, keeping its color and randomization settings. A bubble that is already an
 * IngredientBubble is updated in place. Any other ColoredBubble gets a new ingredient bubble,
 * placed through SetCell.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class IngredientBubblePaintable : BubblePaintable
	{
		public IngredientType ingredientType;

		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			IBubble bubble = levelEditor.board.GetCell(gridPosition, BubbleLayers.FrontBubble);

			ColoredBubble existing = bubble as ColoredBubble;

			if (existing == null)
			{
				return;
			}

			// Only bubble type 1 or this paintable's own bubbleType is accepted, which lets an
			// existing ingredient be retyped; any other type leaves the cell as it is.
			if (!(existing.bubbleType == 1 ||
				existing.bubbleType == bubbleType))
			{
				return;
			}

			bool isNew = false;

			IngredientBubble newBubble = existing as IngredientBubble;
			if (newBubble == null)
			{
				isNew = true;
				newBubble = GetBubble(levelEditor) as IngredientBubble;
			}

			newBubble.bubbleColorMask = existing.bubbleColorMask;
			newBubble.isRandomizable = existing.isRandomizable;
			newBubble.ingredientType = ingredientType;

			if (newBubble.isRandomizable)
			{
				newBubble.randomType = existing.randomType;
				newBubble.colorRandomizer = existing.colorRandomizer;
				newBubble.isRandomComplement = existing.isRandomComplement;
				newBubble.randomComplementMethod = existing.randomComplementMethod;
				newBubble.Normalize();
			}

			if (isNew)
			{
				SetCell(levelEditor.board, gridPosition, newBubble);
			}
		}
	}
}
