/*
 * Keyboard button that carries a character set in the inspector, read by ZallaVanKeyboard to match
 * keys.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan {
    public class ZallaVanKeyboardButton : Button {
        [SerializeField]
        private char m_character;
        /// <summary>
        /// Read-only, so the character can only be set through the serialized field.
        /// </summary>
        public char character {
            get {
                return m_character;
            }
        }
    }
}
