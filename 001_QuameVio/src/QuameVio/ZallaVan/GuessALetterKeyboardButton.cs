/*
 * Keyboard button that carries two overlay objects, marking a letter as correct or incorrect.
 */
using UnityEngine;

namespace QuameVio.ZallaVan {
    public class GuessALetterKeyboardButton : ZallaVanKeyboardButton {
        [SerializeField]
        private GameObject m_correctOverlay;
        [SerializeField]
        private GameObject m_incorrectOverlay;

        /// <summary>
        /// The flags are independent, so both overlays can be shown or hidden at once.
        /// </summary>
        public void SetOverlay(bool correctOverlayActive, bool incorrectOverlayActive) {
            m_correctOverlay.SetActive(correctOverlayActive);
            m_incorrectOverlay.SetActive(incorrectOverlayActive);
        }
    }
}
