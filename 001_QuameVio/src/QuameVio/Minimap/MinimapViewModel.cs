#define DEBUGMODELACCESS
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Sony;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using QuameVio.Utilites;
using QuameVio.Windowing;
using QuameVio.ZallaVan;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.CustomExtensions;
using Object = UnityEngine.Object;
using Random = System.Random;

namespace QuameVio.Minimap
{
    public class MinimapViewModel : MonoViewModel, IMinimapViewModel, INotifyPropertyChanged
    {

        [SerializeField]
        private Animator m_bgAnimator;

        [SerializeField] private HeartReplenishTimer m_heartTimer;

        [SerializeField] private InviteFriendsController m_inviteFriendsController;

        [SerializeField] protected Text m_numMessagesText;

        [SerializeField] protected Image m_numMessagesBackgroundImage;

        [SerializeField] private TreasureHuntItemDatabase m_treasureHuntItemDatabase;

        [SerializeField] private MinimapView m_view;

        [SerializeField] private float m_prizePopupDelay = 1.5f;

        [SerializeField] private float m_buttonAnimationsDelay = 1f;

        [SerializeField] private float m_introAnimationDelay = 1.5f;

        private bool m_congratsDone = false;

        [SerializeField] private PopupService m_popupService;

        [SerializeField] private MBZallaVanSocialService m_socialService;

        [SerializeField] private SaveService m_saveService;

        [SerializeField] private ZALLAVANPurchaseService m_zallavanPurchaseService;

        [SerializeField] private AnimatorPopup m_connectingPopup;

        [SerializeField] private StarChestHudIcon m_starChestHudIcon;

        private readonly IGiftingService m_giftingService = new SonyGiftingService();

        private Texture2D m_playerPictureBackingField;

        private bool m_eventEnded;

        #region Bindables

        public Texture2D PlayerPicture
        {
            get { return m_playerPictureBackingField; }
           set
            {
                SetProperty(ref m_playerPictureBackingField, value);
            }
        }

        public String CoinCount
        {
            get { return Localization.ConvertInt(Model.CoinCount); }
        }
        
        public bool HasFullLives
        {
            get { return Model.LifeCount >= Model.MaxLives; }
            
        }
        
        public bool HasUnlimitedLives
        {
            get {
                return UnlimitedLivesChecker.IsRunning && UnlimitedLivesChecker.Instance.HasUnlimitedLives;
            }
        }

        public int LifeCount
        {
            get { return Model.LifeCount; }
        }

        public string TimeUntilNextHeart
        {
            get
            {
                if (UnlimitedLivesChecker.IsRunning && UnlimitedLivesChecker.Instance.HasUnlimitedLives)
                {
                    return UnlimitedLivesChecker.Instance.TimeLeft.ToColonSeparatedString();
                }                
                return m_heartTimer.timeSpanLeft.ToColonSeparatedString();                
            }
        }

        public string TimeRemaining
        {
            get
            {
                if (!m_eventEnded && MinimapEventManager.timeRemaining != null && MinimapEventManager.timeRemaining.Value.TotalSeconds > 0)
                {
                    return MinimapEventManager.TimeRemainingText;
                }
                return "00:00:00";
            }

        }
        #endregion

        #region Button Events

        public void OpenLevel(int levelNumber)
        {
             StartCoroutine(OpenLevelRoutine(levelNumber));
        }

        private bool m_openLevelRoutineIsRunning = false;

        private IEnumerator OpenLevelRoutine(int levelNumber)
        {
            if (m_openLevelRoutineIsRunning)
            {
                yield break;
            }

            m_openLevelRoutineIsRunning = true;

            if (!IsUserAllowedToPlayLevel(levelNumber))
            {
                m_openLevelRoutineIsRunning = false;
                yield break;
            }

            if (Model != null && Model.HeartsRemaining <= 0)
            {
                OpenBuyHeartsPopup();
                m_openLevelRoutineIsRunning = false;
                yield break;
            }

            LevelInfoPopup levelInfoPopup = m_popupService.GetPopup<LevelInfoPopup>("LevelInfoPopup");
            levelInfoPopup.levelIndex = levelNumber - 1;

            bool confirmed = false;
            bool closed = false; // Now using multiple exit conditions.

            // Get event data from the Minimap Event Manager.
            MinimapEventData currentEvent = MinimapEventManager.Instance.GetActiveEvent();

            System.Action<int> playAction = (int levelIndex) => { confirmed = true; };
            System.Action closeAction = () => { closed = true; };
            levelInfoPopup.CancelEvent += closeAction;
            levelInfoPopup.PlayEvent += playAction;
            levelInfoPopup.FacebookClickEvent += HandleLevelInfoFacebookClicked;
            m_inviteFriendsController.Init(m_socialService);
            levelInfoPopup.inviteFriendsController = m_inviteFriendsController;
            levelInfoPopup.socialService = m_socialService;
            levelInfoPopup.BoosterStatusChangeEvent += HandleBoosterStatusChangeEvent;
            levelInfoPopup.RequestPurchaseEvent += HandleRequestPurchaseEvent;
            levelInfoPopup.RequestReturnPurchaseEvent += HandleRequestReturnPurchaseEvent;
            levelInfoPopup.stars = GetEarnedStarCountForLevelNumber(levelNumber);
            levelInfoPopup.SetType(LevelInfoPopup.LevelType.Minimap);
            levelInfoPopup.MinimapEndTime = currentEvent.parsedEndTime;

            m_popupService.OpenPopup(levelInfoPopup);
            
            LogIt.Garth(this, "Attempting to open the level info popup.");
            

            // Another wait block that checks if the popup has been confirmed or closed.
            while (confirmed == false && closed == false)
            {
                yield return null;
            }

            levelInfoPopup.CancelEvent -= closeAction;
            levelInfoPopup.PlayEvent -= playAction;
            levelInfoPopup.FacebookClickEvent -= HandleLevelInfoFacebookClicked;
            levelInfoPopup.socialService = m_socialService;
            levelInfoPopup.BoosterStatusChangeEvent -= HandleBoosterStatusChangeEvent;
            levelInfoPopup.RequestPurchaseEvent -= HandleRequestPurchaseEvent;
            levelInfoPopup.RequestReturnPurchaseEvent -= HandleRequestReturnPurchaseEvent;
            m_popupService.ClosePopup(levelInfoPopup);


            if (confirmed)
            {
                string levelToLoad = currentEvent.levelsFileList[levelNumber - 1];
                Model.PlayLevel(levelToLoad, levelNumber);
            }

            m_openLevelRoutineIsRunning = false;
        }

