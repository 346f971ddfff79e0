/*
 * Event-completed popup that adds a share button and an intro sound to ClosePopup. The button is
 * hooked to OnShareClicked only while the popup is enabled. That handler forwards each click to
 * the listeners added to ShareEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using System;
using QuameVio;
using QuameVio.ZallaVan;

namespace QuameVio.Lannodex
{
    public class LannodexMinimapEventCompletedPopup : ClosePopup
    {
        [SerializeField] private Button m_shareButton;
        [SerializeField] private AudioClip m_popupIntroSfx;

        /// <summary>
        /// Adding a second listener logs an error but still subscribes it, so both would run on a
        /// share click.
        /// </summary>
        public event Action ShareEvent
        {
            add
            {
                if (m_shareEvent != null)
                {
                    Debug.LogError("Why are we attaching multiple listeners to " + name + "'s ShareEvent?");
                }
                m_shareEvent += value;
            }

            remove
            {
                m_shareEvent -= value;
            }
        }

        private event Action m_shareEvent;

        protected override void OnEnable()
        {
            base.OnEnable();

            if (m_shareButton)
                m_shareButton.onClick.AddListener(OnShareClicked);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (m_shareButton)
                m_shareButton.onClick.RemoveListener(OnShareClicked);
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            if (m_popupIntroSfx)
            {
                AudioManager.instance.PlaySoundEffect(m_popupIntroSfx);
            }
        }

        private void OnShareClicked()
        {
            // With no subscriber, a click does nothing.
            if(m_shareEvent != null)
            {
                m_shareEvent();
            }
        }
    }
}
