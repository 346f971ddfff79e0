/*
 * Turns a plain ColoredBubble on layer 0 into a retractable spike bubble, or sets isOn on a spike
 * bubble already there. Anything else, or an empty layer 0, is left untouched.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
    public class RetractableSpikeBubblePaintable : BubblePaintable
    {
        public bool isOn = true;

        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            var cell = levelEditor.board.GetCell(gridPosition, 0);
            var coloredBubble = cell as ColoredBubble;

            if (coloredBubble == null)
            {
                return;
            }

            // Only an exact ColoredBubble is converted; subclasses other than a spike bubble fall
            // through and are left as they are.
            if (object.ReferenceEquals(coloredBubble.GetType(), typeof(ColoredBubble)))
            {
                // The new bubble keeps the old colour mask. If randomizable, it also keeps the
                // random type, randomizer and complement settings, and is then normalized.
                var spikeBubble = GetBubble(levelEditor) as RetractableSpikeBubble;
                spikeBubble.bubbleColorMask = coloredBubble.bubbleColorMask;
                spikeBubble.isRandomizable = coloredBubble.isRandomizable;
                spikeBubble.isOn = isOn;

                if (spikeBubble.isRandomizable)
                {
                    spikeBubble.randomType = coloredBubble.randomType;
                    spikeBubble.colorRandomizer = coloredBubble.colorRandomizer;
                    spikeBubble.isRandomComplement = coloredBubble.isRandomComplement;
                    spikeBubble.randomComplementMethod = coloredBubble.randomComplementMethod;
                    spikeBubble.Normalize();
                }

                SetCell(levelEditor.board, gridPosition, spikeBubble);
                return;
            }

            var currentSpikeBubble = cell as RetractableSpikeBubble;

            // Unity's object test treats a null or destroyed spike bubble as false, so nothing
            // changes in that case.
            if (currentSpikeBubble)
            {
                currentSpikeBubble.isOn = isOn;
                return;
            }
        }
    }
}
