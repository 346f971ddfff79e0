/*
 * Drives the collapsible event and mission panel on the world map. An open button and a close
 * button flip IsOpen, and its setter plays the animator's "PopUp" bool, swaps which button is
 * visible and starts a coroutine that opens or closes the popup controller once the animation
 * allows it. While missions are unlocked, Update refreshes the tab animator, the tab artwork and
 * timers, and the badge icon every frame, and it hides the object when they are locked. Requests
 * raised by the popup controller are passed on to the world map controller, most of them after the
 * panel is closed. Listeners are attached in OnEnable and removed in OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Minimap;
using QuameVio.Utilites;

namespace QuameVio.ZallaVan
{
    public class ButtonEventController : MonoBehaviour {
        #region Editor Variables
        public Transform m_ftuButtonTransform;
        [SerializeField] private Animator m_popUpAnimator;
        [SerializeField] private Button m_openButton;
        [SerializeField] private Button m_closeButton;
        [SerializeField] private ButtonEventPopupController m_popupController;
        [SerializeField] private WorldMapController m_mapController;
        [SerializeField] private Button m_debugResetSwapButton;
        [SerializeField] private Button m_debugNewMissionsButton;
        [SerializeField] private Animator m_tabAnimator;
        /// <summary>
        /// Parallel to m_tabTimer. UpdateTabArtwork indexes both with the same i, and slot i
        /// mirrors the popup controller's event instance i.
        /// </summary>
        [SerializeField] private Image[] m_tabArtwork;
        [SerializeField] private Text[] m_tabTimer;

        /// <summary>
        /// Maps an event type to a tab sprite. UpdateTabArtwork scans it linearly and the last
        /// matching entry wins.
        /// </summary>
        [SerializeField] private List<EventDisplayImageType> m_bkgImageList;

        [SerializeField] private GameObject m_badgeIcon;
        #endregion

        #region Private Variables
        /// <summary>
        /// Seconds between tab-state checks in UpdateTabButton while no mission is completed.
        /// </summary>
        private const float CYCLE_RATE = 0.5f;
        private bool m_isOpen;
        /// <summary>
        /// Counts down by deltaTime and is reset to CYCLE_RATE each time it drops below zero.
        /// </summary>
        private float m_timer = CYCLE_RATE;
        /// <summary>
        /// Mirrors the animator's "Tabs" integer. In the normal branch it holds the live event
        /// count plus one, and it is forced to 4 when a mission is completed.
        /// </summary>
        private int m_tab = 1;
        #endregion

        #region Public Properties
        public bool IsOpen {
            get {
                return m_isOpen;
            }
            // Has side effects on every assignment, so callers go through OpenButonClicked and
            // CloseButonClicked, which set it only when the value actually changes and so start at
            // most one open or close coroutine per change.
            private set {
                m_isOpen = value;
                m_popUpAnimator.SetBool("PopUp", m_isOpen);
                UpdateButtons();
                if(m_isOpen) {
                    StartCoroutine(WaitThenOpen());
                }
                else {
                    StartCoroutine(WaitThenClose());
                }
            }
        }
        #endregion

        #region Unity Methods
        /// <summary>
        /// The debug buttons are hidden again on every enable, whatever their state in the scene.
        /// </summary>
        private void OnEnable() {
            m_openButton.onClick.AddListener(OpenButonClicked);
            m_closeButton.onClick.AddListener(CloseButonClicked);

            m_popupController.RequestRewardPopupEvent += HandleRequestRewardPopupEvent;
            m_popupController.ReturnToSagaMapEvent += HandleReturnToSagaMapEvent;
            m_popupController.OpenInboxEvent += HandleOpenInboxEvent;
            m_popupController.OpenTreasureChestEvent += HandleOpenTreasureChestEvent;
            m_popupController.GoToCruiseMapEvent += HandleGoToMinimapScene;
            m_popupController.ShowUnlimitedHeartsPopupEvent += HandleGoToUnlimitedHearts;

            m_debugResetSwapButton.onClick.AddListener(DebugResetSwapButtonClicked);
            m_debugNewMissionsButton.onClick.AddListener(DebugNewMissionsButtonClicked);

            m_debugResetSwapButton.gameObject.SetActive(false);
            m_debugNewMissionsButton.gameObject.SetActive(false);
        }

        private void OnDisable() {
            m_openButton.onClick.RemoveListener(OpenButonClicked);
            m_closeButton.onClick.RemoveListener(CloseButonClicked);

            m_popupController.RequestRewardPopupEvent -= HandleRequestRewardPopupEvent;
            m_popupController.ReturnToSagaMapEvent -= HandleReturnToSagaMapEvent;
            m_popupController.OpenInboxEvent -= HandleOpenInboxEvent;
            m_popupController.OpenTreasureChestEvent -= HandleOpenTreasureChestEvent;
            m_popupController.GoToCruiseMapEvent -= HandleGoToMinimapScene;
            m_popupController.ShowUnlimitedHeartsPopupEvent -= HandleGoToUnlimitedHearts;

            m_debugResetSwapButton.onClick.RemoveListener(DebugResetSwapButtonClicked);
            m_debugNewMissionsButton.onClick.RemoveListener(DebugNewMissionsButtonClicked);
        }

        private void Start() {
            UpdateButtons();
        }
        
        /// <summary>
        /// MissionManager's unlock state decides visibility. Tab and badge refreshes run only in
        /// the unlocked branch.
        /// </summary>
        private void Update() {
            if(MissionManager.Instance.IsUnlocked) {
                if(!gameObject.activeSelf) {
                    gameObject.SetActive(true);
                }
                UpdateTabButton();
                UpdateBadgeIcon();
            }
            else {
                if(gameObject.activeSelf) {
                    gameObject.SetActive(false);
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Lets other code open the panel through the same guarded path as the open button.
        /// </summary>
        public void ExternalOpen() {
            OpenButonClicked();
        }
        #endregion

        #region Button Events
        private void OpenButonClicked() {
            if(!IsOpen) {
                IsOpen = true;
            }
        }

        private void CloseButonClicked() {
            if(IsOpen) {
                IsOpen = false;
            }
        }
        #endregion

        #region private Methods
        private void UpdateButtons() {
            m_closeButton.gameObject.SetActive(IsOpen);
            m_openButton.gameObject.SetActive(!IsOpen);
        }

        /// <summary>
        /// Yields at least one end-of-frame, then keeps waiting until the popup object is active,
        /// so that m_popupController.Open runs on a live object. The badge and mission-completed
        /// flags are cleared and saved before the popup opens, so the tab badge goes away once the
        /// panel has been seen.
        /// </summary>
        private IEnumerator WaitThenOpen() {
            do {
                yield return new WaitForEndOfFrame(); 
            }while(!m_popupController.gameObject.activeSelf);

            if (SaveService.instance.playerData.EventTabBadgeIconStatus)
            {
                SaveService.instance.playerData.EventTabBadgeIconStatus = false;
                SaveService.instance.playerData.MissionCompletedFlag = false;
                SaveService.instance.Save();
            }

            m_popupController.Open();
        }

        /// <summary>
        /// Polls the animator until layer 0 reaches the "PopOutIdle" state, or until about 2
        /// seconds of accumulated deltaTime, whichever comes first. Close then runs, so the
        /// contents close even if the state name is never reached.
        /// </summary>
        private IEnumerator WaitThenClose() {
            float timer = 0;
            bool keepGoing = true;
            do {
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
                if (m_popUpAnimator.GetCurrentAnimatorStateInfo(0).IsName("PopOutIdle")) {
                    keepGoing = false;
                }

            } while(timer < 2.0f && keepGoing);
            m_popupController.Close();
        }

        private void HandleRequestRewardPopupEvent(GenericRewardJSONList reward) {
            StartCoroutine(DisplayRewardPopUpWhenReady(reward));
        }

        /// <summary>
        /// Waits one frame, then rechecks every 0.1 s until the map controller reports that the
        /// reward popup can be shown.
        /// </summary>
        private IEnumerator DisplayRewardPopUpWhenReady(GenericRewardJSONList reward) {
            yield return new WaitForEndOfFrame();

            // Also wait if there's any active visual objects (like coins) currently wandering.
            while(!m_mapController.CanShowMissionRewardPopup) {
                yield return new WaitForSeconds(0.1f);
            }

            m_mapController.OpenMissionRewardPopup(reward);
        }

        private void HandleReturnToSagaMapEvent() {
            CloseButonClicked();
        }

        private void HandleOpenInboxEvent() {
            CloseButonClicked();
            m_mapController.OnInboxButtonClicked();
        }

        private void HandleOpenTreasureChestEvent() {
            CloseButonClicked();
            m_mapController.OpenCollectionPopup();
        }

        /// <summary>
        /// Closes the panel first. The scene load runs in the callback, only after the minimap
        /// atlases have been loaded.
        /// </summary>
        private void HandleGoToMinimapScene() {
            CloseButonClicked();

            // Fills ActiveEventId from the active minimap event only when the model has none. It
            // stays null when no event is active, and the "Minimap" scene loads either way.
            System.Action callback = () => {
                var model = new WheelMinimapModel();

                if (string.IsNullOrEmpty(model.ActiveEventId)) {
                    MinimapEventData eventData = MinimapEventManager.Instance.GetActiveEvent();
                    model.ActiveEventId = eventData == null ? null : eventData.ID;
                }

                LoadingScreen.LoadLevel("Minimap");
            };
            // Starts the load timer before the atlas load, so the measured time includes it.
            PerformanceCounter.StartTrackingLoadTime(Sony.LoadType.MAP_CRUISE.ToString());
            LannodexMinimapEventService.Instance.LoadAtlasesBeforeMinimapScene(callback);
        }

        private void HandleGoToUnlimitedHearts() {
            CloseButonClicked();
            m_mapController.OpenUnlimitedHeartsPopup();
        }

        private void DebugResetSwapButtonClicked(){

        }

        private void DebugNewMissionsButtonClicked() {

        }
        #endregion

        #region tab button stuff
        /// <summary>
        /// This is called in the update for the tab display.
        /// </summary>
        private void UpdateTabButton() {
            // The normal branch applies when no mission is completed. Every CYCLE_RATE seconds it
            // sets the animator's "Tabs" to the live event count plus one. For example, one cruise
            // event and one hearts event give a count of 2, so Tabs becomes 3, while no live
            // events give Tabs 1.
            if (!SaveService.instance.playerData.MissionCompletedFlag)
            {
                m_timer -= Time.deltaTime;
                if (m_timer < 0)
                {
                    m_timer = CYCLE_RATE;
                    int animInt = m_tabAnimator.GetInteger("Tabs");
                    // A nonzero animator value is adopted first, so that SetInteger below runs
                    // only when the wanted tab really differs from what the animator shows.
                    if (animInt != 0)
                    {
                        m_tab = animInt;
                    }
                    int itor = m_popupController.GetActiveEventsCount + 1;

                    if (itor != m_tab)
                    {
                        m_tab = itor;
                        m_tabAnimator.SetInteger("Tabs", m_tab);
                    }
                }
            }
            else
            {
                // the Mission Complete Badge and Chest has priority over the cruise ship tab 
                int animInt = m_tabAnimator.GetInteger("Tabs");
                // Applied on every frame while the flag is set, not on the CYCLE_RATE cadence.
                if (animInt != 4)
                {
                    m_tab = 4;
                    m_tabAnimator.SetInteger("Tabs", m_tab);
                }
            }

            UpdateTabArtwork();
        }

        /// <summary>
        /// Copies each slot's timer text and colour from the popup controller, red when the timer
        /// is in its red zone and white otherwise. A slot past the controller's instance count gets
        /// "00:00", white and Empty. If no m_bkgImageList entry matches the type, the slot keeps
        /// its current sprite.
        /// </summary>
        private void UpdateTabArtwork() {
            EventDisplayTypeEnum eventType = EventDisplayTypeEnum.Empty;
            string timeString = string.Empty;
            for (int i = 0; i < m_tabTimer.Length; i++)
            {
                timeString = m_popupController.GetClockTimer(i);
                m_tabTimer[i].text = timeString;

                if (m_popupController.IsTimerInRedZone(i) == true)
                {
                    m_tabTimer[i].color = Color.red;
                }
                else
                {
                    m_tabTimer[i].color = Color.white;
                }

                eventType = m_popupController.GetTabType(i);
                if (m_bkgImageList.Count > 0)
                {
                    for (int j = 0; j < m_bkgImageList.Count; j++)
                    {
                        if (m_bkgImageList[j].EventType == eventType)
                        {
                            m_tabArtwork[i].sprite = m_bkgImageList[j].BkgImage;
                        }
                    }
                }
            }
        }
        #endregion

        #region badge icon stuff
        /// <summary>
        /// Opening the panel clears a pending badge and saves that change. The icon then follows
        /// the saved status each frame.
        /// </summary>
        private void UpdateBadgeIcon() {
            if (IsOpen  && SaveService.instance.playerData.EventTabBadgeIconStatus) {
                SaveService.instance.playerData.EventTabBadgeIconStatus = false;
                SaveService.instance.playerData.MissionCompletedFlag = false;
                SaveService.instance.Save();
            }

            m_badgeIcon.SetActive(SaveService.instance.playerData.EventTabBadgeIconStatus);
        }
        #endregion
    }
}
