/*
 * Popup that shows the view model's timer text every frame and, when its play button is clicked,
 * asks the view model to open the minimap scene. Init must supply the view model; without it, the
 * timer shows empty text and clicks only log an error.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Minimap
{
    public class MinimapMetaFtuePopup : ClosePopup
    {
        /// <summary>
        /// Logs when a listener is added while one is already attached, but still adds it.
        /// </summary>
        public event Action PlayEvent
        {
            add
            {
                if (m_playEvent != null)
                {
                    Debug.LogError("Why are we attaching multiple listeners to " + name + "'s CloseEvent?");
                }
                m_playEvent += value;
            }
            remove
            {
                m_playEvent -= value;
            }
        }
        [SerializeField]
        Button m_playButton;

        [SerializeField]
        Text m_timeRemainingText;

        event Action m_playEvent;

        /// <summary>
        /// The click listener is added on enable and removed on disable, so showing and hiding the
        /// popup repeatedly does not stack handlers.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_playButton)
            {
                m_playButton.onClick.AddListener(OnPlayClicked);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (m_playButton)
            {
                m_playButton.onClick.RemoveListener(OnPlayClicked);
            }
        }

        void Update()
        {
            UpdateTimeRemaining();
        }

        void UpdateTimeRemaining()
        {
            // Logs an error every frame while the text field is unassigned.
            if (m_timeRemainingText == null)
            {
                LogIt.Error(this, "null m_timeRemainingText");
                return;
            }

            this.m_timeRemainingText.text = ViewModel == null ? string.Empty : ViewModel.TimerString;
        }

        IMinimapMetaViewModel ViewModel { get; set; }

        public void Init(IMinimapMetaViewModel viewModel)
        {
            this.ViewModel = viewModel;
        }

        void OnPlayClicked()
        {
            if (ViewModel == null)
            {
                LogIt.Error(this, "null ViewModel");
                return;
            }
            ViewModel.GoToMinimapScene();
        }
    }
}
