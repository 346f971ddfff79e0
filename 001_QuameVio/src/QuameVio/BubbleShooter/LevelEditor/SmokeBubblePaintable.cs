/*
 * Sets the state of the smoke bubble on layer 0 of a grid position, creating a new one when layer
 * 0 holds anything else or nothing.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
    public class SmokeBubblePaintable : BubblePaintable
    {
        public int state = 0;

        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            var cell = levelEditor.board.GetCell(gridPosition, 0);

            SmokeBubble bubble = null;
            bool isNew = false;

            if (cell is SmokeBubble)
            {
                bubble = cell as SmokeBubble;
            }
            else
            {
                bubble = GetBubble(levelEditor) as SmokeBubble;
                isNew = true;
            }

            bubble.state = state;

            // An existing smoke bubble is changed in place, so only a new one is placed with
            // SetCell.
            if (isNew)
            {
                SetCell(levelEditor.board, gridPosition, bubble);
            }
        }
    }
}
