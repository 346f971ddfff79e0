/*
 * Applies this tool's blast index, rotation direction and lock flag to the speaker bubble on layer
 * 0. When layer 0 holds something else or is empty, a new speaker bubble is created and placed.
 */
using QuameVio.ZallaVan;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class SpeakerBubblePaintable : BubblePaintable
    {
        public int m_blastIndex;
        public int m_direction;
        public bool m_isLocked;

        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            var cell = levelEditor.board.GetCell(gridPosition, 0);

            SpeakerBubble bubble = null;
            bool isNew = false;

            if (cell is SpeakerBubble)
            {
                bubble = cell as SpeakerBubble;
            }
            else
            {
                bubble = GetBubble(levelEditor) as SpeakerBubble;
                isNew = true;
            }

            // All three settings are written whether the bubble is new or reused, so each click
            // overwrites the earlier values.
            bubble.BlastIndex = m_blastIndex;
            bubble.RotationDirection = m_direction;
            bubble.IsLocked = m_isLocked;

            if (isNew)
            {
                SetCell(levelEditor.board, gridPosition, bubble);
            }
        }
    }
}
