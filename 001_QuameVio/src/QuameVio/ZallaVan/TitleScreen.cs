/*
 * Runs the title screen: Init, called by TitleScreenInitializer, starts title music and a delayed
 * chant, sets the HUD by social login state and subscribes to buttons, social initialization and
 * constants loading. Once social initialization ends, a session kept from a previous run starts a
 * login whose result swaps the visible buttons or opens a connection-failed popup. The
 * facebookDone flag gates which buttons UpdateText shows, and Update calls it every frame, handles
 * Escape and forces one play click when a notification is waiting. Play starts level 0 for a
 * player with no completed level and opens the world map otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
    public class TitleScreen : MonoBehaviour
    {
        /// <summary>
        /// Seconds before the chant plays, counted with scaled frame time in PlayChant.
        /// </summary>
        [SerializeField]
        float chantDelay = 3f;


        private PopupService popupService;
        private SaveService saveService;
        private ISocialService socialService;

        [SerializeField]
        private AudioClip titleScreenBgm;

        [SerializeField]
        private AudioClip wheelOfFortuneChant;

        [SerializeField]
        private Button littlePlayButton;
        [SerializeField]
        private Button bigPlayButton;
        [SerializeField]
        private Button facebookButton;
        [SerializeField]
        private Button debugButton;
        [SerializeField]
        private Text m_debugButtonText;
        [SerializeField]
        private Text m_notNowButton;
        [SerializeField]
        private Text m_playButton;
        [SerializeField]
        private CanvasGroup hudCanvasGroup;


        /// <summary>
        /// True once the social state is settled with no login pending; until then UpdateText keeps
        /// the login and play buttons hidden.
        /// </summary>
        bool facebookDone;
        /// <summary>
        /// Keeps the notification-launch play from being forced more than once.
        /// </summary>
        private bool hasForcedPlay = false;
        public virtual void Init(PopupService popupService, SaveService p_saveService, ISocialService socialService)
        {
            this.popupService = popupService;
            this.saveService = p_saveService;
            this.socialService = socialService;

            if (titleScreenBgm)
            {
                AudioManager.instance.PlayBackgroundMusic(titleScreenBgm);
            }

            // Start delayed sfx
            StartCoroutine(PlayChant(chantDelay));

            // With no active login the HUD starts non-interactive until social initialization is
            // handled; when already logged in, the login and small play buttons are hidden because
            // UpdateText uses the big play button in that state.
            if (!socialService.isLoggedIn)
            {
                hudCanvasGroup.interactable = false;
            }
            else
            {
                facebookButton.gameObject.SetActive(false);
                littlePlayButton.gameObject.SetActive(false);
            }

            // If initialization has already finished, the handler runs now; otherwise the
            // InitializedEvent subscription made in Bind delivers it.
            if (socialService.isInitialized)
            {
                OnFacebookInitDone();
            }

            debugButton.gameObject.SetActive(false);

            Bind();

            Sony.Analytics.SwrveNamedEvent("MainMenu_open", null);
            Sony.Analytics.Basic_Event("mainMenu_open");
            Sony.Analytics.Load_Track(Sony.LoadType.LAUNCH_TITLE, Time.realtimeSinceStartup);
        }
        /// <summary>
        /// Adds Time.deltaTime one frame at a time, so the wait follows the game's time scale and
        /// does not advance while it is zero; a missing clip still waits but plays nothing.
        /// </summary>
        IEnumerator PlayChant(float delay)
        {
            float elapsedTime = 0f;

            while (elapsedTime < delay)
            {
                yield return null;
                elapsedTime += Time.deltaTime;
            }

            if (wheelOfFortuneChant)
            {
                AudioManager.instance.PlaySoundEffect(wheelOfFortuneChant);
            }
        }

        private void OnDestroy()
        {
            Unbind();
        }

        private void Bind()
        {
            littlePlayButton.onClick.AddListener(OnPlayButtonClicked);
            bigPlayButton.onClick.AddListener(OnPlayButtonClicked);
            facebookButton.onClick.AddListener(OnFacebookButtonClicked);
            debugButton.onClick.AddListener(OnDebugButtonClicked);

            socialService.InitializedEvent += OnFacebookInitDone;
            GameConstants.ConstantsLoadedEvent += UpdateText;

        }

        private void Unbind()
        {
            littlePlayButton.onClick.RemoveListener(OnPlayButtonClicked);
            bigPlayButton.onClick.RemoveListener(OnPlayButtonClicked);
            facebookButton.onClick.RemoveListener(OnFacebookButtonClicked);
            debugButton.onClick.RemoveListener(OnDebugButtonClicked);

            socialService.InitializedEvent -= OnFacebookInitDone;
            GameConstants.ConstantsLoadedEvent -= UpdateText;
        }

        /// <summary>
        /// Public entry that takes the same path as a play-button click; Update uses it for
        /// notification launches.
        /// </summary>
        public void ForcePlayClick()
        {
            OnPlayButtonClicked();
        }

        private void OnPlayButtonClicked()
        {

            // determine if first play
            bool isFirstPlay = (saveService.playerData.highestLevelCompletedIndex < 0);

            // log portal event
            Sony.Analytics.SwrveNamedEvent("Play_button", null);
            Sony.Analytics.Basic_Event("play_button");
            Sony.Analytics.LogPlayerInventory();

            // A highest completed index below 0 means no level has been completed, so the player
            // goes straight into the gameplay scene at level 0 in regular mode; the level settings
            // are stored before the scene is played.
            if (isFirstPlay)
            {
                BaseGameInitializer.SetLevelConfiguration("levelIndex", 0);
                BaseGameInitializer.SetLevelConfiguration("gameMode", GameMode.regular);
                QuameVio.Utilites.PerformanceCounter.StartTrackingLoadTime(Sony.LoadType.TITLE_GAME.ToString());
                BaseGameInitializer.PlayLevel(Scenes.Gameplay.Name);
            }
            else
            {
                // Load-time tracking is started with the load type matching the scene about to
                // load, here the world map.
                QuameVio.Utilites.PerformanceCounter.StartTrackingLoadTime(Sony.LoadType.TITLE_MAP.ToString());
                LoadingScreen.LoadLevel(Scenes.WorldMap.Name);
            }

        }

        /// <summary>
        /// The popup is fetched by name each time; the close path fetches it again and unsubscribes
        /// on that instance. The HUD stays non-interactive until the popup is confirmed.
        /// </summary>
        private void OpenConnectionFailedPopup()
        {
            ConfirmPopup popup = popupService.GetPopup<ConfirmPopup>("ConnectionFailedPopup");
            popup.ConfirmEvent += OnConnectionFailedPopupConfirmClicked;
            popupService.OpenPopup(popup);

            hudCanvasGroup.interactable = false;
        }

        private void OnConnectionFailedPopupConfirmClicked()
        {
            CloseConnectionFailedPopup();
        }

        private void CloseConnectionFailedPopup()
        {
            ConfirmPopup popup = popupService.GetPopup<ConfirmPopup>("ConnectionFailedPopup");
            popup.ConfirmEvent -= OnConnectionFailedPopupConfirmClicked;
            popupService.ClosePopup(popup);

            hudCanvasGroup.interactable = true;
        }
        /// <summary>
        /// Same pattern as the connection-failed popup, but the HUD's interactable state is left
        /// unchanged.
        /// </summary>
        private void OpenNoConnectionPopup()
        {
            ConfirmPopup popup = popupService.GetPopup<ConfirmPopup>("NoConnectionPopup");
            popup.ConfirmEvent += OnNoConnectionPopupConfirmClicked;
            popupService.OpenPopup(popup);
        }

        private void OnNoConnectionPopupConfirmClicked()
        {
            CloseNoConnectionPopup();
        }

        private void CloseNoConnectionPopup()
        {
            ConfirmPopup popup = popupService.GetPopup<ConfirmPopup>("NoConnectionPopup");
            popup.ConfirmEvent -= OnNoConnectionPopupConfirmClicked;
            popupService.ClosePopup(popup);
        }

        private void Update()
        {
            // Escape quits only while the HUD is interactable, so it is ignored while the HUD is
            // locked, such as while the connection-failed popup is open.
            if (Input.GetKeyUp(KeyCode.Escape) && hudCanvasGroup.interactable)
            {
                Application.Quit();
            }

            // Runs every frame as well as on ConstantsLoadedEvent, so button visibility follows
            // login state and facebookDone without separate calls.
            UpdateText();

            // check for push notification launch to enter play
            if(!hasForcedPlay && Sony.Notifications.IsNotificationWaiting)
            {
                // notifications affirmed
                Sony.Notifications.DidLaunchFromNotification = true;

                // force play
                hasForcedPlay = true;
                ForcePlayClick();
            }
        }

        /// <summary>
        /// Three outcomes: a login kept from a previous session starts a login attempt and leaves
        /// facebookDone false until OnLoginResult; no previous session, or an active login, sets
        /// facebookDone at once.
        /// </summary>
        private void OnFacebookInitDone()
        {
            if (!socialService.isLoggedIn)
            {
                if (socialService.isLoggedInFromLastSession)
                {
                    hudCanvasGroup.interactable = false;
                    facebookButton.gameObject.SetActive(false);
                    m_playButton.gameObject.SetActive(false);
                    socialService.Login("TitleScreen", OnLoginResult, false);
                }
                else
                {
                    facebookDone = true;
                }
                // Reached in both not-logged-in cases, so the HUD becomes interactable here even
                // while the login started above is still pending.
                hudCanvasGroup.interactable = true;
            }
            else
            {
                facebookDone = true;
            }
        }
        private void OnFacebookButtonClicked()
        {
            FacebookPopup.currentLocation = "titleScreen";
            FacebookPopup.OnFacebookButtonClicked();
        }
        /// <summary>
        /// Called by the social service with the login outcome; either way facebookDone ends true,
        /// so UpdateText starts showing the buttons.
        /// </summary>
        private void OnLoginResult(bool success)
        {
            hudCanvasGroup.interactable = true;
            if (success)
            {
                DebugLogger.Log("Login Success");
                facebookButton.gameObject.SetActive(false);
                m_playButton.gameObject.SetActive(false);
                // After a successful login, a current buddy named Stella is swapped out when the
                // save data has not unlocked Stella.
                if(!this.saveService.playerData.hasUnlockedStella && BuddyManager.currentBuddyName == "Stella")
                {
                    BuddyManager.SwapBuddy();
                }

            }
            else
            {
                DebugLogger.Log("Login Failed");
                facebookButton.gameObject.SetActive(true);
                // On failure the session is logged out and the connection-failed popup locks the
                // HUD again until it is confirmed.
                socialService.Logout("titleScreen");
                OpenConnectionFailedPopup();
            }

            facebookDone = true;
        }
        /// <summary>
        /// Logged out: the login and small play buttons appear once facebookDone is true, and the
        /// TITLE_SCREEN_PLAY_BUTTON constant picks the label, 0 for the not-now text and any other
        /// value for the play text. Logged in: only the big play button is shown, again once
        /// facebookDone is true.
        /// </summary>
        private void UpdateText()
        {
            if (!socialService.isLoggedIn)
            {
                facebookButton.gameObject.SetActive(facebookDone);
                littlePlayButton.gameObject.SetActive(facebookDone);
                if (GameConstants.ints["TITLE_SCREEN_PLAY_BUTTON"] == 0)
                {
                    m_notNowButton.gameObject.SetActive(true);
                    m_playButton.gameObject.SetActive(false);
                }
                else
                {
                    m_notNowButton.gameObject.SetActive(false);
                    m_playButton.gameObject.SetActive(true);
                }
            }
            else
            {
                facebookButton.gameObject.SetActive(false);
                bigPlayButton.gameObject.SetActive(facebookDone);
                littlePlayButton.gameObject.SetActive(false);
            }
        }
        private void OnDebugButtonClicked()
        {

        }
        /// <summary>
        /// Waits four seconds, then changes the debug button's label.
        /// </summary>
        private IEnumerator WaitThenUpdateText()
        {
            yield return new WaitForSeconds(4);
            m_debugButtonText.text = "Restart Recommended";
        }
    }
}
