/*
 * Level-editor brush for vanishing bubbles. A click looks for a colored bubble in layer 0, then in
 * layer 1. A type-1 colored bubble is swapped for a new vanishing bubble. An existing vanishing
 * bubble only has its on state updated. Either way, the brush's isOn value is written into the
 * bubble.
 */
using UnityEngine;
using QuameVio.ZallaVan;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class ZallaVanVanishingBubblePaintable : BubblePaintable
    {
        public bool isOn = true;
        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            IBubble bubble = levelEditor.board.GetCell(gridPosition, 0);
            if (bubble == null)
            {
                bubble = levelEditor.board.GetCell(gridPosition, 1);
            }
            ColoredBubble coloredBubble = bubble as ColoredBubble;
            if (coloredBubble == null)
            {
                return;
            }
            // The new bubble takes the old bubble's color mask and randomizer settings, so the
            // cell keeps its color through the swap.
            if (coloredBubble.bubbleType == 1)
            {
                var vbubble = GetBubble(levelEditor) as ZallaVanVanishingBubble;
                vbubble.bubbleColorMask = coloredBubble.bubbleColorMask;
                vbubble.isRandomizable = coloredBubble.isRandomizable;
                vbubble.isOn = isOn;
                if (vbubble.isRandomizable)
                {
                    vbubble.randomType = coloredBubble.randomType;
                    vbubble.colorRandomizer = coloredBubble.colorRandomizer;
                    vbubble.isRandomComplement = coloredBubble.isRandomComplement;
                    vbubble.randomComplementMethod = coloredBubble.randomComplementMethod;
                    vbubble.Normalize();
                }
                SetCell(levelEditor.board, gridPosition, vbubble);
            }
            else
            {
                var vbubble = bubble as ZallaVanVanishingBubble;
                if (vbubble == null)
                {
                    vbubble = levelEditor.board.GetCell(gridPosition, 1) as ZallaVanVanishingBubble;
                }
                if (vbubble)
                {
                    // The bubble is taken off its own layer and set again carrying the new isOn
                    // value.
                    levelEditor.board.RemoveCell(gridPosition, vbubble.layer);
                    vbubble.isOn = isOn;
                    SetCell(levelEditor.board, gridPosition, vbubble);
                }
            }
        }
    }

}
