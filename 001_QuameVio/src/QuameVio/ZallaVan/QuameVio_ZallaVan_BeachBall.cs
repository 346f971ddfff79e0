/*
 * Marks the cells a beach ball shot would sweep through after its impact. The draw steps a circle
 * along the final aim direction from the impact point and collects every bubble it touches. It
 * limits them to a band of RowLength rows measured from the first bubble found, then places filled
 * or empty overlays for the impact cell and each collected bubble. BeachBallBigBubbleImpactAimline
 * only widens the circle.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class BeachBallBigBubbleImpactAimline : BeachBallBubbleImpactAimline
    {
        /// <summary>
        /// Scales the probe circle radius: 4 gives a radius of two cell radii instead of half of
        /// one.
        /// </summary>
        protected override float WidthMultiplier
        {
            get { return 4; }
        }
    }

    public class BeachBallBubbleImpactAimline : IImpactAimline
    {
        [SerializeField]
        private BubbleArtPoolable m_impactEmptyArtwork;
        [SerializeField]
        private BubbleArtPoolable m_impactFilledArtwork;

        protected virtual float WidthMultiplier
        {
            get { return 1; }
        }

        protected virtual int RowLength
        {
            get { return 6; }
        }

        protected virtual float MaxDistance
        {
            get { return 6; }
        }

        protected override void DoDrawImpactAimline(BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints, Vector2 impactWorldPoint, VectorHex impactBoardLocation)
        {
            Board board = bubbleLauncher.board;

            List<VectorHex> impacts = new List<VectorHex>();
            impacts.Add(new VectorHex(impactBoardLocation));

            float distance = 0;
            // Direction of the final aim segment, so aimLinePoints needs at least two entries.
            Vector2 direction = aimLinePoints[aimLinePoints.Length - 1] - aimLinePoints[aimLinePoints.Length - 2];
            direction.Normalize();

            // The step is a sixth of the row spacing, and the loop runs while the summed distance
            // is at most MaxDistance, so with a row spacing of 1 it samples about 37 points over 6
            // world units.
            float increment = board.verticalDistanceBetweenBubbles / 6;

            Vector2 endPoint = new Vector2(impactWorldPoint.x, impactWorldPoint.y);
            float? topRowPosY = null;
            do
            {
                //Circle 
                int layerMask = 1 << 8;

                // The mask keeps only colliders on layer 8, and the circle radius is half a cell
                // radius times WidthMultiplier.
                Collider2D[] collisions = Physics2D.OverlapCircleAll(endPoint, board.cellRadius * 0.5f * WidthMultiplier, layerMask);
                if (collisions != null && collisions.Length > 0)
                {
                    foreach (Collider2D collider in collisions)
                    {
                        IBubble bubble = collider.GetComponent<IBubble>();
                        if (bubble != null)
                        {
                            // Overlapping samples hit the same bubble many times, so a bubble
                            // already listed, including the impact cell, is not added again.
                            bool exists = false;
                            for (int j = 0; j < impacts.Count; j++)
                            {
                                if (bubble.Position == impacts[j])
                                {
                                    exists = true;
                                }
                            }

                            if (exists == false)
                            {
                                bool outOfBounds = false;
                                // The first accepted bubble's y sets the bottom of the band; later
                                // bubbles more than (RowLength - 1) row spacings above it, 5
                                // spacings by default, are dropped.
                                if (topRowPosY.HasValue)
                                {
                                    if(bubble.gameObject.transform.position.y>topRowPosY.Value + ((RowLength-1)*board.verticalDistanceBetweenBubbles))
                                    {
                                        outOfBounds = true;
                                    }
                                }

                                if (outOfBounds == false)
                                {
                                    impacts.Add(new VectorHex(bubble.Position));

                                    if (topRowPosY.HasValue == false)
                                    {
                                        topRowPosY = bubble.gameObject.transform.position.y;
                                    }                                    
                                }
                            }
                        }
                    }
                }

                distance += increment;
                endPoint = endPoint + (direction * increment);
            }
            while (distance <= MaxDistance);

            // Each collected cell gets the filled art if the board has bubbles at it, and the
            // empty art otherwise.
            for (int i = 0; i < impacts.Count; i++)
            {
                List<IBubble> attachedCells = new List<IBubble>();
                attachedCells = board.GetCells(impacts[i]);

                if (attachedCells != null && attachedCells.Count > 0)
                {
                    CreateBubbleOverlayObject(m_impactFilledArtwork, impacts[i], bubbleLauncher.board);
                }
                else
                {
                    CreateBubbleOverlayObject(m_impactEmptyArtwork, impacts[i], bubbleLauncher.board);
                }
            }
        }

        protected override void DoClearImpactAimline(BubbleLauncher bubbleLauncher)
        {

        }
    }
}
