// Stand-in for UnityEngine.RectTransform (Unity engine): anchors, pivot, size and the rect computed from the parent's rect.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        [NonSerialized] internal Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        [NonSerialized] internal Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        [NonSerialized] internal Vector2 m_pivot = new Vector2(0.5f, 0.5f);
        [NonSerialized] internal Vector2 m_sizeDelta = new Vector2(100f, 100f);
        [NonSerialized] internal Vector2 m_anchoredPosition;

        /// <summary>
        /// Only this class can raise this event, and nothing in it does. Unity raises it when
        /// driven layout properties need to be applied again.
        /// </summary>
        public static event Action<RectTransform> reapplyDrivenProperties;

        Vector2 ParentSize()
        {
            var p = m_parent as RectTransform;
            if ((object)p == null) return Vector2.zero;
            var r = p.rect;
            return new Vector2(r.width, r.height);
        }
        Vector2 AnchorReference()
        {
            var p = m_parent as RectTransform;
            if ((object)p == null) return Vector2.zero;
            var r = p.rect;
            float ax = m_anchorMin.x + (m_anchorMax.x - m_anchorMin.x) * m_pivot.x;
            float ay = m_anchorMin.y + (m_anchorMax.y - m_anchorMin.y) * m_pivot.y;
            return new Vector2(r.xMin + r.width * ax, r.yMin + r.height * ay);
        }

        internal override Vector3 GetLocalPosition()
        {
            var a = AnchorReference();
            return new Vector3(a.x + m_anchoredPosition.x, a.y + m_anchoredPosition.y, m_localPosition.z);
        }
        internal override void SetLocalPosition(Vector3 v)
        {
            var a = AnchorReference();
            m_anchoredPosition = new Vector2(v.x - a.x, v.y - a.y);
            m_localPosition = v;
        }
        internal void CopyLayoutFrom(RectTransform o)
        {
            m_anchorMin = o.m_anchorMin; m_anchorMax = o.m_anchorMax; m_pivot = o.m_pivot;
            m_sizeDelta = o.m_sizeDelta; m_anchoredPosition = o.m_anchoredPosition;
        }

        public Vector2 anchoredPosition { get => m_anchoredPosition; set { m_anchoredPosition = value; hasChanged = true; } }
        public Vector3 anchoredPosition3D
        {
            get => new Vector3(m_anchoredPosition.x, m_anchoredPosition.y, m_localPosition.z);
            set { m_anchoredPosition = new Vector2(value.x, value.y); m_localPosition.z = value.z; }
        }
        public Vector2 anchorMin { get => m_anchorMin; set => m_anchorMin = value; }
        public Vector2 anchorMax { get => m_anchorMax; set => m_anchorMax = value; }
        public Vector2 pivot { get => m_pivot; set => m_pivot = value; }
        public Vector2 sizeDelta { get => m_sizeDelta; set => m_sizeDelta = value; }

        public Rect rect
        {
            get
            {
                var ps = ParentSize();
                float w = ps.x * (m_anchorMax.x - m_anchorMin.x) + m_sizeDelta.x;
                float h = ps.y * (m_anchorMax.y - m_anchorMin.y) + m_sizeDelta.y;
                return new Rect(-m_pivot.x * w, -m_pivot.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get => new Vector2(m_anchoredPosition.x - m_sizeDelta.x * m_pivot.x, m_anchoredPosition.y - m_sizeDelta.y * m_pivot.y);
            set
            {
                var o = offsetMin;
                var d = new Vector2(value.x - o.x, value.y - o.y);
                m_sizeDelta = new Vector2(m_sizeDelta.x - d.x, m_sizeDelta.y - d.y);
                m_anchoredPosition = new Vector2(m_anchoredPosition.x + d.x * (1f - m_pivot.x), m_anchoredPosition.y + d.y * (1f - m_pivot.y));
            }
        }
        public Vector2 offsetMax
        {
            get => new Vector2(m_anchoredPosition.x + m_sizeDelta.x * (1f - m_pivot.x), m_anchoredPosition.y + m_sizeDelta.y * (1f - m_pivot.y));
            set
            {
                var o = offsetMax;
                var d = new Vector2(value.x - o.x, value.y - o.y);
                m_sizeDelta = new Vector2(m_sizeDelta.x + d.x, m_sizeDelta.y + d.y);
                m_anchoredPosition = new Vector2(m_anchoredPosition.x + d.x * m_pivot.x, m_anchoredPosition.y + d.y * m_pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var ps = ParentSize();
            if (axis == Axis.Horizontal) m_sizeDelta.x = size - ps.x * (m_anchorMax.x - m_anchorMin.x);
            else m_sizeDelta.y = size - ps.y * (m_anchorMax.y - m_anchorMin.y);
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            bool vertical = edge == Edge.Top || edge == Edge.Bottom;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float a = end ? 1f : 0f;
            if (vertical)
            {
                m_anchorMin.y = a; m_anchorMax.y = a;
                m_sizeDelta.y = size;
                m_anchoredPosition.y = end ? -inset - size * (1f - m_pivot.y) : inset + size * m_pivot.y;
            }
            else
            {
                m_anchorMin.x = a; m_anchorMax.x = a;
                m_sizeDelta.x = size;
                m_anchoredPosition.x = end ? -inset - size * (1f - m_pivot.x) : inset + size * m_pivot.x;
            }
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements."); return; }
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements."); return; }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
        /// <summary>
        /// The body is empty here, whereas Unity recomputes pending rect transform layout. In this
        /// stub, rect and the local position are worked out from the parent's rect on every read,
        /// so no update is ever pending.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }
}
