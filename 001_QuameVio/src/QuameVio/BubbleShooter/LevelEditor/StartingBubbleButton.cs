/*
 * A clickable colour picker that cycles through the colour masks it has icons for. It shows one
 * icon and a name for the active mask and raises ColorChangedEvent when the mask changes. Awake
 * builds the cycle list from the icon dictionary's keys and selects RANDOM. Left clicks step
 * forward and right clicks step back, both wrapping around, and every step goes through the
 * activeColorMask setter.
 */
using System.Collections.Generic;
using UI = UnityEngine.UI;
using FullInspector;
using UnityEngine.EventSystems;
using System;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class StartingBubbleButton : BaseBehavior, IPointerClickHandler
    {
        public Dictionary<BubbleColorMask, UnityEngine.GameObject> icons = null;
        public UI.Text colorName;

        public event System.Action<BubbleColorMask> ColorChangedEvent;

        BubbleColorMask m_activeColorMask;
        public BubbleColorMask activeColorMask
        {
            get
            {
                return m_activeColorMask;
            }
            set
            {
                var prev = m_activeColorMask;
                m_activeColorMask = value;

                // The work below runs only on a change; assigning the current mask again does
                // nothing.
                if (prev != m_activeColorMask)
                {
                    if (ColorChangedEvent != null)
                    {
                        ColorChangedEvent(m_activeColorMask);
                    }

                    if (activeIcon != null)
                    {
                        activeIcon.SetActive(false);
                    }
                    // The dictionary indexer throws if the new mask has no icon, so every mask
                    // that can be assigned needs an entry in icons.
                    activeIcon = icons[activeColorMask];
                    activeIcon.SetActive(true);
                    // NONE is shown as "RANDOM"; other masks show their enum name in upper case.
                    colorName.text = m_activeColorMask == BubbleColorMask.NONE ? "RANDOM" : m_activeColorMask.ToString().ToUpper();

                    var index = 0;
                    // activeIndex is set to the mask's position in the sequence Enum.GetValues
                    // returns. If no value matches, it keeps its previous value.
                    foreach (var colorMask in Enum.GetValues(typeof(BubbleColorMask)))
                    {
                        if ((BubbleColorMask)colorMask == m_activeColorMask)
                        {
                            activeIndex = index;
                        }

                        index++;
                    }
                }
            }
        }

        UnityEngine.GameObject activeIcon;

        List<BubbleColorMask> colors;
        int activeIndex = 0;

        protected override void Awake()
        {
            base.Awake();
            colors = new List<BubbleColorMask>();

            // The cycle order is the order in which the dictionary yields its keys.
            foreach (var key in icons.Keys)
            {
                colors.Add(key);
            }

            activeColorMask = BubbleColorMask.RANDOM;
        }

        void OnLeftClick(PointerEventData eventData)
        {
            activeIndex++;

            // Wraps forward; for example, with 4 colours, index 3 becomes 0.
            if (activeIndex >= colors.Count)
            {
                activeIndex = 0;
            }

            activeColorMask = colors[activeIndex];
        }

        void OnRightClick(PointerEventData eventData)
        {
            activeIndex--;

            // Wraps backward; for example, with 4 colours, index 0 becomes 3.
            if (activeIndex < 0)
            {
                activeIndex = colors.Count - 1;
            }

            activeColorMask = colors[activeIndex];
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            switch (eventData.button)
            {
                case PointerEventData.InputButton.Left:
                    OnLeftClick(eventData);
                    break;
                case PointerEventData.InputButton.Right:
                    OnRightClick(eventData);
                    break;
            }
        }
    }
}
