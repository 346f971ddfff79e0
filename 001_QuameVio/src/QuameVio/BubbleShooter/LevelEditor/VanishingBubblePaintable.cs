/*
 * Turns a ColoredBubble at a grid position into a vanishing bubble, or sets isOn on a vanishing
 * bubble already there. It looks at layer 0 first and at layer 1 only when layer 0 is empty.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
    public class VanishingBubblePaintable : BubblePaintable
    {
        public bool isOn = true;

        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            var cell = levelEditor.board.GetCell(gridPosition, 0);

            if (cell == null)
            {
                cell = levelEditor.board.GetCell(gridPosition, 1);
            }

            var coloredBubble = cell as ColoredBubble;

            if (coloredBubble == null)
            {
                return;
            }

            // Only a bubble whose bubbleType is 1 is converted. The new vanishing bubble copies
            // its colour mask and, when randomizable, its random settings and randomizer before
            // Normalize.
            if (coloredBubble.bubbleType == 1)
            {
                var blinkBubble = GetBubble(levelEditor) as VanishingBubble;
                blinkBubble.bubbleColorMask = coloredBubble.bubbleColorMask;
                blinkBubble.isRandomizable = coloredBubble.isRandomizable;
                blinkBubble.isOn = isOn;

                if (blinkBubble.isRandomizable)
                {
                    blinkBubble.randomType = coloredBubble.randomType;
                    blinkBubble.colorRandomizer = coloredBubble.colorRandomizer;
                    blinkBubble.isRandomComplement = coloredBubble.isRandomComplement;
                    blinkBubble.randomComplementMethod = coloredBubble.randomComplementMethod;
                    blinkBubble.Normalize();
                }

                SetCell(levelEditor.board, gridPosition, blinkBubble);
                return;
            }

            // An existing vanishing bubble may be the cell found above, or it may sit on layer 1
            // behind a layer 0 bubble.
            var currentBlinkBubble = cell as VanishingBubble;

            if (currentBlinkBubble == null)
            {
                currentBlinkBubble = levelEditor.board.GetCell(gridPosition, 1) as VanishingBubble;
            }

            if (currentBlinkBubble)
            {
                // The bubble is taken off its layer, updated, and placed again with SetCell. When
                // neither layer holds a vanishing bubble, nothing happens.
                levelEditor.board.RemoveCell(gridPosition, currentBlinkBubble.layer);
                currentBlinkBubble.isOn = isOn;
                SetCell(levelEditor.board, gridPosition, currentBlinkBubble);
                return;
            }
        }
    }
}
