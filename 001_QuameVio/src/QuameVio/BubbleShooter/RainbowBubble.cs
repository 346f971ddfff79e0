/*
 * A bubble that hits each of its six neighbours when activated. A colored neighbour starts a
 * breadth-first flood over connected bubbles matching that color, and each one is scheduled to pop
 * 0.1 s later per step of distance. A neighbour without color is popped at once if it is poppable
 * or if popUnpoppableBubble is set. The rainbow then schedules its own pop. Touching it before
 * activation triggers the same activation when it is poppable.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public class RainbowBubble : BaseBubble, IHandleBubbleTouchBeforeActivation
    {
        [SerializeField]
        private GameObject artPrefab;

        /// <summary>
        /// When true, both the flood and the colorless-neighbour case also take bubbles that report
        /// not poppable.
        /// </summary>
        public bool popUnpoppableBubble = true;

        public override BubbleColorMask bubbleColorMask
        {
            get
            {
                return m_bubbleColorMask;
            }
        }

        public override void Activate()
        {
            VectorHex[] neighbors = new VectorHex[6];
            Position.GetNeighborsNonAlloc(neighbors);
            foreach (VectorHex neighbor in neighbors)
            {
                // Neighbours outside the grid are skipped.
                if (!board.IsValidGridPosition(neighbor)) { continue; }

                IBubble neighborBubble = board.GetCell(neighbor.col, neighbor.row);
                if (neighborBubble == null) { continue; }

                // Neighbours already scheduled, for example by an earlier neighbour's flood, are
                // not processed again.
                if (neighborBubble.isScheduledToPop) { continue; }

                if (neighborBubble.bubbleColorMask.HasColor())
                {
                    List<BubbleDistance> bubbles = GetConnectedBubblesWithSameColor(neighborBubble);
                    float startInterval = 0;
                    float delayIncrement = 0.1f;

                    foreach (BubbleDistance bubble in bubbles)
                    {
                        // Example: the neighbour itself has distance 0 and pops at once, bubbles
                        // one step beyond it pop at 0.1 s, and two steps beyond at 0.2 s.
                        bubble.bubble.SchedulePop(startInterval + (delayIncrement * bubble.distance), true);
                    }
                }
                else if (neighborBubble.isPoppable || popUnpoppableBubble)
                {
                    neighborBubble.SchedulePop(0, true);
                }
            }
            SchedulePop(0, false);

            base.Activate();
        }

        private List<BubbleDistance> GetConnectedBubblesWithSameColor(IBubble firstBubble)
        {
            List<BubbleDistance> distanceBubbles = new List<BubbleDistance>();
            HashSet<IBubble> closedSet = new HashSet<IBubble>();
            Queue<BubbleDistance> openSet = new Queue<BubbleDistance>();
            // totalSet mirrors the queue contents, so a bubble already waiting is not enqueued
            // twice. It is trimmed from the front in step with Dequeue.
            List<IBubble> totalSet = new List<IBubble>();

            // If the first one doesn't have a color, just return
            if (!firstBubble.bubbleColorMask.HasColor()) { return distanceBubbles; }

            // Or if the first one is not popable, just return
            if (!firstBubble.isPoppable && !popUnpoppableBubble) { return distanceBubbles; }

            //open list for explored cells
            openSet.Enqueue(new BubbleDistance(firstBubble, 0));
            totalSet.Add(firstBubble);

            //loop twill open list contains item
            VectorHex[] neighbors = new VectorHex[6];
            while (openSet.Count > 0)
            {
                //current hex
                BubbleDistance current = openSet.Peek();

                distanceBubbles.Add(current);
                closedSet.Add(current.bubble);

                openSet.Dequeue();
                totalSet.RemoveAt(0);

                //get neighbors
                current.bubble.Position.GetNeighborsNonAlloc(neighbors);
                foreach (VectorHex dir in neighbors)
                {
                    if (!board.IsValidGridPosition(dir)) { continue; }

                    IBubble neighborBubble = board.GetCell(dir.col, dir.row);
                    if (neighborBubble == null) { continue; }
                    if (!neighborBubble.isPoppable && !popUnpoppableBubble) { continue; }

                    //if it is in closedSet, move on
                    if (closedSet.Contains(neighborBubble)) { continue; }
                    if (totalSet.Contains(neighborBubble)) { continue; }
                    if (neighborBubble.isScheduledToPop) { continue; }
                    // Matching is against the current bubble's mask, so the chain follows bubbles
                    // of the same color as the one it came from.
                    if (!neighborBubble.bubbleColorMask.IsColor(current.bubble.bubbleColorMask)) { continue; }

                    // To do activation effect relative to its distance from the source
                    openSet.Enqueue(new BubbleDistance(neighborBubble, current.distance + 1));
                    totalSet.Add(neighborBubble);
                }
            }

            return distanceBubbles;
        }

        public virtual void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            if (!isPoppable)
            {
                return;
            }

            Activate();
        }

        public override void OnSpawn()
        {
            SetArt(artPrefab, artPlacement);
            base.OnSpawn();
        }
    }
}
