/*
 * Marks the cells a star bubble shot would hit: a narrow strip that starts at the impact cell and
 * runs toward lower row numbers until a row lies above the board's maxY. The strip alternates
 * between rows of 2 * Power - 1 columns centred on the impact column and rows of 2 * Power
 * columns, whose offset depends on the impact row's parity. BigStarBubbleBubbleImpactAimline
 * doubles Power.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class BigStarBubbleBubbleImpactAimline : StarBubbleBubbleImpactAimline
    {
        protected override int Power
        {
            get
            {
                return 2;
            }
        }
    }

    public class StarBubbleBubbleImpactAimline : IImpactAimline
    {
        [SerializeField]
        private BubbleArtPoolable m_impactEmptyArtwork;

        [SerializeField]
        private BubbleArtPoolable m_impactFilledArtwork;

        protected virtual int Power
        {
            get { return 1; }
        }

        protected override void DoDrawImpactAimline(BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints, Vector2 impactWorldPoint, VectorHex impactBoardLocation)
        {
            Board board = bubbleLauncher.board;

            List<VectorHex> impacts = new List<VectorHex>();

            // World y is the cell's local y plus the bubble container's y; if the impact cell is
            // already above maxY, it is the only marked cell.
            if (board.GetLocalPosition(impactBoardLocation).y + board.bubbleContainer.position.y > board.maxY)
            {
                impacts.Add(new VectorHex(impactBoardLocation));
            }
            else
            {
                List<int> secondRowIndices = new List<int>();

                // The wider rows sit at odd offsets from the impact row, so their start shifts
                // with the impact row's parity: for Power 1 and column 5, an even impact row gives
                // columns 4 and 5, and an odd one gives 5 and 6.
                if (impactBoardLocation.row % 2 == 0)
                {
                    for (int w = impactBoardLocation.col - Power; w < impactBoardLocation.col - Power + (Power * 2); w++)
                    {
                        secondRowIndices.Add(w);
                    }
                }
                else
                {
                    for (int w = impactBoardLocation.col - (Power - 1); w < impactBoardLocation.col - (Power - 1) + (Power * 2); w++)
                    {
                        secondRowIndices.Add(w);
                    }
                }

                bool outOfBounds = false;

                int i = 0;
                // Each step moves one row lower in number, and the loop ends only when a checked
                // cell is above maxY, so decreasing rows must eventually pass maxY.
                while (outOfBounds == false)
                {
                    int targetRow = impactBoardLocation.row - i;

                    // Even steps, including the impact row itself at i = 0, mark columns col -
                    // (Power - 1) to col + (Power - 1): only the impact column for Power 1, and
                    // three columns for Power 2.
                    if (i % 2 == 0)
                    {
                        for (int w = impactBoardLocation.col - (Power - 1); w <= impactBoardLocation.col + (Power - 1); w++)
                        {
                            if (board.GetLocalPosition(VectorHex.FromColumnRowCoordinates(impactBoardLocation.col, targetRow)).y + board.bubbleContainer.position.y > board.maxY)
                            {
                                outOfBounds = true;
                                break;
                            }
                            else
                            {
                                impacts.Add(VectorHex.FromColumnRowCoordinates(w, targetRow));
                            }
                        }
                    }
                    else
                    {
                        for (int w = 0; w < secondRowIndices.Count; w++)
                        {
                            int targetCol = secondRowIndices[w];

                            if (board.GetLocalPosition(VectorHex.FromColumnRowCoordinates(targetCol, targetRow)).y + board.bubbleContainer.position.y > board.maxY)
                            {
                                outOfBounds = true;
                                break;
                            }
                            else
                            {
                                impacts.Add(VectorHex.FromColumnRowCoordinates(targetCol, targetRow));
                            }
                        }
                    }

                    i++;
                }
            }


            // Filled art goes where the board has bubbles, and empty art goes elsewhere.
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
