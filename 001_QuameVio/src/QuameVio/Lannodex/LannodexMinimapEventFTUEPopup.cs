/*
 * First-time popup for a minimap event that adds a play button and localized header and blurb text
 * to ClosePopup. The play button is wired to OnPlayClicked only while the popup is enabled, and
 * clicks are forwarded to the PlayEvent listeners. The text is filled each time the intro starts,
 * from the event that MinimapEventManager reports as active.
 */
using UnityEngine;
using QuameVio.BubbleShooter;
using UnityEngine.UI;
using QuameVio.Minimap;
using QuameVio.Frameworks.Localization;
using System;

namespace QuameVio.Lannodex
{
    public class LannodexMinimapEventFTUEPopup : ClosePopup
    {
        [SerializeField]
        private Button m_playButton;

        [SerializeField]
        private Text m_headerText;

        [SerializeField]
        private Text m_eventBlurbText;

        /// <summary>
        /// A second listener triggers an error log yet is still added, so both run when play is
        /// clicked.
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

        private event Action m_playEvent;

        protected override void OnEnable()
        {
            base.OnEnable();

            if (m_playButton)
                m_playButton.onClick.AddListener(OnPlayClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (m_playButton)
                m_playButton.onClick.RemoveListener(OnPlayClicked);
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();


            // The text is read fresh on each intro, so a changed active event shows its own header
            // and blurb; with no event, the labels keep their previous text.
            MinimapEventData data = MinimapEventManager.Instance.GetActiveEvent();

            if (data == null)
            {
                LogIt.Error(this, "How is the minimap event data null. This should never happen. This popup should not be displayed if there is no data");
                return;
            }

            if (m_headerText)
            {
                m_headerText.text = Localization.GetText(data.header_id);
            }

            if(m_eventBlurbText)
            {
                m_eventBlurbText.text = Localization.GetText(data.eventFtueBlurb_id);
            }

        }

        private void OnPlayClicked()
        {
            if (m_playEvent != null)
            {
                m_playEvent();
            }
        }
    }
}
