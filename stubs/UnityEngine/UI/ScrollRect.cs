// Stand-in for UnityEngine.UI.ScrollRect (Unity UI): normalized positions map to the content's anchoredPosition (content anchored top-left);
// a set velocity moves the content with inertia each frame; no pointer dragging.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1,
            Clamped = 2
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        /// <summary>
        /// Not serialized here, unlike in Unity's ScrollRect, so a viewport assigned in a scene is
        /// lost and viewRect falls back to this object's RectTransform.
        /// </summary>
        [NonSerialized] private RectTransform m_Viewport;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        [NonSerialized] private Vector2 m_Velocity;

        protected ScrollRect() { }

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public float decelerationRate { get { return m_DecelerationRate; } set { m_DecelerationRate = value; } }
        public float scrollSensitivity { get { return m_ScrollSensitivity; } set { m_ScrollSensitivity = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        protected RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
        }

        float HiddenWidth()
        {
            RectTransform v = viewRect;
            return m_Content == null ? 0f : m_Content.rect.width - (v != null ? v.rect.width : 0f);
        }

        float HiddenHeight()
        {
            RectTransform v = viewRect;
            return m_Content == null ? 0f : m_Content.rect.height - (v != null ? v.rect.height : 0f);
        }

        public float horizontalNormalizedPosition
        {
            get
            {
                float hidden = HiddenWidth();
                if (m_Content == null || hidden <= 0f)
                    return 0f;
                return -m_Content.anchoredPosition.x / hidden;
            }
            set
            {
                if (m_Content == null)
                    return;
                float hidden = Math.Max(0f, HiddenWidth());
                Vector2 p = m_Content.anchoredPosition;
                float x = -value * hidden;
                if (Mathf.Abs(p.x - x) <= 0.01f)
                    return;
                m_Content.anchoredPosition = new Vector2(x, p.y);
                m_Velocity.x = 0f;
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }

        public float verticalNormalizedPosition
        {
            get
            {
                float hidden = HiddenHeight();
                if (m_Content == null || hidden <= 0f)
                    return 1f;
                return 1f - m_Content.anchoredPosition.y / hidden;
            }
            set
            {
                if (m_Content == null)
                    return;
                float hidden = Math.Max(0f, HiddenHeight());
                Vector2 p = m_Content.anchoredPosition;
                float y = (1f - value) * hidden;
                if (Mathf.Abs(p.y - y) <= 0.01f)
                    return;
                m_Content.anchoredPosition = new Vector2(p.x, y);
                m_Velocity.y = 0f;
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                horizontalNormalizedPosition = value.x;
                verticalNormalizedPosition = value.y;
            }
        }

        public virtual void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }

        /// <summary>
        /// Only velocity moves the content here; Unity's ScrollRect also follows pointer drags and
        /// scroll-wheel input.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (m_Content == null || m_Velocity == Vector2.zero)
                return;
            float dt = Time.unscaledDeltaTime;
            if (!m_Inertia || dt <= 0f)
            {
                m_Velocity = Vector2.zero;
                return;
            }
            Vector2 v = new Vector2(m_Horizontal ? m_Velocity.x : 0f, m_Vertical ? m_Velocity.y : 0f);
            Vector2 p = m_Content.anchoredPosition + v * dt;
            // Elastic is clamped the same way as Clamped here; Unity lets elastic content
            // overshoot its bounds and springs it back.
            if (m_MovementType != MovementType.Unrestricted)
            {
                float hw = Math.Max(0f, HiddenWidth());
                float hh = Math.Max(0f, HiddenHeight());
                p = new Vector2(Mathf.Clamp(p.x, -hw, 0f), Mathf.Clamp(p.y, 0f, hh));
            }
            m_Content.anchoredPosition = p;
            m_Velocity *= Mathf.Pow(m_DecelerationRate, dt);
            if (m_Velocity.magnitude < 1f)
                m_Velocity = Vector2.zero;
            m_OnValueChanged.Invoke(normalizedPosition);
        }
    }
}
