/*
 * One row in the send-hearts list. It shows a friend's name and picture, keeps the SocialUserData
 * given to Init, and forwards clicks on its toggle as ToggleClickedEvent, carrying the toggle's
 * isOn value at that moment. Toggled reads the toggle directly, so the selection lives only in the
 * toggle.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
    public class SendHeartsPlayer : MonoBehaviour
    {
        public event Action<bool> ToggleClickedEvent;

        [SerializeField] private ToggleButton _toggle = null;
        [SerializeField] private Text _name = null;
        [SerializeField] private RawImage _profilePicture = null;

        public bool Toggled { get { return _toggle.isOn; } }
        public SocialUserData SocialUserData { get; private set; }

        private void OnEnable()
        {
            _toggle.ClickEvent += OnClickToggle;
        }

        private void OnDisable()
        {
            _toggle.ClickEvent -= OnClickToggle;
        }

        public void Init(SocialUserData socialUserData)
        {
            SocialUserData = socialUserData;
            _name.text = socialUserData.name;
        }

        public void SetProfilePicture(Texture2D profilePicture)
        {
            _profilePicture.texture = profilePicture;
        }

        private void OnClickToggle()
        {
            if (ToggleClickedEvent != null)
            {
                ToggleClickedEvent(_toggle.isOn);
            }
        }

        public void SetToggle(bool selected)
        {
            _toggle.isOn = selected;
        }
    }
}
