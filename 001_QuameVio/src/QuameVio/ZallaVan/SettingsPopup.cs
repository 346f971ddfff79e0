/*
 * Drives the settings popup. It mirrors sound, music and buddy choices into toggles, wires each
 * assigned button and toggle to a handler in OnEnable and unwires it in OnDisable, and turns user
 * input into public events and PlayerPrefs writes. OnIntroStart refreshes what depends on outside
 * state each time the popup opens: the social login wording, the pet animator, the id label and
 * the incentive amount. Analytics events are sent only after the public initialized flag has been
 * set from outside, so toggle changes made before that are not reported.
 */
namespace QuameVio.ZallaVan
{
    using System;
    using QuameVio.Frameworks.Localization;
    using UnityEngine;
    using UnityEngine.UI;
    using QuameVio.BubbleShooter;

    public class SettingsPopup : ClosePopup
    {
        [SerializeField]private Toggle sfxToggle;
        [SerializeField]private Toggle bgmToggle;
        [SerializeField]private Animator petAnimator;
        [SerializeField] private Toggle catToggle;
        [SerializeField] private Toggle dogToggle;
        [SerializeField]private Button aboutButton;
        [SerializeField]private Button sendLivesButton;
        [SerializeField]private Button facebookButton;
        [SerializeField]private Button debugButton;
        [SerializeField]private Button PlayerIDButton;
        [SerializeField] private Text PlayerIDLabel;
        [SerializeField] private Text m_facebookIncentiveText;

        /// <summary>
        /// Chooses what the id label shows: true means the bundle version, false means the social
        /// or device id.
        /// </summary>
        private bool PlayerID;
        public bool initialized = false;

        public event Action AboutClickEvent;
        public event Action SendLivesClickEvent;
        public event Action FacebookClickEvent;

        public event Action<bool> SfxToggleEvent;
        public event Action<bool> BgmToggleEvent;
        public event Action<bool> BuddyToggleEvent;

        public TextWithFieldLocalizer facebookButtonTextLocalizer;
        public GameObject facebookIncentive;
        public Button notificationToggle;

        public bool isStellaUnlocked = false;

        /// <summary>
        /// This field is static, so one lookup result is shared by every settings popup. If no such
        /// service exists in the loaded scenes, the field stays null and the search runs again on
        /// the next access.
        /// </summary>
        static MBZallaVanSocialService m_socialService;
        static MBZallaVanSocialService socialService
        {
            get
            {
                if(m_socialService == null)
                {
                    m_socialService = FindObjectOfType<MBZallaVanSocialService>();
                }

                return m_socialService;
            }
        }

        public void SetSfxToggleValue(bool value)
        {
            sfxToggle.isOn = value;
        }

        public void SetBgmToggleValue(bool value)
        {
            bgmToggle.isOn = value;
        }

        /// <summary>
        /// Keeps dog and cat mutually exclusive: true turns dog on and cat off, and false does the
        /// reverse.
        /// </summary>
        public void SetBuddyToggle(bool value)
        {
            dogToggle.isOn = value;
            catToggle.isOn = !value;
        }

        /// <summary>
        /// Each listener added here is removed in OnDisable, so enabling the popup again does not
        /// stack duplicate callbacks.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            sfxToggle.onValueChanged.AddListener(OnSfxToggleChanged);
            bgmToggle.onValueChanged.AddListener(OnBgmToggleChanged);

            if (notificationToggle){
                notificationToggle.onClick.AddListener(OnNotificationToggleChanged);
            }

            if(facebookButton)
            {
                facebookButton.onClick.AddListener(OnFacebookClicked);
            }

            if(aboutButton)
            {
                aboutButton.onClick.AddListener(OnAboutButtonClicked);
            }

            if(sendLivesButton)
            {
                sendLivesButton.onClick.AddListener(OnSendLivesButtonClicked);
            }

            if(catToggle)
            {
                catToggle.onValueChanged.AddListener(OnCatToggleChanged);
            }
            if(dogToggle)
            {
                dogToggle.onValueChanged.AddListener(OnDogToggleChanged);
            }

            if(PlayerIDButton)
            {

                PlayerIDButton.onClick.AddListener(OnPlayerIDClicked);

            }

            // The debug button is destroyed whenever the popup is enabled, so players never see
            // it. On later enables the destroyed object compares equal to null and this step is
            // skipped.
            if(debugButton != null)
            {
                Destroy(debugButton.gameObject);
            }
        }

        protected override void OnIntroStart()
        {

            base.OnIntroStart ();

             // The button wording and the incentive depend on login state. Logged in shows the
             // logged-in text and hides the incentive; logged out shows the logged-out text and
             // the incentive.
             if(facebookButtonTextLocalizer)
             {
                 if(socialService.isLoggedIn)
                 {
                     facebookButtonTextLocalizer.id = "Settings Popup - Facebook Button Logged In";
                     facebookButtonTextLocalizer.PushRefresh();
                     facebookIncentive.SetActive(false);
                 }
                 else
                 {
                     facebookButtonTextLocalizer.id = "Settings Popup - Facebook Button Logged Out";
                     facebookButtonTextLocalizer.PushRefresh();
                     facebookIncentive.SetActive(true);
                 }
             }

            if (petAnimator)
            {
                petAnimator.SetBool("Unlocked", isStellaUnlocked);
            }

            // Set to true so that the flip in OnPlayerIDClicked turns it to false. Each opening
            // therefore starts by showing the social id, or the device id when no social id is
            // saved.
            PlayerID = true;
            OnPlayerIDClicked();

            // The reward amount comes from a constants table. When the table or the key is
            // missing, the label keeps whatever text it already had.
            if(m_facebookIncentiveText != null && GameConstants.ints != null)
            {
                int tempReward;
                if(GameConstants.ints.TryGetValue("FACEBOOK_INCENTIVE_REWARD", out tempReward))
                {
                    m_facebookIncentiveText.text = tempReward.ToString();
                }
            }
        }

