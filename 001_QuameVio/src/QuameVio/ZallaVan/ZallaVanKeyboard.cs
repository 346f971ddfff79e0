/*
 * Letter keyboard that can enable or disable keys by character or all at once, used by the puzzle
 * keyboards above.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
    public class ZallaVanKeyboard : MultiButtonPopup
    {
        /// <summary>
        /// Changes every button whose character matches, and skips buttons that are not
        /// ZallaVanKeyboardButton.
        /// </summary>
        public void SetLetterButtonInteractible(char buttonChar, bool buttonInteractable)
        {
            // Duplicate characters are allowed; every button holding the character is changed.
            for (int i = 0; i < m_buttons.Length; i++) 
            {
                ZallaVanKeyboardButton button = m_buttons[i] as ZallaVanKeyboardButton;
                if (button != null && button.character == buttonChar) {
                    button.interactable = buttonInteractable;
                }
            }
        }

        /// <summary>
        /// Changes every entry in m_buttons, including buttons that are not ZallaVanKeyboardButton,
        /// unlike the per-letter method.
        /// </summary>
        public void SetAllLetterButtonsInteractable(bool buttonsInteractable)
        {
            for (int i = 0; i < m_buttons.Length; i++) 
            {
                m_buttons[i].interactable = buttonsInteractable;
            }
        }
    }
}