        private void HandleRequestReturnPurchaseEvent(TrackedBoosterType booster)
        {
            int boosterCost = booster.GetBoosterCost();
            string boosterName = booster.GetBoosterInternalName();
            int quantityPurchased = booster.GetPurchaseQuantity();

            Sony.Analytics.Basic_Event("booster_return_purchase_button_" + boosterName);
            m_saveService.playerData.freeCoinsReceived += boosterCost;
            m_saveService.playerData.ModifyTrackedBoosterQuantity(booster, -quantityPurchased);
            m_saveService.Save();
        }

        private void HandleBoosterStatusChangeEvent(TrackedBoosterType booster, bool isOn)
        {
            switch (booster)
            {
                case TrackedBoosterType.Pregame_MegaSpin:
                    BaseGameInitializer.SetLevelConfiguration("preGameBoosterActive_MegaSpin", isOn);
                    break;
                case TrackedBoosterType.Pregame_PlusBubbles:
                    BaseGameInitializer.SetLevelConfiguration("preGameBoosterActive_PlusBubbles", isOn);
                    break;
                case TrackedBoosterType.Pregame_SpellCheck:
                    BaseGameInitializer.SetLevelConfiguration("preGameBoosterActive_SpellCheck", isOn);
                    break;
            }
        }

        private void HandleRequestPurchaseEvent(TrackedBoosterType booster)
        {

            int boosterCost = booster.GetBoosterCost();
            string boosterName = booster.GetBoosterInternalName();
            int quantityPurchased = booster.GetPurchaseQuantity();

            Sony.Analytics.Basic_Event("booster_purchase_button");

            if (m_saveService.playerData.GetCoins() >= boosterCost)
            {
                Sony.Analytics.Basic_Event("booster_purchase_completed");
                m_saveService.playerData.SpendCoins(boosterCost, "Buy Booster " + boosterName, CoinEffector.BUY_BOOSTER);
                m_saveService.playerData.ModifyTrackedBoosterQuantity(booster, quantityPurchased);
                m_saveService.Save();
                LevelInfoPopup popup = m_popupService.GetPopup<LevelInfoPopup>("LevelInfoPopup");

                popup.ForceUpdate(booster);
            }
            else
            {
                Sony.Analytics.Basic_Event("booster_purchase_failed");
                OpenCurrencyStorePopup();
            }

        }

        private void OpenBuyHeartsPopup()
        {
                BuyHeartsPopup popup = m_popupService.GetPopup<BuyHeartsPopup>("BuyHeartsPopup");
                popup.ConfirmEvent += OnBuyHeartsPopupConfirmClicked;
                popup.CancelEvent += OnBuyHeartsPopupCancelClicked;
                popup.OnAskFriendsButtonClicked += OnBuyHeartsAskFriendsClicked;
                popup.currentLives = m_saveService.playerData.life;
                popup.timeLeftOnHeart = m_heartTimer.timeLeftInSecs;
                m_popupService.OpenPopup(popup);
        }

        private void OnBuyHeartsPopupConfirmClicked()
        {
            int heartCost = GameConstants.ints["HEART_COST"];
            Sony.Analytics.Basic_Event("life_purchase_button");
            if (m_saveService.playerData.GetCoins() >= heartCost)
            {
                Sony.Analytics.Basic_Event("life_purchase_completed");
                m_saveService.playerData.SpendCoins(heartCost, "Buy Hearts", CoinEffector.BUY_LIVES);
                m_saveService.playerData.life = GameConstants.ints["HEART_LIMIT"];
                m_saveService.Save();
                CloseBuyHeartsPopup();
            }
            else
            {
                Sony.Analytics.Basic_Event("life_purchase_failed");
                OpenCurrencyStorePopup();
            }
        }

        private void OnBuyHeartsPopupCancelClicked()
        {
            CloseBuyHeartsPopup();
        }

        private void OnBuyHeartsAskFriendsClicked()
        {
            Sony.Analytics.Basic_Event("life_askFriends_button");
            if (m_socialService.isLoggedIn == false)
            {
                CloseBuyHeartsPopup();
                FacebookPopup.Open("mapAskFriendsForHeart");
            }
            else
            {
                PrepareAskFriendsPopup();
            }
        }

        private void PrepareAskFriendsPopup()
        {
            m_connectingPopup.isOn = true;
            m_giftingService.SetUserId(m_socialService.userId);

            Action<bool, GiftRequest[]> wrappedCallback = (isSuccessful, giftRequests) =>
            {
                m_connectingPopup.isOn = false;

                if (isSuccessful)
                {
                    List<string> sendableFriends = new List<string>(m_socialService.GetFriends());
                    OpenAskFriendsPopup(sendableFriends.ToArray());
                }
                else
                {
                    OpenAskFriendsPopup(null);
                }
            };

            m_giftingService.GetSentGiftRequests(wrappedCallback);
        }

        private void OpenAskFriendsPopup(string[] sendableFriends)
        {
            SendOrRequestLivesPopup popup = m_popupService.GetPopup<SendOrRequestLivesPopup>("AskForLivesPopup");
            popup.socialService = m_socialService;
            popup.friendIds = sendableFriends;
            popup.CloseEvent += OnAskFriendsCancelClicked;
            popup.SentEvent += OnAskFriendsSendClicked;
            m_popupService.OpenPopup(popup);
        }

        private void OnAskFriendsCancelClicked()
        {
            CloseAskFriendsPopup();
        }

