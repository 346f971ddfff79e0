// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): keeps the selected object and sends select/deselect; no raycasting of screen points.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Unlike Unity's, this stub has no Update that drives input modules, so it generates no
    /// pointer or navigation events itself.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

        /// <summary>
        /// Not serialized here, unlike Unity, so a first selection saved with a scene is not kept.
        /// </summary>
        [NonSerialized] private GameObject m_FirstSelected;
        [SerializeField] private bool m_sendNavigationEvents = true;
        [SerializeField] private int m_DragThreshold = 10;

        [NonSerialized] private GameObject m_CurrentSelected;
        [NonSerialized] private bool m_SelectionGuard;
        [NonSerialized] private BaseEventData m_DummyData;

        protected EventSystem() { }

        // The first live, enabled EventSystem; one is made on demand when none exists.
        public static EventSystem current
        {
            get
            {
                // Unity's getter gives the first registered system, or null when there is none,
                // and creates nothing.
                EventSystem es = existing;
                if (es == null)
                {
                    es = new GameObject("EventSystem").AddComponent<EventSystem>();
                    if (!m_EventSystems.Contains(es))
                        m_EventSystems.Add(es);
                }
                return es;
            }
            set
            {
                int index = m_EventSystems.IndexOf(value);
                if (index > 0)
                {
                    m_EventSystems.RemoveAt(index);
                    m_EventSystems.Insert(0, value);
                }
            }
        }

        internal static EventSystem existing
        {
            get
            {
                m_EventSystems.RemoveAll(e => e == null);
                foreach (EventSystem e in m_EventSystems)
                    if (e.isActiveAndEnabled)
                        return e;
                return null;
            }
        }

        public bool sendNavigationEvents { get { return m_sendNavigationEvents; } set { m_sendNavigationEvents = value; } }
        public int pixelDragThreshold { get { return m_DragThreshold; } set { m_DragThreshold = value; } }
        public GameObject firstSelectedGameObject { get { return m_FirstSelected; } set { m_FirstSelected = value; } }
        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        public bool alreadySelecting { get { return m_SelectionGuard; } }

        private BaseEventData baseEventDataCache
        {
            get
            {
                if (m_DummyData == null)
                    m_DummyData = new BaseEventData(this);
                return m_DummyData;
            }
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected == m_CurrentSelected)
            {
                m_SelectionGuard = false;
                return;
            }
            UIDispatch.Execute<IDeselectHandler>(m_CurrentSelected, h => h.OnDeselect(pointer));
            m_CurrentSelected = selected;
            UIDispatch.Execute<ISelectHandler>(m_CurrentSelected, h => h.OnSelect(pointer));
            m_SelectionGuard = false;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, baseEventDataCache);
        }

        // Screen points are not ray-cast against the UI here, so the pointer is never reported over a UI object.
        public bool IsPointerOverGameObject()
        {
            return IsPointerOverGameObject(-1);
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            // Every pointer id gives false here, while Unity answers from the input module's last
            // raycast for that pointer.
            return false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!m_EventSystems.Contains(this))
                m_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            m_EventSystems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (m_FirstSelected != null && m_CurrentSelected == null)
                SetSelectedGameObject(m_FirstSelected);
        }

        public override string ToString()
        {
            return "<b>Selected:</b>" + currentSelectedGameObject;
        }
    }
}
