/*
 * Aim line that stops its visible end short of the impact and draws an impact overlay chosen by
 * the active bubble type. Awake builds a lookup from bubble type index to IImpactAimline.
 * SetWorldSpacePoints redraws the overlay only when the final aim point moves. Clear and
 * SetImpactAimLineForSuper remove the overlays of the currently selected drawer before anything
 * else changes.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class ZallaVanAimline : AimLine
    {
        [System.Serializable]
        public struct ImpactAimlineStructs
        {
            public int BubbleTypeIndex;
            public IImpactAimline ImpactAimLine;
        }

        [SerializeField]
        private BubbleLauncher m_bubbleLauncher;

        [SerializeField]
        private IImpactAimline m_impactAimlinesDefault;

        [SerializeField]
        private List<ImpactAimlineStructs> m_impactAimlineData;

        /// <summary>
        /// Built in Awake from m_impactAimlineData; a type index with no entry falls back to
        /// m_impactAimlinesDefault.
        /// </summary>
        private Dictionary<int, IImpactAimline> m_impactAimlines = new Dictionary<int, IImpactAimline>();
        
        /// <summary>
        /// Key into m_impactAimlines, which stays 0 until SetImpactAimLineForSuper changes it.
        /// </summary>
        private int m_activeImpactAimline = 0;

        private bool m_hasLastPoint = false;
        /// <summary>
        /// Last drawn impact point, reset to this far-off sentinel on clear so that the next call
        /// with a real point redraws.
        /// </summary>
        private Vector2 m_lastPoint = new Vector2(-9999, -9999);

        protected override void Awake()
        {
            base.Awake();

            m_impactAimlines.Clear();

            if (m_impactAimlineData != null && m_impactAimlineData.Count > 0)
            {
                for (int i = 0; i < m_impactAimlineData.Count; i++)
                {
                    // Dictionary.Add throws on a repeated BubbleTypeIndex, so each index may
                    // appear only once in the list.
                    m_impactAimlines.Add(m_impactAimlineData[i].BubbleTypeIndex, m_impactAimlineData[i].ImpactAimLine);
                }
            }
        }

        protected override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Expect a array of at least two points. From the last two
        /// the direction of the impact is calculated to draw the impact
        /// in the correct direction.
        /// </summary>
        /// <param name="points"></param>
        public override void SetWorldSpacePoints(Vector2[] points)
        {
            if (points.Length >= 2)
            {
                List<Vector2> newPoints = new List<Vector2>();
                for (int i = 0; i < points.Length - 1; i++)
                {
                    newPoints.Add(new Vector2(points[i].x, points[i].y));
                }

                Vector2 modifiedLastPoint = new Vector2();

                Vector2 direction = points[points.Length - 1] - points[points.Length - 2];
                direction.Normalize();

                // The visible line stops two cell radii before the final point, along the last
                // segment; with cellRadius 0.5, the end moves back 1 unit.
                modifiedLastPoint = points[points.Length - 1] - (direction * m_bubbleLauncher.board.cellRadius * 2);

                newPoints.Add(new Vector2(modifiedLastPoint.x, modifiedLastPoint.y));

                base.SetWorldSpacePoints(newPoints.ToArray());
            }
            else
            {
                base.SetWorldSpacePoints(points);
            }

            //If different from last frame
            if (points[points.Length - 1].x != m_lastPoint.x || points[points.Length - 1].y != m_lastPoint.y)
            {
                m_hasLastPoint = true;
                m_lastPoint = new Vector2(points[points.Length - 1].x, points[points.Length - 1].y);

                Vector2 modifiedLastPoint = new Vector2();
                VectorHex boardPosTarget = new VectorHex(0, 0, 0);

                Vector2 direction = points[points.Length - 1] - points[points.Length - 2];
                direction.Normalize();

                // The impact point is pulled back one cell radius along the aim before being
                // snapped to the nearest free board cell, which is half as far back as the trimmed
                // line end.
                modifiedLastPoint = points[points.Length - 1] - (direction * m_bubbleLauncher.board.cellRadius);

                // Convert world point to board position.
                if (!m_bubbleLauncher.board.GetNearestAvailableIndexFromWorldPoint(modifiedLastPoint, out boardPosTarget))
                {
                    LogIt.Error(this, "Cannot get board position from Aimline impact.");
                }

                if (m_impactAimlines != null && m_impactAimlines.ContainsKey(m_activeImpactAimline))
                {
                    m_impactAimlines[m_activeImpactAimline].DrawImpactAimline(m_bubbleLauncher, points, modifiedLastPoint, boardPosTarget);
                }
                else
                {
                    m_impactAimlinesDefault.DrawImpactAimline(m_bubbleLauncher, points, modifiedLastPoint, boardPosTarget);
                }
            }
        }

        public override void Clear()
        {
            base.Clear();

            //If had aimline debug points last frame
            if(m_hasLastPoint)
            {
                ClearImpacts();
            }
        }

        public void SetImpactAimLineForSuper(int bubbleId)
        {
            // Clears with the old key first, because after the switch ClearImpacts would address
            // the new drawer and the old drawer's overlays would stay.
            ClearImpacts();

            m_activeImpactAimline = bubbleId;
        }

        private void ClearImpacts()
        {
            m_hasLastPoint = false;
            m_lastPoint = new Vector2(-9999, -9999);

            if (m_impactAimlines != null && m_impactAimlines.ContainsKey(m_activeImpactAimline))
            {
                m_impactAimlines[m_activeImpactAimline].ClearImpactAimline(m_bubbleLauncher);
            }
            else
            {
                m_impactAimlinesDefault.ClearImpactAimline(m_bubbleLauncher);
            }
        }
    }
}