        private void OnAskFriendsSendClicked(string[] selectedUserIds)
        {
            foreach (string userId in selectedUserIds)
            {
                m_giftingService.SendGiftRequest(userId, null);

                // For swrve events
                List<string> swrveIds = m_socialService.GetFriendData(userId).swrveids;
                for (int i = 0; i < swrveIds.Count; i++)
                {
                    TransactionalNotifications.Send_HeartRequested(
                        swrveIds[i],
                        m_socialService.GetName(string.Empty));
                }
            }

            CloseAskFriendsPopup();
        }

        private void CloseAskFriendsPopup()
        {
            SendOrRequestLivesPopup popup = m_popupService.GetPopup<SendOrRequestLivesPopup>("AskForLivesPopup");
            popup.CloseEvent -= OnAskFriendsCancelClicked;
            popup.SentEvent -= OnAskFriendsSendClicked;
            m_popupService.ClosePopup(popup);
        }

        private void OpenConnectionFailedPopup()
        {
            ConfirmPopup popup = m_popupService.GetPopup<ConfirmPopup>("ConnectionFailedPopup");
            popup.ConfirmEvent += OnConnectionFailedPopupConfirmClicked;
            m_popupService.OpenPopup(popup);
        }

        private void OnConnectionFailedPopupConfirmClicked()
        {
            CloseConnectionFailedPopup();
        }

        private void CloseConnectionFailedPopup()
        {
            ConfirmPopup popup = m_popupService.GetPopup<ConfirmPopup>("ConnectionFailedPopup");
            popup.ConfirmEvent -= OnConnectionFailedPopupConfirmClicked;
            m_popupService.ClosePopup(popup);
        }

        private void CloseBuyHeartsPopup()
        {
            BuyHeartsPopup popup = m_popupService.GetPopup<BuyHeartsPopup>("BuyHeartsPopup");
            popup.ConfirmEvent -= OnBuyHeartsPopupConfirmClicked;
            popup.CancelEvent -= OnBuyHeartsPopupCancelClicked;
            popup.OnAskFriendsButtonClicked -= OnBuyHeartsAskFriendsClicked;
            m_popupService.ClosePopup(popup);
        }

        private static GenericRewardJSONList s_prize;
        private static string s_prizeEventId;

        // The event's prize, rolled once per event (kept across visits of the scene), so that the
        // prize window shows what is granted.
        private GenericRewardJSONList Prize
        {
            get
            {
                MinimapEventData activeEvent = MinimapEventManager.Instance.GetActiveEvent();
                string eventId = activeEvent == null ? null : activeEvent.ID;
                if (s_prize == null || s_prizeEventId != eventId)
                {
                    s_prize = GenericRewardJSONList.PerformRandomRoll(GameConstants.customizedRewards["CRUISE_REWARD_CUSTOMIZABLE"], true);
                    s_prizeEventId = eventId;
                }
                return s_prize;
            }
        }

        public string[] PrizeStrings
        {
            get
            {
                GenericRewardJSONList list = Prize;
                GenericRewardGiftInfo[] rewards = GenericRewardJSONList.ToArrayList(list).ToArray();

                if (rewards == null || rewards.Length == 0)
                {
                    Debug.LogError("MutliRewardPopup::Init() called with invalid rewards.  Giving them 1 coin.");
                    rewards = new GenericRewardGiftInfo[] { GenericRewardGiftInfo.GetInstance(GenericRewardType.COINS, 1) };
                }

                rewards = GenericRewardManager.CombineRewards(rewards);
                string[] returnedArray = rewards.ToRewardStrings();
                return returnedArray;
            }
        }

        public bool LeavingMinimapScene { get; private set; }

        public void OnMoreLivesButtonClicked()
        {
            Sony.Analytics.SwrveNamedEvent("HeartReload_button", null);
            Sony.Analytics.Basic_Event("lives_btn");

            if (!UnlimitedLivesChecker.Instance.HasUnlimitedLives)
            {
                OpenBuyHeartsPopup();
            }
            else
            {
                OpenUnlimitedHeartsPopup();
            }
        }


        public int GetEarnedStarCountForLevelNumber(int levelNumberNotIndex)
        {
            // Pass in the level number like 1, 2, 3, etc.

            int stars = 0;

            if (Model != null && Model.LevelResults != null)
            {
                var cruiseResultsList = Model.LevelResults;

                for (int i = 0; i < cruiseResultsList.Length; i++)
                {
                    if (cruiseResultsList[i] == null)
                    {
                        continue;
                    }

                    if (cruiseResultsList[i].levelIndex == levelNumberNotIndex - 1)
                    {
                        stars = cruiseResultsList[i].stars;
                        break;
                    }
                }
            }

            return stars;
            
        }

        public void ShowSettings()
        {
            SettingsPopup popup = m_popupService.GetPopup<SettingsPopup>("SettingsPopup");

            popup.SetSfxToggleValue(AudioManager.instance.sfxVolume == 0);
            popup.SetBgmToggleValue(AudioManager.instance.bgmVolume == 0);
            popup.SetBuddyToggle(BuddyManager.currentBuddyName == "Thunder");
            popup.isStellaUnlocked = m_saveService.playerData.hasUnlockedStella;
            popup.SfxToggleEvent += OnSettingsPopupSfxToggled;
            popup.BgmToggleEvent += OnSettingsPopupBgmToggled;
            popup.BuddyToggleEvent += OnSettingsPopupBuddyToggled;
            popup.CloseEvent += OnSettingsPopupCloseClicked;
            popup.AboutClickEvent += OnSettingsPopupAboutClicked;
            popup.FacebookClickEvent += OnSettingsPopupFacebookClicked;
            popup.SendLivesClickEvent += OnSettingsPopupSendLivesClicked;

            if (m_socialService.isLoggedIn == true)
            {
                popup.facebookButtonTextLocalizer.id = "Settings Popup - Facebook Button Logged In";
            }
            else
            {
                popup.facebookButtonTextLocalizer.id = "Settings Popup - Facebook Button Logged Out";
            }

            m_popupService.OpenPopup(popup);
            SonyUtility.DelayBySeconds(0.25f, () =>
            {

                popup.initialized = true;
            });
        }

