/*
 * Base component for the overlay that marks which board cells a shot would affect. Callers use
 * DrawImpactAimline, which first returns every overlay from the previous draw to the pool and then
 * lets the subclass lay out new ones through DoDrawImpactAimline. Subclasses place each overlay
 * with CreateBubbleOverlayObject, which records it in m_activeImpacts, the list that
 * ClearImpactAimline empties.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public abstract class IImpactAimline : MonoBehaviour
    {
        /// <summary>
        /// Pooled overlay objects placed since the last clear; ClearImpactAimline pools each one
        /// and empties the list, so an overlay left out of it would stay on screen.
        /// </summary>
        protected List<GameObject> m_activeImpacts = new List<GameObject>();

        void Start()
        {

        }

        void Update()
        {

        }

        void OnDestroy()
        {

        }

        /// <summary>
        /// Clearing before drawing keeps only one shot's overlays visible, even when the subclass
        /// marks cells it marked last time.
        /// </summary>
        public void DrawImpactAimline(BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints, Vector2 impactWorldPoint, VectorHex impactBoardLocation)
        {
            ClearImpactAimline(bubbleLauncher);
            DoDrawImpactAimline(bubbleLauncher, aimLinePoints, impactWorldPoint, impactBoardLocation);
        }

        protected abstract void DoDrawImpactAimline(BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints, Vector2 impactWorldPoint, VectorHex impactBoardLocation);

        public void ClearImpactAimline(BubbleLauncher bubbleLauncher)
        {
            DoClearImpactAimline(bubbleLauncher);

            if (m_activeImpacts.Count > 0)
            {
                for (int i = 0; i < m_activeImpacts.Count; i++)
                {
                    PoolManager.PoolObject(m_activeImpacts[i]);
                }

                m_activeImpacts.Clear();
            }
        }

        protected abstract void DoClearImpactAimline(BubbleLauncher bubbleLauncher);

        protected void CreateBubbleOverlayObject(BubbleArtPoolable sourcePrefab, VectorHex boardPosition, Board board)
        {
            GameObject instanceObj = PoolManager.GetInstance(sourcePrefab.gameObject);
            instanceObj.transform.position = board.GetWorldPosition(boardPosition);
            instanceObj.transform.SetParent(this.gameObject.transform, true);

            m_activeImpacts.Add(instanceObj);

            //Sorting Order
            SortingOrder sortingOrder = instanceObj.GetComponent<SortingOrder>();
            if (!sortingOrder)
            {
                sortingOrder = instanceObj.AddComponent<SortingOrder>();
            }

            // Row-major cell index plus one, so each board cell gets its own order: with colCount
            // 10, column 2 of row 3 gets 2 + 30 + 1 = 33.
            sortingOrder.sortingOrder = boardPosition.col + (boardPosition.row * board.colCount) + 1;

            //Sorting Layer
            SetSortingLayer sortingLayer = instanceObj.GetComponent<SetSortingLayer>();
            if (!sortingLayer)
            {
                sortingLayer = instanceObj.AddComponent<SetSortingLayer>();
            }

            sortingLayer.sortingLayer = "Board";
        }
    }
}
