/*
 * Builds and owns the contents of the event popup. Its row of EventDisplayObject instances always
 * holds two slots: live events padded with ComingSoon or Empty. Its grid of MissionDisplayObject
 * instances has one per saved mission, padded to at least four. It spawns them in Start and
 * rebuilds them whenever MissionManager picks new missions or an event ends, unhooking and
 * destroying the old instances first. Each instance's events are re-raised through this class's
 * own events, which the ButtonEventController subscribes to. Open and Close fan out to every
 * instance and record IsOpen, so a rebuild that happens while open reopens the new instances.
 * Per-slot queries and a live-event count feed the tab display.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Utilites;
using QuameVio.Minimap;
using ParseHelpers;

namespace QuameVio.ZallaVan
{
    public class ButtonEventPopupController : MonoBehaviour {
        #region Editor Variables
        [SerializeField] private EventDisplayObject m_eventPrefab;
        [SerializeField] private MissionDisplayObject m_missionPrefab;
        [SerializeField] private MissionDisplayObject m_missionCompletePrefab;
        [SerializeField] private GameObject m_eventsGridGO;
        [SerializeField] private GameObject m_missionsGridGO;
        [SerializeField] private GameObject m_missionsBannerGO; 
        #endregion

        #region Private Variables
        private bool m_isOpen;
        #endregion

        /// <summary>
        /// Raised only when they have subscribers. Each one relays an instance event or a claimed
        /// reward.
        /// </summary>
        public event Action<GenericRewardJSONList> RequestRewardPopupEvent;
        public event Action ReturnToSagaMapEvent;
        public event Action OpenInboxEvent;
        public event Action OpenTreasureChestEvent;
        public event Action ShowUnlimitedHeartsPopupEvent;
        public event Action GoToCruiseMapEvent;

        #region Public Properties
        /// <summary>
        /// True after Open and false after Close. Rebuild handlers read it to decide whether the
        /// new instances need Open.
        /// </summary>
        public bool IsOpen {
            get {
                return m_isOpen;
            }
            private set {
                m_isOpen = value;
            }
        }

        #region Gameobject Variables
        // list of events instances
        private List<EventDisplayObject> m_activeEventInstances = new List<EventDisplayObject>();

        // list of mission instances
        private List<MissionDisplayObject> m_activeMissionsInstances = new List<MissionDisplayObject>();

        #endregion

        #endregion

        #region Unity Methods
        /// <summary>
        /// Subscribes in Start and unsubscribes in OnDestroy, so new missions are picked up even
        /// while the object is inactive.
        /// </summary>
        private void Start() {
            MissionManager.Instance.NewMissionsPickedEvent += HandleNewMissionsPickedEvent;
            // generate the gameobjects for the events.
            SpawnAllEvents();
            // generate the gameobjects for the missions that are added to the quest list
            SpawnAllMissions();
        }

        private void OnDestroy() {
            MissionManager.Instance.NewMissionsPickedEvent -= HandleNewMissionsPickedEvent;
            ClearAllEvents();
            ClearAllMissions();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Rebuilds the mission grid from saved mission data. A mission whose category is Missions
        /// uses the mission-complete prefab, and real missions are never coming-soon. With no saved
        /// missions, one coming-soon placeholder is spawned.
        /// </summary>
        private void SpawnAllMissions() {
            ClearAllMissions();

            if (SaveService.instance.playerData.UserMissionSaveData.Count > 0) {
                for (int i = 0; i < SaveService.instance.playerData.UserMissionSaveData.Count; i++) {
                    MissionData data = MissionManager.Instance.GetMissionData(SaveService.instance.playerData.UserMissionSaveData[i].MissionId);
                    // missions of the Missions category use the Mission complete prefab
                    bool isMissionsMission = false;
                    if (data.Category == MissionCategoryEnum.Missions) {
                        isMissionsMission = true;
                    }
                    SpawnMission(SaveService.instance.playerData.UserMissionSaveData[i], isMissionsMission, false);
                }
            }
            else {
                // if for some reason, a player has no missions, create a place holder instance
                SpawnMission(MissionSaveData.GetDefault(), false, true);
            }

            PadToFourMissions();
        }

        /// <summary>
        /// Pads the grid to four with placeholders, and at most one of them is coming-soon. For
        /// example, two real missions with none coming-soon get a coming-soon placeholder at index
        /// 2 and a plain one at index 3. A grid already holding four or more is left unchanged.
        /// </summary>
        private void PadToFourMissions() {
            bool activeComingSoon = false;
            if (m_activeMissionsInstances.Count > 0) {
                for (int i = 0; i < m_activeMissionsInstances.Count; i++) {
                    if (m_activeMissionsInstances[i].IsComingSoon) {
                        activeComingSoon = true;
                    }
                }
            }

            // if there are currently less than four instances in the list
            while (m_activeMissionsInstances.Count < 4) {
                // pad out to 4 with place holders
                if (activeComingSoon) {
                    SpawnMission(MissionSaveData.GetDefault(), false, false);
                }
                else {
                    SpawnMission(MissionSaveData.GetDefault(), false, true);
                    activeComingSoon = true;
                }
            }
        }

        /// <summary>
        /// Runs when a mission at myIndex is claimed. The instance is destroyed and removed, and
        /// every later instance has its MyIndex lowered by one so the indices keep matching list
        /// positions for future claims. For example, claiming index 1 of 4 turns the former indices
        /// 2 and 3 into 1 and 2, and padding adds a new instance at index 3. An out-of-range index
        /// removes nothing, but the padding, Open and the reward request still run.
        /// </summary>
        private void HandleTriggerRewardPopupEvent(GenericRewardJSONList rewards, int myIndex) {
            if (m_activeMissionsInstances.Count > myIndex) {
                Destroy(m_activeMissionsInstances[myIndex].gameObject);
                m_activeMissionsInstances.RemoveAt(myIndex);
                // any active mission with an index larger than the one removed, must have its index subtracted by one
                if(m_activeMissionsInstances.Count > 0) {
                    for(int i = 0; i < m_activeMissionsInstances.Count; i++) {
                        if(m_activeMissionsInstances[i].MyIndex > myIndex) {
                            m_activeMissionsInstances[i].MyIndex--;
                        }
                    }
                }
            }

            // when a mission is claimed, pad the list out if need be
            PadToFourMissions();

            // Reopens every instance, including any placeholder just added by padding, before the
            // reward popup is requested.
            Open();

            if(RequestRewardPopupEvent != null) {
                RequestRewardPopupEvent(rewards);
            }
        }

        public void Open() {
            // handles events
            if (m_activeEventInstances.Count > 0) {
                for (int i = 0; i < m_activeEventInstances.Count; i++) {
                    m_activeEventInstances[i].Open();
                }
            }
            // handles missions
            if (m_activeMissionsInstances.Count > 0) {
                for (int i = 0; i < m_activeMissionsInstances.Count; i++) {
                    m_activeMissionsInstances[i].Open();
                }
            }
            IsOpen = true;
        }

        public void Close() {
            // handles events
            if (m_activeEventInstances.Count > 0) {
                for (int i = 0; i < m_activeEventInstances.Count; i++) {
                    m_activeEventInstances[i].Close();
                }
            }
            // handles missions
            if (m_activeMissionsInstances.Count > 0) {
                for (int i = 0; i < m_activeMissionsInstances.Count; i++) {
                    m_activeMissionsInstances[i].Close();
                }
            }

            IsOpen = false;
        }

        /// <summary>
        /// Walks the list back to front and unhooks each instance before Destroy. Unity defers
        /// destruction to the end of the frame, so unhooking first keeps a dying instance from
        /// reaching these handlers. The list is then replaced with a fresh one.
        /// </summary>
        private void ClearAllEvents() {
            if (m_activeEventInstances.Count > 0) {
                for (int i = m_activeEventInstances.Count - 1; i >= 0; i--) {
                    m_activeEventInstances[i].EventHasEndedEvent -= HandleEventHasEndedEvent;
                    m_activeEventInstances[i].GoToCruiseMapEvent -= HandleGoToCruiseMapEvent;
                    m_activeEventInstances[i].ShowUnlimitedHeartsPopupEvent -= HandleShowUnlimitedHeartsPopupEvent;
                    Destroy(m_activeEventInstances[i].gameObject);
                }
                m_activeEventInstances.Clear();
            }
            m_activeEventInstances = new List<EventDisplayObject>();
        }

        /// <summary>
        /// Works the same way as ClearAllEvents, for the mission grid and its four events.
        /// </summary>
        private void ClearAllMissions() {
            if (m_activeMissionsInstances.Count > 0) {
                for (int i = m_activeMissionsInstances.Count - 1; i >= 0; i--) {
                    m_activeMissionsInstances[i].TriggerRewardPopupEvent -= HandleTriggerRewardPopupEvent;
                    m_activeMissionsInstances[i].OpenInboxEvent -= HandleOpenInboxEvent;
                    m_activeMissionsInstances[i].ReturnToSagaMapEvent -= HandleReturnToSagaMapEvent;
                    m_activeMissionsInstances[i].OpenTreasureChestEvent -= HandleOpenTreasureChestEvent;
                    Destroy(m_activeMissionsInstances[i].gameObject);
                }
                m_activeMissionsInstances.Clear();
            }
            m_activeMissionsInstances = new List<MissionDisplayObject>();
        }

        /// <summary>
        /// The index passed to SetEvent is the count before Add, so it equals the instance's list
        /// position. SetParent with false keeps the prefab's local layout under the grid.
        /// </summary>
        private void SpawnEvent(EventDisplayTypeEnum eventType) {
            EventDisplayObject newEventInstance = Instantiate(m_eventPrefab);
            newEventInstance.transform.SetParent(m_eventsGridGO.transform, false);
            newEventInstance.SetEvent(eventType, m_activeEventInstances.Count);
            
            newEventInstance.EventHasEndedEvent += HandleEventHasEndedEvent;
            newEventInstance.GoToCruiseMapEvent += HandleGoToCruiseMapEvent;
            newEventInstance.ShowUnlimitedHeartsPopupEvent += HandleShowUnlimitedHeartsPopupEvent;
            
            // Keep track of active instance
            m_activeEventInstances.Add(newEventInstance);
        }

        /// <summary>
        /// The prefab is chosen by isMissionsMission. As with events, the index is the count before
        /// Add.
        /// </summary>
        private void SpawnMission(MissionSaveData saveData, bool isMissionsMission, bool isComingSoon) {
            MissionDisplayObject newMissionInstance;
            if(isMissionsMission) {
                newMissionInstance = Instantiate(m_missionCompletePrefab);
            } else {
                newMissionInstance = Instantiate(m_missionPrefab);
            }
            newMissionInstance.transform.SetParent(m_missionsGridGO.transform, false);
            newMissionInstance.SetData(saveData, isComingSoon, m_activeMissionsInstances.Count, true);
            
            newMissionInstance.TriggerRewardPopupEvent += HandleTriggerRewardPopupEvent;
            newMissionInstance.OpenInboxEvent += HandleOpenInboxEvent;
            newMissionInstance.ReturnToSagaMapEvent += HandleReturnToSagaMapEvent;
            newMissionInstance.OpenTreasureChestEvent += HandleOpenTreasureChestEvent;

            // Keep track of active instance
            m_activeMissionsInstances.Add(newMissionInstance);
        }

        /// <summary>
        /// Sets the badge flag and saves only if the flag is not already set. It then rebuilds the
        /// missions and reopens them if the popup is open.
        /// </summary>
        private void HandleNewMissionsPickedEvent() {
            if (!SaveService.instance.playerData.EventTabBadgeIconStatus)
            {
                SaveService.instance.playerData.EventTabBadgeIconStatus = true;
                SaveService.instance.Save();
            }  
            SpawnAllMissions();
            if(IsOpen) {
                Open();
            } 
        }

        private void HandleOpenInboxEvent() {
            if (OpenInboxEvent != null) {
                OpenInboxEvent();
            }
        }

        private void HandleShowUnlimitedHeartsPopupEvent() {
            if (ShowUnlimitedHeartsPopupEvent != null) {
                ShowUnlimitedHeartsPopupEvent();
            }
        }

        private void HandleGoToCruiseMapEvent() {
            if (GoToCruiseMapEvent != null) {
                GoToCruiseMapEvent();
            }
        }

        private void HandleReturnToSagaMapEvent() {
            if (ReturnToSagaMapEvent != null) {
                ReturnToSagaMapEvent();
            }
        }

        private void HandleOpenTreasureChestEvent() {
            if (OpenTreasureChestEvent != null) {
                OpenTreasureChestEvent();
            }
        }

        /// <summary>
        /// The hearts event is spawned before the cruise event, so it takes slot 0 when both are
        /// live. Padding keeps the row at two slots: no live events give [ComingSoon, Empty], only
        /// cruise gives [CruiseShip, Empty], and both give [UnlimitedHearts, CruiseShip].
        /// </summary>
        private void SpawnAllEvents() {
            ClearAllEvents();

            if(UnlimitedLivesChecker.Instance.HasServerBasedUnlimitedHeartsEvent) {
                SpawnEvent(EventDisplayTypeEnum.UnlimitedHearts);
            }
            MinimapEventData metaData = MinimapEventManager.Instance.GetActiveEvent();
            if (metaData != null) {
                SpawnEvent(EventDisplayTypeEnum.CruiseShip);
            }

            if (m_activeEventInstances.Count == 0) {
                SpawnEvent(EventDisplayTypeEnum.ComingSoon);
                SpawnEvent(EventDisplayTypeEnum.Empty);
            }
            else if (m_activeEventInstances.Count == 1) {
                SpawnEvent(EventDisplayTypeEnum.Empty);
            }
        }

        /// <summary>
        /// Sets the badge flag as new missions do, then rebuilds the whole event row rather than
        /// just the ended slot.
        /// </summary>
        private void HandleEventHasEndedEvent(int slot) {
            if (!SaveService.instance.playerData.EventTabBadgeIconStatus)
            {
                SaveService.instance.playerData.EventTabBadgeIconStatus = true;
                SaveService.instance.Save();
            }

            SpawnAllEvents();
            if (IsOpen) {
                Open();
            }
        }

        /// <summary>
        /// Counts CruiseShip and UnlimitedHearts instances and adds one for a completed mission,
        /// but only when the list is non-empty. For example, [CruiseShip, Empty] with no completed
        /// mission gives 1, and an empty list (before Start) gives 0.
        /// </summary>
        public int GetActiveEventsCount {
            get {
                int count = 0;
                if (m_activeEventInstances.Count > 0) {
                    for (int i = 0; i < m_activeEventInstances.Count; i++) {
                        switch (m_activeEventInstances[i].EventType) {
                            case EventDisplayTypeEnum.CruiseShip:
                                count++;
                                break;
                            case EventDisplayTypeEnum.UnlimitedHearts:
                                count++;
                                break;
                            default:
                                break;
                        }
                    }

                    if (SaveService.instance.playerData.MissionCompletedFlag)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Indices past the instance count return Empty, which lets ButtonEventController ask about
        /// more tab slots than there are instances.
        /// </summary>
        public EventDisplayTypeEnum GetTabType(int index) {
            if (m_activeEventInstances.Count >= 0 && m_activeEventInstances.Count > index) {
                return m_activeEventInstances[index].EventType;
            }
            return EventDisplayTypeEnum.Empty;
        }

        /// <summary>
        /// Indices past the instance count return the fixed text "00:00".
        /// </summary>
        public string GetClockTimer(int index) {
            if (m_activeEventInstances.Count >= 0 && m_activeEventInstances.Count > index) {
                return m_activeEventInstances[index].GetTimer();
            }
            return "00:00";
        }

        /// <summary>
        /// Indices past the instance count report false, so the tab text stays white.
        /// </summary>
        public bool IsTimerInRedZone(int index) {
            if (m_activeEventInstances.Count >= 0 && m_activeEventInstances.Count > index) {
                return m_activeEventInstances[index].IsTimerInRedZone;
            }
            return false;
        }
        #endregion
    }
}