        public void ShowInbox()
        {
            if (m_socialService.isLoggedIn == true)
            {
                PrepareOpenInboxPopup();
            }
            else
            {
                FacebookPopup.Open("InboxButton");
            }
        }

        private void PrepareOpenInboxPopup()
        {
            m_connectingPopup.isOn = true;
            m_giftingService.SetUserId(m_socialService.userId);

            bool isGetGiftsDone = false;
            bool isGetGiftRequestsDone = false;
            Gift[] gifts = null;
            GiftRequest[] giftRequests = null;

            Action onFetchingDataDone = () =>
            {
                m_connectingPopup.isOn = false;
                OpenInboxPopup(gifts, giftRequests);
            };

            Action<bool, Gift[]> tempGetGiftsCallback = (isSuccessful, gs) =>
            {
                isGetGiftsDone = true;
                gifts = gs;
                if (isGetGiftsDone && isGetGiftRequestsDone)
                {
                    onFetchingDataDone.Invoke();
                }
            };

            Action<bool, GiftRequest[]> tempGetGiftRequestsCallback = (isSuccessful, gs) =>
            {
                isGetGiftRequestsDone = true;
                giftRequests = gs;
                if (isGetGiftsDone && isGetGiftRequestsDone)
                {
                    onFetchingDataDone.Invoke();
                }
            };

            m_giftingService.GetGifts(tempGetGiftsCallback);
            m_giftingService.GetGiftRequests(tempGetGiftRequestsCallback);
        }

        private void OpenInboxPopup(Gift[] gifts, GiftRequest[] giftRequests)
        {
            InboxPopup popup = m_popupService.GetPopup<InboxPopup>("InboxPopup");
            popup.gifts = gifts;
            popup.giftRequests = giftRequests;
            popup.socialService = m_socialService;
            popup.GiftingService = m_giftingService;
            popup.CloseEvent += OnInboxCloseClicked;
            popup.AcceptEvent += OnInboxAcceptClicked;
            m_popupService.OpenPopup(popup);
            Sony.Analytics.Basic_Event("opened_inbox");
        }

        private void OnInboxCloseClicked()
        {
            CloseInboxPopup();
        }

        private void OnInboxAcceptClicked(Gift[] acceptedGifts, GiftRequest[] acceptedGiftRequests)
        {
            ProcessMessages(acceptedGifts, acceptedGiftRequests);
            CloseInboxPopup();
        }

        private void ProcessMessages(Gift[] acceptedGifts, GiftRequest[] acceptedGiftRequests)
        {
            int originalHeartCount = m_saveService.playerData.life;

            // Add lives
            foreach (Gift gift in acceptedGifts)
            {
                if (m_saveService.playerData.life >= GameConstants.ints["HEART_LIMIT"] || UnlimitedLivesChecker.Instance.HasUnlimitedLives)
                    break;
                m_giftingService.DeleteGift(gift.id, null);
                m_saveService.playerData.life++;
            }

            // Send lives to the people who request it
            List<string> sendLivesList = new List<string>();
            foreach (GiftRequest giftRequest in acceptedGiftRequests)
            {
                sendLivesList.Add(giftRequest.senderId);
                m_giftingService.DeleteGiftRequest(giftRequest.id, null);
            }
            SendLives(sendLivesList.ToArray());

            // Save and update the inbox count, but only if there's a change in hearts
            if (originalHeartCount != m_saveService.playerData.life)
            {
                m_saveService.Save();
            }
            UpdateInboxUI();
        }

        public void SendLives(string[] userIds)
        {
            // Give heartsSent one day's time before being able to send lives again
            for (int i = 0; i < userIds.Length; i++)
            {
                bool shouldSendLife = false;

                if (!m_saveService.playerData.heartsSent.ContainsKey(userIds[i]))
                {
                    // Has not sent a life to this person ever
                    shouldSendLife = true;
                    m_saveService.playerData.heartsSent.Add(userIds[i], DateTimeOffset.Now.AddHours(24));
                }
                else if (m_saveService.playerData.heartsSent[userIds[i]] <= DateTimeOffset.Now)
                {
                    // Has sent a life to this person but the time has already passed
                    shouldSendLife = true;
                    m_saveService.playerData.heartsSent[userIds[i]] = DateTimeOffset.Now.AddHours(24);
                }

                if (shouldSendLife == true)
                {
                    MissionManager.Instance.ReportHeartsSent(1);
                    m_giftingService.SendGift(userIds[i], null);

                    // For swrve events
                    List<string> swrveIds = m_socialService.GetFriendData(userIds[i]).swrveids;
                    for (int j = 0; j < swrveIds.Count; j++)
                    {
                        TransactionalNotifications.Send_HeartSent(
                            swrveIds[j],
                            m_socialService.GetName(string.Empty));
                    }
                }
            }
        }

        private void CloseInboxPopup()
        {
            InboxPopup popup = m_popupService.GetPopup<InboxPopup>("InboxPopup");
            popup.CloseEvent -= OnInboxCloseClicked;
            popup.AcceptEvent -= OnInboxAcceptClicked;
            m_popupService.ClosePopup(popup);
        }

        private void OnSettingsPopupFacebookClicked()
        {
            if (InternetChecker.hasConnection == false && m_socialService.isLoggedIn == false)
            {
                OpenNoConnectionPopup();
            }
            else
            {
                SettingsPopup popup = m_popupService.activePopup as SettingsPopup;

                if (m_socialService.isLoggedIn == true)
                {
                    m_socialService.Logout("mapSettingsPopup");
                    popup.facebookButtonTextLocalizer.id = "Settings Popup - Facebook Button Logged Out";
                    LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
                }
                else
                {
                    CloseSettingsPopup();
                    FacebookPopup.currentLocation = "mapSettingsPopup";
                    FacebookPopup.OnFacebookButtonClicked();
                }
            }
        }

