/*
 * Runs a pause menu that labels the current level, hides its extra buttons each time it is
 * enabled, and raises QuitEvent when the quit button is clicked. The quit listener is added in
 * OnEnable and removed in OnDisable.
 */
using UnityEngine;

using UnityEngine.UI;

using System;

namespace QuameVio.ZallaVan
{
    public class PausePopup : SettingsPopup
	{
		#region events
	    public event Action QuitEvent;
		#endregion event

		#region Inspector Variables
#pragma warning disable 649
        [SerializeField] private Button quitButton;
        [SerializeField] private Button winLevel;
        [SerializeField] private Button forceConsonantSpin;
        [SerializeField] private Button forceVowelSpin;
        [SerializeField] private Button forceWildcardSpin;
        [SerializeField] private Text levelText;
#pragma warning restore 649
		#endregion // Inspector

		#region private members
        private int m_levelIndex;
		#endregion // private members

		#region Properties
        public int levelIndex
        {
            get { return m_levelIndex; }
            set
            {
                m_levelIndex = value;
                // The label is optional; when it is set, the number is 1-based, so index 0 shows
                // "Level 1".
                if (levelText)
                {
                    levelText.text = "Level " + (m_levelIndex + 1);
                }
            }
        }
		#endregion properties

		#region Unity
        protected override void OnEnable()
        {
            base.OnEnable();
            // The listener is added without a check, so quitButton has to be assigned in the
            // Inspector.
            quitButton.onClick.AddListener(OnQuitButtonClicked);

            // Always remove the button, State machine will reveal it
            if (winLevel)
            {
                winLevel.gameObject.SetActive(false);
            }

            // The three force-spin buttons are likewise hidden on every enable when they are
            // assigned.
            if (forceConsonantSpin)
            {
                forceConsonantSpin.gameObject.SetActive(false);
            }

            if (forceVowelSpin)
            {
                forceVowelSpin.gameObject.SetActive(false);
            }

            if (forceWildcardSpin)
			{
                forceWildcardSpin.gameObject.SetActive(false);
			}

        }

        protected override void OnDisable()
        {
            if (quitButton)
            {
                quitButton.onClick.RemoveListener(OnQuitButtonClicked);
            }

            base.OnDisable();
        }
        #endregion Unity

        #region event handlers
        /// <summary>
        /// Subclasses may override this; the base version only raises QuitEvent when it has
        /// listeners.
        /// </summary>
        protected virtual void OnQuitButtonClicked()
        {
            if (QuitEvent != null)
            {
                QuitEvent();
            }
        }
        #endregion
    }
}
