/*
 * A wildcard bubble that reacts whenever a bubble pops: if none of its six neighbours is an
 * unpopped bubble of another type, it schedules its own pop after 0.7 seconds.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public class WildcardCloudBubble : WildcardBubble, IHandleBubblePop
    {
        /// <summary>
        /// Reused buffer so the neighbour lookup does not allocate on every pop.
        /// </summary>
        private VectorHex[] neighborIndices = new VectorHex[6];

        public virtual void OnBubblePopped(IBubble bubble)
        {
            // Skips once it is already popped, dropped or scheduled, so it is not scheduled again.
            if (isPopped || isDropped || isScheduledToPop)
                return;

            bool poppedByNeighborsColor = false;

            Position.GetNeighborsNonAlloc(neighborIndices);
            foreach (var pos in neighborIndices)
            {
                IBubble b = board.GetCell(pos);
                if (b != null && !b.isPopped && b.bubbleType != bubbleType)
                {
                    poppedByNeighborsColor = true;
                    break;
                }
            }

            if (!poppedByNeighborsColor)
            {
                this.SchedulePop(0.7f);
            }
        }

        public virtual void OnBubblePopEnded(IBubble bubble)
        {
        }
    }
}
