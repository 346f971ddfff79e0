/*
 * A bubble whose activation clears four diagonal lines reaching upward. Two up-left lines start at
 * its own cell and at the cell to its left; two up-right lines start at its own cell and at the
 * cell to its right. Each cell found that is not popped, dropped or already scheduled is scheduled
 * to pop, with the delay growing by 0.1 s per step.
 */
using UnityEngine;


namespace QuameVio.BubbleShooter
{
    public class RacoonBubble : BaseBubble
    {
        [SerializeField]
        private GameObject artPrefab;

        [SerializeField]
        private int length = 4;

        /// <summary>
        /// Returns the stored mask field directly rather than the base getter's result.
        /// </summary>
        public override BubbleColorMask bubbleColorMask
        {
            get
            {
                return m_bubbleColorMask;
            }
        }

        public override void Activate()
        {
            float startDelay = 0;
            float delayIncrement = 0.1f;
            // Runs length + 1 steps. With length 4, i goes from 0 to 4, so each line covers five
            // cells and the farthest pops after 0.4 s. At i = 0 the lines start at the bubble's
            // own cell and its side neighbours.
            for (int i = 0; i < length + 1; i++)
            {
                // left
                VectorHex upLeftDirection = Position + (i * VectorHex.UpLeft);
                IBubble upLeftBubble = board.GetCell(upLeftDirection);
                if (upLeftBubble != null && !upLeftBubble.isPopped && !upLeftBubble.isScheduledToPop && !upLeftBubble.isDropped)
                {
                    upLeftBubble.SchedulePop(startDelay + (i * delayIncrement), false);
                }

                VectorHex upLeftAndSideDirection = Position + VectorHex.Left + (i * VectorHex.UpLeft);
                IBubble upLeftAndSideBubble = board.GetCell(upLeftAndSideDirection);
                if (upLeftAndSideBubble != null && !upLeftAndSideBubble.isPopped && !upLeftAndSideBubble.isScheduledToPop && !upLeftAndSideBubble.isDropped)
                {
                    upLeftAndSideBubble.SchedulePop(startDelay + (i * delayIncrement), false);
                }

                // right
                VectorHex upRightOnRightSideDirection = Position + (i * VectorHex.UpRight);
                IBubble upRightOnRightSideBubble = board.GetCell(upRightOnRightSideDirection);
                if (upRightOnRightSideBubble != null && !upRightOnRightSideBubble.isPopped && !upRightOnRightSideBubble.isScheduledToPop && !upRightOnRightSideBubble.isDropped)
                {
                    upRightOnRightSideBubble.SchedulePop(startDelay + (i * delayIncrement), false);
                }

                VectorHex upRightDirection = Position + VectorHex.Right + (i * VectorHex.UpRight);
                IBubble upRightBubble = board.GetCell(upRightDirection);
                if (upRightBubble != null && !upRightBubble.isPopped && !upRightBubble.isScheduledToPop && !upRightBubble.isDropped)
                {
                    upRightBubble.SchedulePop(startDelay + (i * delayIncrement), false);
                }
            }

            // Base activation runs only after all pops are scheduled.
            base.Activate();
        }

        public override void OnSpawn()
        {
            SetArt(artPrefab, artPlacement);

            base.OnSpawn();
        }
    }
}