        private void OnSettingsPopupAboutClicked()
        {
            CloseSettingsPopup();
            OpenAboutPopup();
        }

        private void OnSettingsPopupCloseClicked()
        {
            CloseSettingsPopup();
        }

        private void OnSettingsPopupSfxToggled(bool isOn)
        {
            float volume = !isOn ? 1 : 0;
            AudioManager.instance.SetSoundEffectsVolume(volume);
            m_saveService.playerData.playerPrefs.isSfxOn = volume == 1;
            m_saveService.Save();
        }

        private void OnSettingsPopupBgmToggled(bool isOn)
        {
            float volume = !isOn ? 1 : 0;
            AudioManager.instance.SetBackgroundMusicVolume(!isOn ? 1 : 0);
            m_saveService.playerData.playerPrefs.isBgmOn = volume == 1;
            m_saveService.Save();
        }

        private void OnSettingsPopupBuddyToggled(bool isOn)
        {
            BuddyManager.SwapBuddy(isOn);

            // Just overwrite the savedata for isUsingStella so that it stays consistent across both
            // Thunder and Stella settings.
            m_saveService.playerData.playerPrefs.isUsingStella = BuddyManager.currentBuddyName == "Stella";
            m_saveService.Save();

            LoadingScreenSwapper loadingScreenSwapper = Object.FindObjectOfType<LoadingScreenSwapper>();
            if (loadingScreenSwapper != null)
            {
                loadingScreenSwapper.OnEnable();
            }
        }

        private void OnSettingsPopupSendLivesClicked()
        {
            CloseSettingsPopup();

            if (m_socialService.isLoggedIn == true)
            {
                PrepareSendLivesPopup();
            }
            else
            {
                FacebookPopup.Open("map_settings_sendHearts");
            }
        }

        private void CloseSettingsPopup()
        {
            SettingsPopup popup = m_popupService.activePopup as SettingsPopup;
            popup.SfxToggleEvent -= OnSettingsPopupSfxToggled;
            popup.BgmToggleEvent -= OnSettingsPopupBgmToggled;
            popup.CloseEvent -= OnSettingsPopupCloseClicked;
            popup.AboutClickEvent -= OnSettingsPopupAboutClicked;
            popup.FacebookClickEvent -= OnSettingsPopupFacebookClicked;
            popup.BuddyToggleEvent -= OnSettingsPopupBuddyToggled;
            popup.SendLivesClickEvent -= OnSettingsPopupSendLivesClicked;
            m_popupService.ClosePopup(popup);
        }

        private void PrepareSendLivesPopup()
        {
            m_connectingPopup.isOn = true;
            m_giftingService.SetUserId(m_socialService.userId);

            Action<bool, Gift[]> wrappedCallback = (isSuccessful, gifts) =>
            {
                m_connectingPopup.isOn = false;

                if (isSuccessful)
                {
                    List<string> sendableFriends = new List<string>(m_socialService.GetFriends());
                    OpenSendLivesPopup(sendableFriends.ToArray());
                }
                else
                {
                    OpenSendLivesPopup(null);
                }
            };

            m_giftingService.GetSentGifts(wrappedCallback);
        }

        private void OpenSendLivesPopup(string[] sendableFriends)
        {
            SendOrRequestLivesPopup popup = m_popupService.GetPopup<SendOrRequestLivesPopup>("SendLivesPopup");
            popup.socialService = m_socialService;
            popup.friendIds = sendableFriends;
            popup.CloseEvent += OnSendLivesCancelClicked;
            popup.SentEvent += OnSendLivesPopupSendClicked;
            m_popupService.OpenPopup(popup);
        }

        private void OnSendLivesCancelClicked()
        {
            CloseSendLivesPopup();
        }

        private void OnSendLivesPopupSendClicked(string[] selectedUserIds)
        {
            SendLives(selectedUserIds);
            CloseSendLivesPopup();
        }

        private void CloseSendLivesPopup()
        {
            SendOrRequestLivesPopup popup = m_popupService.GetPopup<SendOrRequestLivesPopup>("SendLivesPopup");
            popup.CloseEvent -= OnSendLivesCancelClicked;
            popup.SentEvent -= OnSendLivesPopupSendClicked;
            m_popupService.ClosePopup(popup);
        }

        private void OnDebugPopupClicked()
        {
            OpenDebugPopup();
        }

        private void OpenDebugPopup()
        {
            Debug.LogWarning("OPEN DEBUG");
            DebugPopup popup = m_popupService.GetPopup<DebugPopup>("DebugMenuPopup");
            popup.CloseEvent += OnDebugPopupCloseClicked;
            m_popupService.OpenPopup(popup);
        }

        private void OnDebugPopupCloseClicked()
        {
            CloseDebugPopup();
        }

        private void CloseDebugPopup()
        {
            DebugPopup popup = m_popupService.GetPopup<DebugPopup>("DebugMenuPopup");
            popup.CloseEvent -= OnDebugPopupCloseClicked;
            m_popupService.ClosePopup(popup);
        }

        private void OpenAboutPopup()
        {
            AboutPopup popup = m_popupService.GetPopup<AboutPopup>("AboutPopup");
            popup.CloseEvent += OnAboutPopupClosed;
            popup.PrivacyPolicyClickEvent += OnAboutPopupPrivacyPolicyClicked;
            popup.TermsOfServiceClickEvent += OnAboutPopupTermsOfServiceClicked;
            popup.SupportClickEvent += OnAboutPopupSupportClicked;
            m_popupService.OpenPopup(popup);
        }

        private void OnAboutPopupClosed()
        {
            CloseAboutPopup();
        }

        private void OnAboutPopupPrivacyPolicyClicked()
        {
            URLOpener.OpenURL("http://www.publisher.example/corp/privacy.html");
        }

        private void OnAboutPopupTermsOfServiceClicked()
        {
            URLOpener.OpenURL("http://www.publisher.example/corp/tos.html");
        }

