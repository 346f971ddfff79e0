/*
 * Popup that mirrors the view model's timer text each frame and sends the player to the minimap
 * scene when its play button is pressed.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Minimap
{
    public class MinimapMetaTimeRunningOutPopup : ClosePopup
    {
        #region Inspector Variables
        [SerializeField]
        Button m_playButton;

        [SerializeField]
        Text m_timeRemainingText;
        #endregion

        IMinimapMetaViewModel ViewModel { get; set; }

        public void Init(IMinimapMetaViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        void Update()
        {
            if (m_timeRemainingText != null && ViewModel != null)
            {
                m_timeRemainingText.text = ViewModel.TimerString;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_playButton)
            {
                m_playButton.onClick.AddListener(HandlePlayButtonClick);
            }
        }

        /// <summary>
        /// Dereferences ViewModel directly, so Init must run before the button can be clicked.
        /// </summary>
        void HandlePlayButtonClick()
        {
            ViewModel.GoToMinimapScene();
        }
    }
}
