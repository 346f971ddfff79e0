/*
 * Marks the cells around a rainbow bubble's impact. The impact cell always gets the empty art, and
 * each of the six surrounding cells gets the filled art only when the board has bubbles there;
 * empty neighbours get no overlay.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class RainbowBubbleImpactAimline : IImpactAimline
    {
        [SerializeField]
        private BubbleArtPoolable m_impactEmptyArtwork;

        [SerializeField]
        private BubbleArtPoolable m_impactFilledArtwork;

        protected override void DoDrawImpactAimline(BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints, Vector2 impactWorldPoint, VectorHex impactBoardLocation)
        {
            Board board = bubbleLauncher.board;

            List<VectorHex> impacts = new List<VectorHex>();

            VectorHex[] directions = new VectorHex[] { VectorHex.UpLeft, VectorHex.Left, VectorHex.DownLeft, VectorHex.DownRight, VectorHex.Right, VectorHex.UpRight };

            impacts.Add(impactBoardLocation);

            // This is the same ring walk as the first tiki bomb ring: start one step right and
            // take one step in each of the six directions, which adds six neighbour cells after
            // the impact cell at index 0.
            VectorHex curImpactBoardLocation = impactBoardLocation + VectorHex.Right;

            VectorHex loopingBoardLocation = curImpactBoardLocation;


            foreach (VectorHex direction in directions)
            {
                loopingBoardLocation = loopingBoardLocation + direction;
                impacts.Add(new VectorHex(loopingBoardLocation));
            }


            CreateBubbleOverlayObject(m_impactEmptyArtwork, impacts[0], bubbleLauncher.board);

            for (int i = 1; i < impacts.Count; i++)
            {
                List<IBubble> attachedCells = new List<IBubble>();
                attachedCells = board.GetCells(impacts[i]);

                if (attachedCells != null && attachedCells.Count > 0)
                {
                    CreateBubbleOverlayObject(m_impactFilledArtwork, impacts[i], bubbleLauncher.board);
                }
            }
        }

        protected override void DoClearImpactAimline(BubbleLauncher bubbleLauncher)
        {

        }
    }
}
