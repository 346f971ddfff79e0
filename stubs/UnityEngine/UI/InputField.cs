// Stand-in for UnityEngine.UI.InputField (Unity UI): text setter validates and raises onValueChanged; ending the edit (DeactivateInputField) raises onEndEdit. No on-screen keyboard.
using System;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType
        {
            Standard = 0,
            Autocorrected = 1,
            IntegerNumber = 2,
            DecimalNumber = 3,
            Alphanumeric = 4,
            Name = 5,
            EmailAddress = 6,
            Password = 7,
            Pin = 8,
            Custom = 9
        }

        public enum LineType
        {
            SingleLine = 0,
            MultiLineSubmit = 1,
            MultiLineNewline = 2
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] protected string m_Text = string.Empty;

        [NonSerialized] private bool m_AllowInput;

        protected InputField() { }

        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        /// <summary>
        /// Only stores the value here; Unity also applies the type's line type, character
        /// validation and keyboard settings.
        /// </summary>
        public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; } }
        public LineType lineType { get { return m_LineType; } set { m_LineType = value; } }
        public bool multiLine { get { return m_LineType != LineType.SingleLine; } }
        public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = Math.Max(0, value); }
        }

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public bool isFocused { get { return m_AllowInput; } }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        private void SetText(string value, bool sendCallback)
        {
            if (m_Text == value)
                return;
            if (value == null)
                value = "";
            value = value.Replace("\0", string.Empty);
            if (m_LineType == LineType.SingleLine)
                value = value.Replace("\n", "").Replace("\t", "");
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (m_CharacterLimit > 0 && sb.Length >= m_CharacterLimit)
                    break;
                if (IsValidChar(sb, c))
                    sb.Append(c);
            }
            string result = sb.ToString();
            if (m_Text == result)
                return;
            m_Text = result;
            UpdateLabel();
            if (sendCallback && m_OnValueChanged != null)
                m_OnValueChanged.Invoke(m_Text);
        }

        private bool IsValidChar(StringBuilder sb, char c)
        {
            switch (m_ContentType)
            {
                case ContentType.IntegerNumber:
                case ContentType.Pin:
                    // Alphanumeric here accepts any Unicode letter or digit, while Unity's accepts
                    // only ASCII letters and digits.
                    return char.IsDigit(c) || (c == '-' && sb.Length == 0 && m_ContentType == ContentType.IntegerNumber);
                case ContentType.DecimalNumber:
                    if (char.IsDigit(c))
                        return true;
                    if (c == '-')
                        return sb.Length == 0;
                    return c == '.' && sb.ToString().IndexOf('.') < 0;
                case ContentType.Alphanumeric:
                    return char.IsLetterOrDigit(c);
                // Name and EmailAddress fall through to accept any character here; Unity validates
                // both.
                default:
                    return true;
            }
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin
                    ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder != null)
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
                return;
            // Focus is immediate here; Unity defers activation to its next update and opens the
            // on-screen keyboard.
            m_AllowInput = true;
        }

        public void DeactivateInputField()
        {
            if (!m_AllowInput)
                return;
            m_AllowInput = false;
            if (m_OnEndEdit != null)
                m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (eventData.button == PointerEventData.InputButton.Left)
                ActivateInputField();
        }

        /// <summary>
        /// Empty here; Unity's InputField activates the field on click.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
                return;
            if (!isFocused)
                ActivateInputField();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
