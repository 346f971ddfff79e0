/*
 * Marks a hexagonal blast area around the impact cell for tiki bomb shots. Rings around the impact
 * cell are walked one at a time, and each cell gets filled or empty art depending on whether the
 * board has bubbles there. The medium and large variants only raise Radius.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class TikiBombLargeBubbleImpactAimline : TikiBombSmallBubbleImpactAimline
    {
        protected override int Radius
        {
            get
            {
                return 5;
            }
        }
    }

    public class TikiBombMediumBubbleImpactAimline : TikiBombSmallBubbleImpactAimline
    {
        protected override int Radius
        {
            get
            {
                return 4;
            }
        }
    }

    public class TikiBombSmallBubbleImpactAimline : IImpactAimline
    {
        [SerializeField]
        private BubbleArtPoolable m_impactEmptyArtwork;

        [SerializeField]
        private BubbleArtPoolable m_impactFilledArtwork;

        /// <summary>
        /// The impact cell counts as ring 0, so Radius 3 covers rings 1 and 2, giving 1 + 6 + 12 =
        /// 19 cells; Radius 4 gives 37 cells and Radius 5 gives 61.
        /// </summary>
        protected virtual int Radius
        {
            get
            {
                return 3;
            }
        }
        
        protected override void DoDrawImpactAimline(BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints, Vector2 impactWorldPoint, VectorHex impactBoardLocation)
        {
            Board board = bubbleLauncher.board;

            List<VectorHex> impacts = new List<VectorHex>();

            VectorHex[] directions = new VectorHex[] { VectorHex.UpLeft, VectorHex.Left, VectorHex.DownLeft, VectorHex.DownRight, VectorHex.Right, VectorHex.UpRight };

            impacts.Add(impactBoardLocation);

            for (int r = 1; r < Radius; r++)
            {
                // Each ring starts r steps to the right, then takes r steps in each of the six
                // directions, adding 6r cells; with unit hex steps, the last step lands back on
                // the start cell, which is how the start cell gets added.
                VectorHex curImpactBoardLocation = impactBoardLocation + (r * VectorHex.Right);

                VectorHex loopingBoardLocation = curImpactBoardLocation;


                foreach (VectorHex direction in directions)
                {
                    for (int w = 0; w < r; w++)
                    {
                        loopingBoardLocation = loopingBoardLocation + direction;
                        impacts.Add(new VectorHex(loopingBoardLocation));
                    }
                }

            }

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
