/*
 * Keyboard for a guess-a-letter view whose extra job is showing the correct and incorrect overlays
 * on its letter buttons, either on every button or on one picked by index.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan {
    public class GuessALetterKeyboard : ZallaVanKeyboard {
        /// <summary>
        /// Buttons that are not GuessALetterKeyboardButton fail the cast and are skipped, so mixed
        /// button arrays are allowed.
        /// </summary>
        public void SetAllKeyboardButtonOverlay(bool correctOverlay, bool incorrectOverlay) {
            for (int i = 0; i < m_buttons.Length; i++) {
                GuessALetterKeyboardButton button = m_buttons[i] as GuessALetterKeyboardButton;
                if (button != null) {
                    button.SetOverlay(correctOverlay, incorrectOverlay);
                }
            }
        }

        /// <summary>
        /// Out-of-range indexes and buttons of another type are ignored, so nothing is thrown;
        /// index 0 is the first entry of m_buttons.
        /// </summary>
        public void SetKeyboardButtonOverlay(int buttonIndex, bool correctOverlay, bool incorrectOverlay) {
            if (buttonIndex < 0 || buttonIndex >= m_buttons.Length) {
                return;
            }

            GuessALetterKeyboardButton button = m_buttons[buttonIndex] as GuessALetterKeyboardButton;
            if (button == null) {
                return;
            }

            button.SetOverlay(correctOverlay, incorrectOverlay);
        }
    }
}
