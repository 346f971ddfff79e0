/*
 * Toggles between left and right whenever the control is clicked with the left or right mouse
 * button. It mirrors its image horizontally to match and raises DirectionChangedEvent when the
 * direction flips.
 */
using UI = UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class LeftRightButton : MonoBehaviour, IPointerClickHandler
    {

        public UI.Image image;

        public event System.Action<bool> DirectionChangedEvent;

        bool m_isRight;
        public bool isRight
        {
            get
            {
                return m_isRight;
            }
            set
            {
                bool prev = m_isRight;
                m_isRight = value;

                // The event fires only on a change, yet the mirroring below is reapplied on every
                // assignment.
                if (prev != m_isRight && DirectionChangedEvent != null)
                {
                    DirectionChangedEvent(m_isRight);
                }

                // Keeps the scale's magnitude and sets only its sign; for example, an x of 2
                // becomes -2 for left and 2 for right.
                float scalex = m_isRight ? 1f : -1f;
                image.rectTransform.localScale = new Vector3(Mathf.Abs(image.rectTransform.localScale.x) * scalex, image.rectTransform.localScale.y, image.rectTransform.localScale.z);
            }
        }

        void OnLeftClick(PointerEventData eventData)
        {
            isRight = !isRight;
        }

        void OnRightClick(PointerEventData eventData)
        {
            isRight = !isRight;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Both mouse buttons toggle the direction the same way; any other button is ignored.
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