        public void OnAboutPopupSupportClicked()
        {
            string subject = WWW.EscapeURL("Wheel of Fortune Puzzle Pop");
            subject = subject.Replace("+", "%20");

            // Find our Id string
            string userId = string.Empty;
            if (m_socialService.isLoggedIn)
            {
                userId = m_socialService.userId + " (Logged In)";
            }
            else if (!string.IsNullOrEmpty(m_saveService.playerData.facebookid))
            {
                userId = BaseSaveService<PlayerData>.activeUser + " (Not Logged In)";
            }
            else
            {
                userId = "(Not Logged In)";
            }

            string body = "Add any additional details of the issue here\n\n" +
                          "Device ID: " + SystemInfo.deviceUniqueIdentifier + "\n" +
                          "Facebook ID: " + userId + "\n" +
                          "Device Version: " + SystemInfo.deviceModel + "\n" +
                          "Client Version: " + CurrentBundleVersion.version + "\n" +
                          "OS: " + SystemInfo.operatingSystem;
            body = WWW.EscapeURL(body);
            body = body.Replace("+", "%20");

            var recepientEmail = "support@publisher.example";
            var uriString = "mailto:" + recepientEmail +
                            "?subject=" + subject +
                            "&body=" + body;

            URLOpener.OpenURL(uriString);
        }

        private void CloseAboutPopup()
        {
            AboutPopup popup = m_popupService.GetPopup<AboutPopup>("AboutPopup");
            popup.CloseEvent -= OnAboutPopupClosed;
            popup.PrivacyPolicyClickEvent -= OnAboutPopupPrivacyPolicyClicked;
            popup.TermsOfServiceClickEvent -= OnAboutPopupTermsOfServiceClicked;
            popup.SupportClickEvent -= OnAboutPopupSupportClicked;
            m_popupService.ClosePopup(popup);
        }

        private void OpenUnlimitedHeartsPopup()
        {
            ConfirmCancelPopup popup = m_popupService.GetPopup<ConfirmCancelPopup>("UnlimitedHeartsPopup");
            popup.ConfirmEvent += OnUnlimitedHeartsPopupConfirmClicked;
            popup.CancelEvent += OnUnlimitedHeartsPopupCancelClicked;
            m_popupService.OpenPopup(popup);
        }

        private void OnUnlimitedHeartsPopupConfirmClicked()
        {
            CloseUnlimitedHeartsPopup();
        }

        private void OnUnlimitedHeartsPopupCancelClicked()
        {
            CloseUnlimitedHeartsPopup();
        }

        private void CloseUnlimitedHeartsPopup()
        {
            ConfirmCancelPopup popup = m_popupService.GetPopup<ConfirmCancelPopup>("UnlimitedHeartsPopup");
            popup.ConfirmEvent -= OnUnlimitedHeartsPopupConfirmClicked;
            popup.CancelEvent -= OnUnlimitedHeartsPopupCancelClicked;
            m_popupService.ClosePopup(popup);
        }

        public void OpenCurrencyStorePopup()
        {
            if (m_zallavanPurchaseService == null || m_zallavanPurchaseService.isReady == false)
            {
                OpenPurchaseFailPopup();
            }
            else if (GameConstants.strings["STORE_LAYOUT_COHORT"].Equals("CONTROL"))
            {
                ExpandingStorePopup.purchaseService = m_zallavanPurchaseService;
                ExpandingStorePopup.Open();
            }
            else
            {
                TempCurrencyStorePopup.purchaseService = m_zallavanPurchaseService;
                TempCurrencyStorePopup.Open();
            }
        }

        public string LastLevelOutcome { get { return Model.LastLevelOutcome; } }

        private void OpenPurchaseFailPopup()
        {
            ConfirmPopup popup = m_popupService.GetPopup<ConfirmPopup>("PurchaseFailPopup");
            popup.ConfirmEvent += OnPurchaseFailPopupConfirmClicked;
            m_popupService.OpenPopup(popup);
        }

        private void OnPurchaseFailPopupConfirmClicked()
        {
            ClosePurchaseFailPopup();
        }

        private void ClosePurchaseFailPopup()
        {
            ConfirmPopup popup = m_popupService.GetPopup<ConfirmPopup>("PurchaseFailPopup");
            popup.ConfirmEvent -= OnPurchaseFailPopupConfirmClicked;
            m_popupService.ClosePopup(popup);
        }

        private void HandleLevelInfoFacebookClicked(LevelInfoPopup obj)
        {
            if (InternetChecker.hasConnection == false)
            {
                OpenNoConnectionPopup();
            }
            else
            {
                FacebookPopup.currentLocation = "minimap";
                FacebookPopup.OnFacebookButtonClicked();
            }
        }

        private void OpenNoConnectionPopup()
        {
            ConfirmPopup popup = m_popupService.GetPopup<ConfirmPopup>("NoConnectionPopup");
            popup.ConfirmEvent += OnNoConnectionPopupConfirmClicked;
            m_popupService.OpenPopup(popup);
        }

        private void OnNoConnectionPopupConfirmClicked()
        {
            CloseNoConnectionPopup();
        }

        private void CloseNoConnectionPopup()
        {
            ConfirmPopup popup = m_popupService.GetPopup<ConfirmPopup>("NoConnectionPopup");
            popup.ConfirmEvent -= OnNoConnectionPopupConfirmClicked;
            m_popupService.ClosePopup(popup);
        }

        #endregion

        public void LeaveMinimapScene()
        {
            LeavingMinimapScene = true;
            Model.LeaveMinimapScene();
        }


        private void Awake()
        {
            Model = new WheelMinimapModel(m_treasureHuntItemDatabase);
        }

        private void Start()
        {
            m_view.ViewModel = this;
            StartCoroutine(InitScene());
        }

