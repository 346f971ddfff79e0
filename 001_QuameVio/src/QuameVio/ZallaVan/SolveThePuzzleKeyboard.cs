/*
 * Extends the letter keyboard with backspace, solve and optional cancel buttons, turning their
 * clicks into C# events that SolveThePuzzle subscribes to. Listeners are attached in OnEnable and
 * removed in OnDisable, so clicks are only forwarded while the keyboard is enabled. Each enable
 * cycle adds one listener per button.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan {
	public class SolveThePuzzleKeyboard : ZallaVanKeyboard {
        // Public events and delegates ==============================================

        public event Action BackspaceButtonClickEvent;
        public event Action SolveButtonClickEvent;
        public event Action CancelButtonClickEvent;


        [SerializeField]
        private Button m_backspaceButton;
        [SerializeField]
        private Button m_solveButton;
        [SerializeField]
        private Button m_cancelButton;

        /// <summary>
        /// The base call runs first so the inherited keyboard setup is in place. The cancel button
        /// is optional, which is why only it is null-checked.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            m_backspaceButton.onClick.AddListener(OnBackspaceButtonClick);
            m_solveButton.onClick.AddListener(OnSolveButtonClick);
            if (m_cancelButton != null) {
                m_cancelButton.onClick.AddListener(OnCancelButtonClick);
            }
        }

        /// <summary>
        /// Mirrors OnEnable so re-enabling the keyboard does not stack duplicate listeners.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            m_backspaceButton.onClick.RemoveListener(OnBackspaceButtonClick);
            m_solveButton.onClick.RemoveListener(OnSolveButtonClick);
            if (m_cancelButton != null) {
                m_cancelButton.onClick.RemoveListener(OnCancelButtonClick);
            }
        }

        /// <summary>
        /// Passing true hides the cancel button and false shows it, the inverse of SetActive.
        /// </summary>
        public void HideCancelButton(bool hide) {
            m_cancelButton.gameObject.SetActive(!hide);
        }

        public void SetSolveButtonInteractable(bool buttonInteractable) {
			m_solveButton.interactable = buttonInteractable;
		}

        public void SetBackspaceButtonInteractable(bool buttonInteractable) {
            m_backspaceButton.interactable = buttonInteractable;
        }
		
		/// <summary>
		/// Each forwarder raises its event only when something is subscribed, so clicks with no
		/// listener are dropped.
		/// </summary>
		private void OnBackspaceButtonClick()
        {
            if (BackspaceButtonClickEvent != null) {
                BackspaceButtonClickEvent.Invoke();
            }
        }
		
		private void OnCancelButtonClick() {
            if (CancelButtonClickEvent != null) {
                CancelButtonClickEvent.Invoke();
            }
        }
		
		private void OnSolveButtonClick() {
            if (SolveButtonClickEvent != null) {
                SolveButtonClickEvent.Invoke();
            }
        }
	}
}
