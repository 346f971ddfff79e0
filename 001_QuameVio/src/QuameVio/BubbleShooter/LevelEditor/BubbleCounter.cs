/*
 * Keeps an integer shown in an input field in step with the plus and minus buttons and with typed
 * text. ValueChanged is raised whenever the number actually changes. All three inputs go through
 * the value setter, which rewrites the field text on every assignment.
 */
using UI = UnityEngine.UI;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class BubbleCounter : UnityEngine.MonoBehaviour
    {
        public UI.InputField valueInputField = null;

        public UI.Button plusButton = null;
        public UI.Button minusButton = null;

        public event System.Action<int> ValueChanged;

        [UnityEngine.SerializeField]
        int m_value = 0;

        public int value
        {
            get
            {
                return m_value;
            }
            set
            {
                var prev = m_value;
                m_value = value;

                // The event fires only on a change, but the text below is rewritten every time.
                // This lets callers restore the field by assigning the current value.
                if (prev != m_value && ValueChanged != null)
                {
                    ValueChanged(m_value);
                }

                valueInputField.text = m_value.ToString();
            }
        }

        void Awake()
        {
            // Shows the serialized starting value without raising ValueChanged.
            valueInputField.text = m_value.ToString();
        }

        void OnEnable()
        {
            plusButton.onClick.AddListener(OnPlusButtonClicked);
            minusButton.onClick.AddListener(OnMinusButtonClicked);
            valueInputField.onEndEdit.AddListener(OnCountInputEditEnded);
        }

        void OnDisable()
        {
            // These checks use Unity's object test, so a component already destroyed during
            // teardown is skipped.
            if (plusButton)
            {
                plusButton.onClick.RemoveListener(OnPlusButtonClicked);
            }

            if (minusButton)
            {
                minusButton.onClick.RemoveListener(OnMinusButtonClicked);
            }

            if (valueInputField)
            {
                valueInputField.onEndEdit.RemoveListener(OnCountInputEditEnded);
            }
        }

        void OnPlusButtonClicked()
        {
            // No bounds are applied here, so the minus button can take the value below zero.
            this.value++;
        }

        void OnMinusButtonClicked()
        {
            this.value--;
        }

        void OnCountInputEditEnded(string text)
        {
            int value;

            if (int.TryParse(text, out value))
            {
                this.value = value;
            }
            else
            {
                // Assigning the stored value back raises no event but rewrites the text; for
                // example, with value 5 and typed "abc", the field goes back to showing "5".
                this.value = m_value;
            }
        }
    }
}