        protected override void OnDisable()
        {
            if(sfxToggle)
            {
                sfxToggle.onValueChanged.RemoveListener(OnSfxToggleChanged);
            }
            if(bgmToggle)
            {
                bgmToggle.onValueChanged.RemoveListener(OnBgmToggleChanged);
            }
            if(aboutButton)
            {
                aboutButton.onClick.RemoveListener(OnAboutButtonClicked);
            }
            if(sendLivesButton)
            {
                sendLivesButton.onClick.RemoveListener(OnSendLivesButtonClicked);
            }
            if(facebookButton)
            {
                facebookButton.onClick.RemoveListener(OnFacebookClicked);
            }
            if (notificationToggle)
            {
                notificationToggle.onClick.RemoveListener(OnNotificationToggleChanged);
            }
            if(catToggle)
            {
                catToggle.onValueChanged.RemoveListener(OnCatToggleChanged);
            }
            if(dogToggle)
            {
                dogToggle.onValueChanged.RemoveListener(OnDogToggleChanged);
            }
            if(PlayerIDButton)
            {
                PlayerIDButton.onClick.RemoveListener(OnPlayerIDClicked);
            }

            base.OnDisable();
        }

        /// <summary>
        /// Each click flips between two views. One is the bundle version, with "_T" appended for
        /// tester accounts. The other is the player's social id, falling back to the device
        /// identifier when that id is null or empty.
        /// </summary>
        protected void OnPlayerIDClicked()
        {
            PlayerID = !PlayerID;

            if(PlayerID)
            {
                if(SaveService.instance.playerData.isTester)
                {
                    PlayerIDLabel.UpdateText(CurrentBundleVersion.version + "_T");
                }
                else
                {
                    PlayerIDLabel.UpdateText(CurrentBundleVersion.version);
                }
            }
            else
            {
                if(String.IsNullOrEmpty(SaveService.instance.playerData.facebookid))
                {
                    PlayerIDLabel.UpdateText(SystemInfo.deviceUniqueIdentifier);
                }
                else
                {
                    PlayerIDLabel.UpdateText(SaveService.instance.playerData.facebookid);
                }
            }

        }

        protected virtual void OnNotificationToggleChanged()
        {
        }

        protected virtual void OnSfxToggleChanged(bool isOn)
        {
            if(initialized)
                Sony.Analytics.Basic_Event("settings_sfx_btn");

            // The value is stored inverted: switching sound on writes 0 and switching it off
            // writes 1, so code reading this key must treat 0 as enabled.
            PlayerPrefs.SetInt("sfxToggle", isOn ? 0 : 1);

            if(SfxToggleEvent != null)
            {
                SfxToggleEvent(isOn);
            }
        }

        protected virtual void OnBgmToggleChanged(bool isOn)
        {
            if(initialized)
                Sony.Analytics.Basic_Event("settings_bgm_btn");

            // Uses the same inverted encoding as the sound key: on writes 0 and off writes 1.
            PlayerPrefs.SetInt("bgmToggle", isOn ? 0 : 1);

            if(BgmToggleEvent != null)
            {
                BgmToggleEvent(isOn);
            }
        }

        /// <summary>
        /// Turning cat on means a buddy value of false, that is, dog off. SetBuddyToggle then flips
        /// the dog toggle, and the dog handler runs with the same buddy value. The exchange stops
        /// once both toggles already hold the values being set, because setting a toggle to its
        /// current value raises no event.
        /// </summary>
        protected virtual void OnCatToggleChanged(bool isOn)
        {
            if(BuddyToggleEvent != null)
            {
                BuddyToggleEvent(!isOn);
            }

            SetBuddyToggle(!isOn);
        }

        /// <summary>
        /// Mirrors the cat handler: here the dog toggle's state is used directly as the buddy
        /// value.
        /// </summary>
        protected virtual void OnDogToggleChanged(bool isOn)
        {
            if(BuddyToggleEvent != null)
            {
                BuddyToggleEvent(isOn);
            }

            SetBuddyToggle(isOn);
        }

        protected virtual void OnAboutButtonClicked()
        {
            if(initialized)
                Sony.Analytics.Basic_Event("settings_about_btn");

            if(AboutClickEvent != null)
            {
                AboutClickEvent();
            }
        }

        /// <summary>
        /// Unlike the other click handlers, this one sends no analytics event.
        /// </summary>
        private void OnSendLivesButtonClicked()
        {
            if(SendLivesClickEvent != null)
            {
                SendLivesClickEvent();
            }
        }

        protected virtual void OnFacebookClicked()
        {
            if(initialized)
                Sony.Analytics.Basic_Event("settings_fb_btn");

            if(FacebookClickEvent != null)
            {
                FacebookClickEvent();
            }
        }
    }
}
