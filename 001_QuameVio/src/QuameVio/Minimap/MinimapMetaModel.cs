/*
 * Backs the minimap meta view model with fields stored in the save service's player data and
 * exposes them through IMinimapMetaModel. Getters fall back to false, 0 or null when there is no
 * player data, and setters log and do nothing in that case. Only the ActiveEventId setter and
 * RecordEventIdAsComplete save immediately; the other setters change the data in memory only.
 * Start links the view model back to this model, and GoToMinimapScene preloads event atlases
 * before loading the minimap scene.
 */
using System;
using System.Collections.Generic;
using Sony;
using QuameVio.Lannodex;
using QuameVio.Utilites;
using QuameVio.ZallaVan;
using UnityEngine;

using Random = UnityEngine.Random;

namespace QuameVio.Minimap
{
    public class MinimapMetaModel : MonoBehaviour, IMinimapMetaModel, Windowing.IModel
    {
        #region Inspector Variables
        [SerializeField]
        MinimapMetaViewModel m_viewModel;

        [SerializeField]
        SaveService m_saveService;
        #endregion

        IMinimapMetaViewModel ViewModel
        {
            get { return m_viewModel; }
        }

        /// <summary>
        /// Null when no save service is assigned; every property below checks this before touching
        /// player data.
        /// </summary>
        PlayerData PlayerData
        {
            get
            {
                return m_saveService == null ? null : m_saveService.playerData;
            }
        }

        void Start()
        {
            ViewModel.Model = this;
        }

        #region Implementation of IMinimapMetaModel

        public bool RunningOutOfTimeShown
        {
            get { return PlayerData != null && PlayerData.MinimapRunningOutOfTimePopupShown; }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "null PlayerData");
                    return;
                }
                PlayerData.MinimapRunningOutOfTimePopupShown = value;
            }
        }

        public bool FtuePopupShown
        {
            get { return PlayerData != null && PlayerData.MinimapFtuePopupShown; }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "null PlayerData");
                    return;
                }
                PlayerData.MinimapFtuePopupShown = value;
            }
        }

        public bool RewardsGivenForActiveEvent
        {
            get { return PlayerData != null && PlayerData.MinimapRewardsGivenForActiveEvent; }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "null PlayerData");
                    return;
                }
                PlayerData.MinimapRewardsGivenForActiveEvent = value;
            }
        }

        public int LevelNumberCompleted
        {
            get
            {
                return PlayerData == null ? 0 : PlayerData.MinimapLevelNumberCompleted;
            }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "Cannot set LevelNumberCompleted to " + value + " on a null PlayerData");
                    return;
                }

                PlayerData.MinimapLevelNumberCompleted = value;
            }
        }

        /// <summary>
        /// PlayerData is non-null here only when m_saveService is assigned, so Save can be called
        /// without another check.
        /// </summary>
        public string ActiveEventId
        {
            get
            {
                return PlayerData == null ? null : PlayerData.MinimapActiveEventId;
            }
            set
            {
                if (PlayerData == null)
                {
                    LogIt.Error(this, "Cannot set ActiveEventId to " + value + " on a null PlayerData");
                    return;
                }

                LogIt.Garth(this, "Setting ActiveEventId to " + value);
                PlayerData.MinimapActiveEventId = value;
                m_saveService.Save();
            }
        }

        /// <summary>
        /// The scene load is not run here. It is handed to LoadAtlasesBeforeMinimapScene as a
        /// callback, and load-time tracking starts before that call.
        /// </summary>
        public void GoToMinimapScene()
        {
            LogIt.Garth(this, "Going to minimap.");
            Action action = () =>
            {
                BubbleShooter.LoadingScreen.LoadLevel("Minimap");
            };

            PerformanceCounter.StartTrackingLoadTime(LoadType.MAP_CRUISE.ToString());
            LannodexMinimapEventService.Instance.LoadAtlasesBeforeMinimapScene(action); // Preload the Event Atlases before Loading Cruise Level
        }

        /// <summary>
        /// Adds the ID to the completed list, resets all per-event progress, then saves. An ID that
        /// is already recorded returns early, so nothing is reset or saved a second time.
        /// </summary>
        public void RecordEventIdAsComplete(string currentEventId)
        {
            if (string.IsNullOrEmpty(currentEventId))
            {
                LogIt.Warn(this, "missing currentEventId");
                return;
            }

            if (this.PlayerData == null)
            {
                LogIt.Error(this, "null PlayerData");
                return;
            }

            List<string> completeEventIds;
            if (this.PlayerData.MinimapCompletedEventIds == null)
            {
                completeEventIds = new List<string>();
            }
            else
            {
                // Copies the array into a list so the ID can be appended; a new array is written
                // back afterwards.
                completeEventIds = new List<string>(this.PlayerData.MinimapCompletedEventIds);
            }

            if (completeEventIds.Contains(currentEventId))
            {
                return;
            }

            completeEventIds.Add(currentEventId);
            this.PlayerData.MinimapCompletedEventIds = completeEventIds.ToArray();
            this.PlayerData.MinimapActiveEventId = string.Empty;
            this.PlayerData.MinimapActiveEventId = string.Empty;

            FtuePopupShown = false;

            this.PlayerData.MinimapLastLevelOutcome = string.Empty;
            this.PlayerData.MinimapLevelResults = new LevelResult[0];
            // The outcome timestamp is updated only when server time is available; otherwise the
            // previous value stays.
            if (ServerTime.isServerTimeFetched)
            {
                this.PlayerData.MinimapLastLevelOutcomeTimeTicks = ServerTime.GetCurrentServerDateTime().Ticks;
            }
            // These go through the properties, which write the same PlayerData fields.
            this.LevelNumberCompleted = 0;

            this.RunningOutOfTimeShown = false;

            this.PlayerData.MinimapHasVisitedScene = false;
            this.PlayerData.MinimapTimeEventStartedTicks = 0;

            this.RewardsGivenForActiveEvent = false;

            m_saveService.Save();
        }
        #endregion
    }
}