        private IEnumerator InitScene()
        {
            m_congratsDone = false;
            if (!Model.HasVisitedMinimapScene)
            {
                Model.HasVisitedMinimapScene = true;
                // This timestamp does NOT currently change when we start or finish events. It simply assumes the player started in the map and then proceeds to the first level.
                Model.TimePlayerStartedEvent = ServerTime.GetCurrentServerDateTime();
                m_bgAnimator.SetInteger("Intro", 1);
                Sony.Analytics.CruiseShip_Event(CruiseShipEffector.STARTED, Model.ActiveEventId, 0);
                yield return new WaitForSeconds(m_introAnimationDelay);
            }

            m_bgAnimator.SetInteger("Intro", 2);
            StartCoroutine(DelayCongratsRoutine());

            GetPlayerProfilePic();

            // Reset the win/lose condition for the event service
            LannodexMinimapEventService.Instance.ResetLevelWinStatus();

            // Report Analytic load time.
            ReportLoadTimeAnalytics();

            StartCoroutine(UpdateInboxUILoop());
        }

        private float m_updateInboxUIFrequency = 60f;
        private bool m_updateInboxLoopIsRunning = false;
        private bool m_currentlyFetchingInbox = false;
        private float m_updateInboxUICooldown = 0f;

        private IEnumerator UpdateInboxUILoop()
        {
            if (m_socialService.isLoggedIn)
            {
                UpdateInboxUI();
            }

            if (!m_updateInboxLoopIsRunning)
            {
                m_updateInboxLoopIsRunning = true;

                while (this && gameObject)
                {
                    if (m_updateInboxUICooldown <= 0f &&
                        m_socialService.isLoggedIn &&
                        m_currentlyFetchingInbox == false &&
                        m_popupService.activePopup == null)
                    {
                        UpdateInboxUI();
                    }
                    if (m_socialService.isLoggedIn && m_currentlyFetchingInbox == false)
                    {
                        m_updateInboxUICooldown -= Time.deltaTime;
                    }
                    yield return null;
                }

                m_updateInboxLoopIsRunning = false;
            }
        }

        private void UpdateInboxUI()
        {
            m_updateInboxUICooldown = m_updateInboxUIFrequency;
            m_currentlyFetchingInbox = true;

            m_giftingService.SetUserId(m_socialService.userId);

            bool isGetGiftsDone = false;
            bool isGetGiftRequestsDone = false;
            Gift[] gifts = null;
            GiftRequest[] giftRequests = null;

            Action onFetchingDataDone = () =>
            {
                if (this == null || gameObject == null)
                {
                    return;
                }

                if (m_numMessagesText == null && m_numMessagesBackgroundImage == null)
                {
                    return;
                }

                int numGiftsAndGiftRequests = 0;
                if (gifts != null)
                {
                    numGiftsAndGiftRequests += gifts.Length;
                }

                if (giftRequests != null)
                {
                    numGiftsAndGiftRequests += giftRequests.Length;
                }

                if (m_numMessagesText != null && m_numMessagesText.gameObject != null)
                {
                    m_numMessagesText.text = numGiftsAndGiftRequests > 0 ? numGiftsAndGiftRequests.ToString() : string.Empty;
                }
                
                if (m_numMessagesBackgroundImage != null && m_numMessagesBackgroundImage.gameObject != null)
                {
                    m_numMessagesBackgroundImage.gameObject.SetActive(numGiftsAndGiftRequests > 0);
                }

                m_currentlyFetchingInbox = false;
            };

            Action<bool, Gift[]> tempGetGiftsCallback = (isSuccessful, gs) =>
            {
                isGetGiftsDone = true;
                gifts = gs;
                if (isGetGiftsDone && isGetGiftRequestsDone)
                {
                    onFetchingDataDone.Invoke();
                }
            };

            Action<bool, GiftRequest[]> tempGetGiftRequestsCallback = (isSuccessful, gs) =>
            {
                isGetGiftRequestsDone = true;
                giftRequests = gs;
                if (isGetGiftsDone && isGetGiftRequestsDone)
                {
                    onFetchingDataDone.Invoke();
                }
            };

            m_giftingService.GetGifts(tempGetGiftsCallback);
            m_giftingService.GetGiftRequests(tempGetGiftRequestsCallback);
        }

        private void ReportLoadTimeAnalytics()
        {
            LoadType? loadTypeThatFinished = null;
            int levelNumber = -1;

            if (PerformanceCounter.IsTrackingLoadTime(LoadType.MAP_CRUISE.ToString()))
            {
                loadTypeThatFinished = LoadType.MAP_CRUISE;
            }
            else if (PerformanceCounter.IsTrackingLoadTime(LoadType.GAME_CRUISE.ToString()))
            {
                loadTypeThatFinished = LoadType.GAME_CRUISE;

                levelNumber = BaseGameInitializer.GetLevelConfiguration<int>("levelIndex", -2) + 1; //0 based value converted to 1 based value
            }

            if (loadTypeThatFinished != null) //If this loadType was being tracked
            {
                PerformanceCounter.TrackLoadTimeResult result = PerformanceCounter.FinishTrackingLoadTime(loadTypeThatFinished.Value.ToString());
                Analytics.Load_Track(loadTypeThatFinished.Value, result.elapsedTime, levelNumber);
            }
        }

        private void GetPlayerProfilePic()
        {
            Action<Texture2D> setAction = pic => PlayerPicture = pic;
            Model.GetPlayerPicture(setAction);
        }

        private IEnumerator DelayCongratsRoutine()
        {
            yield return new WaitForSeconds(m_buttonAnimationsDelay);

            if (m_starChestHudIcon.ShouldFlyStars())
            {
                Transform OriginGameObject = this.GetComponent<MinimapView>().GetLevelNode();
                m_starChestHudIcon.FlyStars(OriginGameObject);
            }

            while (m_starChestHudIcon.flyingStars > 0)
            {
                yield return null;
            }

            if (m_starChestHudIcon.ShouldOpenChest())
            {
                m_starChestHudIcon.OpenStarChestRewardPopup();
            }

            while (m_starChestHudIcon.flyingStars > 0)
            {
                yield return null;
            }

            TriggerCongrats();
        }

        private void TriggerCongrats()
        {
            // If first time complete or they already won this prize, don't allow the prize popup

            if (!Model.RewardsGivenForActiveEvent && Model.LevelNumberCompleted == MinimapEventManager.numberOfLevels)
            {
                m_bgAnimator.SetTrigger("Win");
                StartCoroutine(OpenCollectPrizePopup());
            }
            else
            {
                m_congratsDone = true;
            }
        }

