/*
 * A paint tool that marks bubbles as random complement bubbles. It uses the ColorRandomizer handed
 * over by RandomBubblePaintable.Init and the complement method set on this component. OnClick
 * follows the same rules as RandomBubblePaintable. An empty position gets a new ColoredBubble, a
 * plain or layer ColoredBubble is reconfigured in place, and anything else there is replaced.
 */
using UI = UnityEngine.UI;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class RandomComplementBubblePaintable : BubblePaintable
    {
        /// <summary>
        /// Copied onto every bubble this tool paints, together with isRandomComplement set to true.
        /// </summary>
        public RandomComplementMethod randomComplementMethod;

        ColorRandomizer colorRandomizer = null;

        public void Init(ColorRandomizer colorRandomizer)
        {
            this.colorRandomizer = colorRandomizer;
        }

        void OnDestroy()
        {
            if (colorRandomizer != null)
            {
            }
        }

        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            // colorRandomizer must already have been set by Init, since its random type is read
            // for every painted bubble.
            var cell = levelEditor.board.GetCells(gridPosition);

            if (cell == null || cell.Count == 0)
            {
                var coloredBubble = GetBubble(levelEditor) as ColoredBubble;
                coloredBubble.isRandomizable = true;
                coloredBubble.colorRandomizer = colorRandomizer;
                coloredBubble.randomType = colorRandomizer.randomType;
                coloredBubble.isRandomComplement = true;
                coloredBubble.randomComplementMethod = randomComplementMethod;

                coloredBubble.Normalize();

                SetCell(levelEditor.board, gridPosition, coloredBubble);
                return;
            }

            foreach (var iCell in cell)
            {
                var coloredBubbleOrJewel = iCell as ColoredBubble;

                // Only a plain ColoredBubble or a layer bubble is kept; other subclasses and
                // non-ColoredBubble entries are replaced.
                if (coloredBubbleOrJewel != null && coloredBubbleOrJewel.GetType() != typeof(ColoredBubble) && !coloredBubbleOrJewel.isLayer)
                {
                    coloredBubbleOrJewel = null;
                }

                if (coloredBubbleOrJewel == null)
                {
                    coloredBubbleOrJewel = GetBubble(levelEditor) as ColoredBubble;
                }

                coloredBubbleOrJewel.isRandomizable = true;
                coloredBubbleOrJewel.colorRandomizer = colorRandomizer;
                coloredBubbleOrJewel.randomType = colorRandomizer.randomType;
                coloredBubbleOrJewel.isRandomComplement = true;
                coloredBubbleOrJewel.randomComplementMethod = randomComplementMethod;

                coloredBubbleOrJewel.Normalize();

                // As in the random tool, only a replacement bubble is written back with SetCell.
                if (iCell != coloredBubbleOrJewel)
                {
                    SetCell(levelEditor.board, gridPosition, coloredBubbleOrJewel);
                }
            }
        }
    }
}
