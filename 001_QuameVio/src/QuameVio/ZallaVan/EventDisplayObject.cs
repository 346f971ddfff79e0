/*
 * Represents one event slot in the popup. SetEvent fixes its type and list index, shows the
 * coming-soon view, the active view or neither, and picks a banner sprite. Each frame Update
 * refreshes the countdown text and colour. GetTimer and IsTimerInRedZone read the remaining time
 * from the active minimap event for cruise slots and from the unlimited-lives checker for hearts
 * slots. When the remaining time reaches zero, GetTimer raises EventHasEndedEvent with the slot
 * index, and the go button raises the cruise or hearts event according to the type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using QuameVio.Utilites;
using QuameVio.Minimap;
using ParseHelpers;

namespace QuameVio.ZallaVan
{
	public class EventDisplayObject : MonoBehaviour {
        #region Editor Variables
        [SerializeField] private GameObject m_comingSoonEventGO;
        [SerializeField] private GameObject m_activeEventGO;

        [SerializeField] private Image m_eventBanner;
        [SerializeField] private Text m_eventTimer;

        [SerializeField] private List<EventDisplayImageType> m_bkgImageList;

        [SerializeField] private Button m_goButton;
        #endregion

        #region Private Variables
        // type of event
        private EventDisplayTypeEnum m_eventType;
        // used to track the index of the instance, so that we can update its value to reflect its prefab slot index
        private int m_myIndex;
        #endregion

        #region Events
        public event Action<int> EventHasEndedEvent;
        public event Action GoToCruiseMapEvent;
        public event Action ShowUnlimitedHeartsPopupEvent;
        #endregion

        #region Public Properties
        public EventDisplayTypeEnum EventType {
            get {
                return m_eventType;
            }
            private set {
                m_eventType = value;
            }
        }

        /// <summary>
        /// Set by SetEvent to the slot's list position and passed along with EventHasEndedEvent.
        /// </summary>
        public int MyIndex {
            get {
                return m_myIndex;
            }

            private set {
                m_myIndex = value;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Empty hides both child views, ComingSoon shows only the coming-soon view, and every
        /// other type (CruiseShip, UnlimitedHearts) shows the active view. The banner art is then
        /// chosen for the new type.
        /// </summary>
        public void SetEvent(EventDisplayTypeEnum eventType, int myIndex) {
            EventType = eventType;
            MyIndex = myIndex;

            switch (EventType) {
            case EventDisplayTypeEnum.ComingSoon:
                m_comingSoonEventGO.SetActive(true);
                m_activeEventGO.SetActive(false);
                break;
            case EventDisplayTypeEnum.Empty:
                m_comingSoonEventGO.SetActive(false);
                m_activeEventGO.SetActive(false);
                break;
            default:
                m_comingSoonEventGO.SetActive(false);
                m_activeEventGO.SetActive(true);
                break;
            }
            UpdateArt();
        }

        #region Open/Close Methods
        public void Open() {
        }
        public void Close() {
        }
        #endregion
        #endregion

        #region Unity Methods
        /// <summary>
        /// Hooks the go button only when one is assigned. OnDisable removes the same listener.
        /// </summary>
        private void OnEnable() {
            if (m_goButton) {
                m_goButton.onClick.AddListener(HandleGoButtonClick);
            }
        }

        private void OnDisable() {
            if (m_goButton) {
                m_goButton.onClick.RemoveListener(HandleGoButtonClick);
            }
        }

        private void Update() {
            m_eventTimer.text = GetTimer();

            if(IsTimerInRedZone) {
                m_eventTimer.color = Color.red;
            }
            else {
                m_eventTimer.color = Color.white;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The final SetActive decides visibility: the banner shows only if some m_bkgImageList
        /// entry matches EventType, and the last match's sprite wins.
        /// </summary>
        private void UpdateArt() {
            bool isActive = false;
            if (m_bkgImageList.Count > 0) {
                for (int i = 0; i < m_bkgImageList.Count; i++) {
                    if (m_bkgImageList[i].EventType == EventType) {
                        m_eventBanner.gameObject.SetActive(true);
                        m_eventBanner.sprite = m_bkgImageList[i].BkgImage;
                        isActive = true;
                    }
                }
            }
            m_eventBanner.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// Returns an empty string for any type other than cruise or hearts, with no end check. A
        /// remaining time of zero or less raises EventHasEndedEvent before the value is formatted.
        /// </summary>
        public string GetTimer() {
            TimeSpan timeLeft;
            switch (EventType) {
                case EventDisplayTypeEnum.CruiseShip:
                    timeLeft = CruiseTimeLeft;
                    break;
                case EventDisplayTypeEnum.UnlimitedHearts:
                    timeLeft = UnlimitedLivesChecker.Instance.TimeLeftServerEvent;
                    break;
                default:
                    return string.Empty;
            }

            // the event has run out of time
            if (timeLeft <= TimeSpan.Zero) {
                FireEventHasEndedEvent();
            }

            return timeLeft.ToColonSeparatedString();
        }

        /// <summary>
        /// Other types start at 3 h 30 min, above the one-hour threshold, so they are never red. A
        /// slot is red at one hour or less, expired time included. For example, 59 minutes and
        /// exactly 1:00:00 are both red, while 1:00:01 is not.
        /// </summary>
        public bool IsTimerInRedZone
        {
            get
            {
                bool isTimerInRedZone = false;
                TimeSpan timeLeft = new TimeSpan(3, 30, 0);
                switch (EventType)
                {
                    case EventDisplayTypeEnum.CruiseShip:
                        timeLeft = CruiseTimeLeft;
                        break;
                    case EventDisplayTypeEnum.UnlimitedHearts:
                        timeLeft = UnlimitedLivesChecker.Instance.TimeLeftServerEvent;
                        break;
                }

                if (timeLeft <= new TimeSpan(1, 0, 0))
                {
                    isTimerInRedZone = true;
                }
                return isTimerInRedZone;
            }
        }

        private void FireEventHasEndedEvent() {
            EventHasEndedEvent?.Invoke(MyIndex);
        }

        /// <summary>
        /// Returns zero when there is no active minimap event or no parsed end time, which GetTimer
        /// treats as ended. Otherwise it is the end time minus the current server time, and it goes
        /// negative once the end time has passed.
        /// </summary>
        private TimeSpan CruiseTimeLeft
        {
            get {
                var activeEventData = MinimapEventManager.Instance.GetActiveEvent();
                if (activeEventData == null) {
                    return TimeSpan.Zero;
                }

                var end = activeEventData.parsedEndTime;
                if (end == null) {
                    return TimeSpan.Zero;
                }

                return (DateTime)end - ServerTime.GetCurrentServerDateTime();
            }
        }

        /// <summary>
        /// ComingSoon and Empty slots only log a warning here.
        /// </summary>
        private void HandleGoButtonClick() {
            switch (EventType) {
                case EventDisplayTypeEnum.CruiseShip:
                    if (GoToCruiseMapEvent != null) {
                        GoToCruiseMapEvent();
                    }
                    break;
                case EventDisplayTypeEnum.UnlimitedHearts:
                    if (ShowUnlimitedHeartsPopupEvent != null) {
                        ShowUnlimitedHeartsPopupEvent();
                    }
                    break;
                default:
                    Debug.LogWarning("Go button should be inactive.");
                    break;
            }
        }

        #endregion
    }
}