        private IEnumerator OpenCollectPrizePopup()
        {
            yield return new WaitForSeconds(m_prizePopupDelay);
            LannodexMinimapEventCollectPrizePopup minimapEventCollectPrizePopup = m_popupService.GetPopup<LannodexMinimapEventCollectPrizePopup>("LannodexMinimapEventCollectPrizePopup");
            if (minimapEventCollectPrizePopup != null)
            {
                minimapEventCollectPrizePopup.CloseEvent -= HandleCloseCollectPrizePopup;
                minimapEventCollectPrizePopup.CloseEvent += HandleCloseCollectPrizePopup;
                m_popupService.OpenPopup(minimapEventCollectPrizePopup);
            }
        }

        private void HandleCloseCollectPrizePopup()
        {
            LannodexMinimapEventCollectPrizePopup minimapEventCollectPrizePopup = m_popupService.GetPopup<LannodexMinimapEventCollectPrizePopup>("LannodexMinimapEventCollectPrizePopup");
            if (minimapEventCollectPrizePopup != null)
            {
                minimapEventCollectPrizePopup.CloseEvent -= HandleCloseCollectPrizePopup;
                m_popupService.ClosePopup(minimapEventCollectPrizePopup);
            }

            StartCoroutine(ShowRewardsAndUpdateInventory());
        }

        private IEnumerator ShowRewardsAndUpdateInventory()
        {
            GenericRewardJSONList reward = Prize;
            MultiRewardPopup popup = m_popupService.GetPopup<MultiRewardPopup>("MultiRewardPopup");
            popup.Init(GenericRewardJSONList.ToArrayList(reward).ToArray());

            Model.RewardsGivenForActiveEvent = true;

            // We are sending this event here because it is what gives the player the chest/trophy at the end of the event, causing us to flip to the next event.
            MinimapEventData activeEvent = MinimapEventManager.Instance.GetActiveEvent();
            if (activeEvent != null &&
                !string.IsNullOrEmpty(activeEvent.ID))
            {
                Sony.Analytics.CruiseShip_Event(CruiseShipEffector.REWARDED, activeEvent.ID, Model.LevelNumberCompleted);
                Model.RecordEventIdAsComplete(activeEvent.ID);
                LannodexMinimapEventService.Instance.CompleteEvent(Model.ActiveEventId);
                LeavingMinimapScene = true;
            }

            bool closed = false;
            Action closeAction = () =>
            {
                m_popupService.ClosePopup(popup);
                closed = true;
            };
            popup.ConfirmEvent += closeAction;

            m_popupService.OpenPopup(popup);

            // It would be nice to factor this wait into a special yield, but our closeAction is defined in here so it has access to the closed bool.
            while (!((this == null || gameObject == null) || closed))
            {
                yield return null;
            }

            popup.ConfirmEvent -= closeAction;

            while (popup != null && popup.isTransitioningOut == true)
            {
                yield return null;
            }


            LeaveMinimapScene();
            yield break;
        }

        private void OpenEventEndedPopup()
        {
            ClosePopup eventClosedPopup = m_popupService.GetPopup<ClosePopup>("MinimapMetaEventEnded");
            if (eventClosedPopup != null)
            {
                eventClosedPopup.CloseEvent -= LannodexMinimapEventEndedPopupOnCloseEvent;
                eventClosedPopup.CloseEvent += LannodexMinimapEventEndedPopupOnCloseEvent;
                m_popupService.OpenPopup(eventClosedPopup);
            }
        }

        private void LannodexMinimapEventEndedPopupOnCloseEvent()
        {
            Sony.Analytics.CruiseShip_Event(CruiseShipEffector.FAILED, Model.ActiveEventId, Model.LevelNumberCompleted);
            LannodexMinimapEventService.Instance.CompleteCurrentEvent();

            CloseEventEndedPopup();
            LeaveMinimapScene();
        }

        private void CloseEventEndedPopup()
        {
            ClosePopup eventClosedPopup = m_popupService.GetPopup<ClosePopup>("MinimapMetaEventEnded");
            if (eventClosedPopup != null)
            {
                eventClosedPopup.CloseEvent -= LannodexMinimapEventEndedPopupOnCloseEvent;
                m_popupService.ClosePopup(eventClosedPopup);
            }
        }

        private bool IsUserAllowedToPlayLevel(int levelToAttempt)
        {

            int replayValue;
            bool replayAllowed = false;

            if (GameConstants.ints.TryGetValue("CRUISE_REPLAY_LEVELS", out replayValue))
            {
                LogIt.Garth(this, "TryGot replayValue " + replayValue);

                if (replayValue == 0)
                {
                    replayAllowed = false;
                }
                else
                {
                    replayAllowed = true;
                }
            }


            // The max level number played is how far we are allowed to go.
            int levelToCheck = levelToAttempt - 1; // convert from 1-based to 0-based number.
            int numCRuiseLevelsComplete = Model == null ? 0 : Model.LevelNumberCompleted; // we get actual numbers from the Model, which is what we want.

            bool canPlayLevel = numCRuiseLevelsComplete == levelToCheck;
            if (replayAllowed)
            {
                canPlayLevel = numCRuiseLevelsComplete >= levelToCheck;
            }

            LogIt.Garth(this, "IsUserAllowedToPlayLevel(" + levelToAttempt + ") is returning " + canPlayLevel + ". replayAllowed: " + replayAllowed + ". playerCompletedLevel: " + numCRuiseLevelsComplete + ". requiredLastLevelCompleted: " + levelToCheck);
            return canPlayLevel;

        }

#if !CONFIG_PROD

        [ContextMenu("Force Time end")]
        public void ForceTimeEnd()
        {
            OpenEventEndedPopup();
            
        }
        
#endif

        private IMinimapModel Model { get; set; }

        public int LevelNumberCompleted
        {
            get { return Model.LevelNumberCompleted; }
        }
    }
}
