/*
 * Shows a letter bubble's glyph: the letter is stored as given and shown upper-cased in a UI Text,
 * the letter object can be hidden, and the wrong-letter flag is only stored here.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
    public class LetterBubbleArt : MonoBehaviour {

        [SerializeField] private Text letterText;
        [SerializeField] private GameObject letterObject;

        private string m_letter;
        public string letter {
            get {
                return m_letter;
            }
            set {
                // The raw value is kept as given; a null value is stored first and then throws on
                // ToUpper.
                m_letter = value;
                letterText.text = value.ToUpper();
            }
        }

        private bool m_isWrongLetter;
        public bool isWrongLetter
        {
            get
            {
                return m_isWrongLetter;
            }
            set
            {
                m_isWrongLetter = value;
            }
        }
        private bool m_hideLetter;
        public bool HideLetter
        {
            get
            {
                return m_hideLetter;
            }
            set
            {
                m_hideLetter = value;
                letterObject.SetActive(!m_hideLetter);
            }
        }
    }
}
