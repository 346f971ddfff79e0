/*
 * Decides which minimap event, if any, is active for the player, and keeps that event's data and
 * files available. Start runs a coroutine that fetches the event database from the CDN, with
 * retries, into a static field shared by all instances. It then waits for a model supplied through
 * Init and for a current event, and requests that event's files. GetActiveEvent prefers the
 * model's ActiveEventId while that event is not completed. Otherwise it picks the first event in
 * the player's cohort whose time window contains server time, then checks level and
 * already-downloaded files. Its result, null included, is cached per frame, and the static
 * properties reach it through Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Sony;
using QuameVio.ServerService;
using QuameVio.Utilites;
using QuameVio.ZallaVan;
using UnityEngine;

using File = System.IO.File;

namespace QuameVio.Minimap
{
    public class MinimapEventManager : MonoBehaviour
    {
        #region Static Variables
        /// <summary>
        /// Set in Awake; the last manager to wake replaces any earlier one. The static properties
        /// below dereference it, so they throw if no manager has woken yet.
        /// </summary>
        public static MinimapEventManager Instance { get; private set; }
        /// <summary>
        /// Static, so a database loaded by one manager is reused by later ones; LoadEventDatabase
        /// skips the download when it is already set.
        /// </summary>
        static MinimapEventDatabase m_minimapEventDatabase = null;
        #endregion

        #region Inspector Variables
        [SerializeField]
        MinimapEventDatabase m_locaMinimapDatabase;

        [SerializeField]
        bool m_lockToLocal = false;
        #endregion

        #region Member Variables

        /// <summary>
        /// Per-frame cache for GetActiveEvent. The result (null included) is reused while
        /// Time.frameCount equals m_dataCachedFrameNumber, so many property reads in one frame do
        /// the lookup only once.
        /// </summary>
        MinimapEventData m_dataCachedThisFrame = null;
        int m_dataCachedFrameNumber = 0;

        #endregion

        /// <summary>
        /// Used as the fallback cohort, also by MinimapEventDatabase.GetMinimapEventInfo.
        /// </summary>
        public const string DefaultCohortName = "CONTROL";
        public const string RogueLikeCohortName = "A";
        /// <summary>
        /// Requested from the CDN by LoadFromCdnRoutine and read with LoadFromJsonFile.
        /// </summary>
        const string JSON_FILENAME = "MinimapEventDatabase.json";


        /// <summary>
        /// Supplied only by Init. Until then, GetActiveEvent returns null and
        /// PriorityDownloadCurrentEventFiles keeps waiting.
        /// </summary>
        IMinimapModel Model { get; set; }

        #region Monobehaviour Methods
        /// <summary>
        /// Logs when a second manager wakes, but that manager still takes over Instance.
        /// </summary>
        void Awake()
        {
            if (Instance != null)
            {
                LogIt.Error("MinimapEventManager", "CreateInstance is running twice!");
            }
            Instance = this;
        }

        public MinimapEventData GetActiveEvent()
        {
            // Every exit below writes both cache fields together, so a later call in the same
            // frame returns the same answer.
            if (m_dataCachedFrameNumber == Time.frameCount)
            {
                return m_dataCachedThisFrame;
            }

            // No event can be chosen without the model, the database and server time; the null
            // answer is still cached for this frame.
            if (Model == null || m_minimapEventDatabase == null || !ServerTime.isServerTimeFetched)
            {
                m_dataCachedThisFrame = null;
                m_dataCachedFrameNumber = Time.frameCount;
                return null;
            }

            string cohortName = Model.Cohort;

            // first check if we are already in an event
            if (!string.IsNullOrEmpty(Model.ActiveEventId))
            {
                // Model has ACTIVE EVENT ID (which is set when we choose to go to the minimap)
                MinimapEventData possibleActiveEvent = GetMinimapEventData(Model.ActiveEventId, cohortName);
                // An event the player already entered is kept without checking its time window,
                // level or downloads. It only has to be in the cohort's version-filtered list and
                // absent from CompletedEventIds.
                if (possibleActiveEvent != null)
                {
                    // worthy of investigation
                    bool possibleActiveEventWasComplete = false;
                    if(Model.CompletedEventIds != null)
                    {
                        for (int i = 0; i < Model.CompletedEventIds.Length; i++)
                        {
                            if (Model.CompletedEventIds[i] == possibleActiveEvent.ID)
                            {
                                possibleActiveEventWasComplete = true;
                                break;
                            }
                        }
                    }

                    if (!possibleActiveEventWasComplete)
                    {
                        // we just found our current event!
                        m_dataCachedThisFrame = possibleActiveEvent;
                        m_dataCachedFrameNumber = Time.frameCount;
                        return possibleActiveEvent;
                    }
                }
            }

            // Let's see if there are one or more events across the multiple cohorts
            MinimapEventData validEvent = FindCurrentAndLevelRequirementMetEvents();
            // FindCurrentAndLevelRequirementMetEvents already applies the time window and the
            // level check; the chain below adds the download and reward checks, and each failure
            // caches null.
            if (validEvent == null)
            {
                m_dataCachedThisFrame = null;
                m_dataCachedFrameNumber = Time.frameCount;
                return null;
            }
            else if (!LevelRequirementMet(validEvent))
            {
                LogIt.Garth(this, "Level requirement not met.");
                m_dataCachedThisFrame = null;
                m_dataCachedFrameNumber = Time.frameCount;
                return null;
            }
            else if (!DownloadRequirementMet(validEvent))
            {
                LogIt.Garth(this, "Download requirement not met");
                m_dataCachedThisFrame = null;
                m_dataCachedFrameNumber = Time.frameCount;
                return null;
            }
            else if (!RewardRequirementMet(validEvent))
            {
                LogIt.Garth(this, "Reward requirement not met");
                m_dataCachedThisFrame = null;
                m_dataCachedFrameNumber = Time.frameCount;
                return null;
            }
            else
            {
                m_dataCachedThisFrame = validEvent;
                m_dataCachedFrameNumber = Time.frameCount;
                return validEvent;
            }
        }

        #region Properties

        /// <summary>
        /// Passes for any non-null event; no other reward condition is checked here.
        /// </summary>
        bool RewardRequirementMet(MinimapEventData currentEvent)
        {
            return currentEvent != null;
        }

        /// <summary>
        /// True only if every TextureData filename, every level file and every non-empty
        /// RequiredCdnFilenames entry has a local path from DownloadManager; the first missing file
        /// returns false. Null arrays count as nothing to check. Empty names are skipped only in
        /// RequiredCdnFilenames.
        /// </summary>
        bool DownloadRequirementMet(MinimapEventData currentEvent)
        {
            if (currentEvent == null)
            {
                LogIt.Error("MinimapEventManager", "null currentEvent");
                return false;
            }

            // if something is missing, we don't have a requirement met
            if (currentEvent.TextureData != null)
            {
                foreach (var textureIdAndFilename in currentEvent.TextureData)
                {
                    string localPath = DownloadManager.Instance.GetLocalPath(textureIdAndFilename.Filename);
                    if (string.IsNullOrEmpty(localPath))
                    {
                        LogIt.Mukul("File not downloaded:" + textureIdAndFilename.Filename, null);
                        return false;
                    }
                }
            }

            if (currentEvent.levelsFileList != null)
            {
                for (int i = 0; i < currentEvent.levelsFileList.Length; i++)
                {
                    var filename = currentEvent.levelsFileList[i];
                    string localPath = DownloadManager.Instance.GetLocalPath(filename);
                    if (string.IsNullOrEmpty(localPath))
                    {
                        LogIt.Mukul("File not downloaded:" + filename, null);
                        return false;
                    }
                }
            }

            if (currentEvent.RequiredCdnFilenames != null)
            {
                for (int i = 0; i < currentEvent.RequiredCdnFilenames.Length; i++)
                {
                    string filename = currentEvent.RequiredCdnFilenames[i];
                    if (string.IsNullOrEmpty(filename))
                    {
                        continue;
                    }

                    string localPath = DownloadManager.Instance.GetLocalPath(filename);
                    if (string.IsNullOrEmpty(localPath))
                    {
                        LogIt.Garth(this, "Missing file " + filename);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Example: requiredLevel 17 passes once HighestMainGameLevelNumberCompleted reaches 17 and
        /// fails at 16. A missing model also fails.
        /// </summary>
        bool LevelRequirementMet(MinimapEventData currentEvent)
        {
            if (currentEvent == null || Model == null)
            {
                return false;
            }
            return currentEvent.requiredLevel <= Model.HighestMainGameLevelNumberCompleted;
        }

        /// <summary>
        /// Returns the first event, in list order, whose start is at or before server time and
        /// whose end is after it. It skips nulls, events with unparsed times and completed IDs.
        /// Example: an event running 04:00–07:30 matches at 04:00 and 07:29 but not at 07:30.
        /// ignoreServerTime only bypasses the fetched check; the current server time is still read.
        /// </summary>
        MinimapEventData FindCurrentEvent(List<MinimapEventData> events, bool ignoreServerTime = false)
        {
            if (events == null || Model == null || (!ignoreServerTime && !ServerTime.isServerTimeFetched))
            {
                LogIt.Garth("MinimapEventManager", "FindCurrentEvent is returning null because something is null or ServerTime is not fetched.");
                return null;
            }

            // CURRENT -> return that event, unless we completed it
            DateTime currentServerTime = ServerTime.GetCurrentServerDateTime();

            // Copied into a List so Contains can be used; a null array means nothing has been
            // completed.
            var completedEventsIds = Model.CompletedEventIds == null
                ? new List<string>()
                : new List<string>(Model.CompletedEventIds);

            for (int i = 0; i < events.Count; i++)
            {
                var e = events[i];

                if (e == null)
                {
                    continue;
                }

                if (!e.parsedStartTime.HasValue || !e.parsedEndTime.HasValue)
                {
                    LogIt.Error("MinimapEventManager", "null parsedStartTime or null parsedEndTime for event " + e.ID);
                    continue;
                }

                if (e.parsedStartTime.Value > currentServerTime)
                {
                    // future event
                }
                else if (currentServerTime < e.parsedEndTime.Value)
                {
                    if (completedEventsIds.Contains(e.ID))
                    {
                        continue;
                    }

                    // current event
                    return e;
                }
            }

            // no event is running right now
            return null;
        }

        /// <summary>
        /// Unlike FindCurrentEvent, both bounds are strict here, so this is false at the exact
        /// start time. It is also false when either parsed time is null, because comparisons with a
        /// null nullable give false.
        /// </summary>
        public static bool isActive
        {
            get
            {
                MinimapEventData activeEvent = Instance.GetActiveEvent();
                if (!ServerTime.isServerTimeFetched || activeEvent == null || m_minimapEventDatabase == null)
                {
                    return false;
                }

                DateTime now = ServerTime.GetCurrentServerDateTime();
                return now > activeEvent.parsedStartTime && now < activeEvent.parsedEndTime;
            }
        }

        /// <summary>
        /// Null when there is no active event, no server time or no parsed end time. It can be
        /// negative for an event kept through ActiveEventId after its end.
        /// </summary>
        public static TimeSpan? timeRemaining
        {
            get
            {
                MinimapEventData activeEvent = Instance.GetActiveEvent();
                if (activeEvent == null || !ServerTime.isServerTimeFetched)
                {
                    return null;
                }

                return activeEvent.parsedEndTime - ServerTime.GetCurrentServerDateTime();
            }
        }

        /// <summary>
        /// Empty when there is no active event, and "00:00:00" when the remaining time is missing
        /// or not positive. Days fold into the hours field, so 1 day 2 h 3 min 4 s shows as
        /// "26:03:04", and hours can run past two digits.
        /// </summary>
        public static string TimeRemainingText
        {
            get
            {
                string timeRemainingText = string.Empty;
                MinimapEventData activeEvent = Instance.GetActiveEvent();
                if (activeEvent != null)
                {
                    // Update the Timer Text
                    if (timeRemaining != null && timeRemaining.Value.TotalSeconds > 0)
                    {
                        // **a.** Single-day events should show hours:minutes:seconds.
                        timeRemainingText = string.Format("{0:00}:{1:00}:{2:00}",
                                             timeRemaining.Value.Hours + (timeRemaining.Value.Days * 24),
                                             timeRemaining.Value.Minutes,
                                             timeRemaining.Value.Seconds);
                    }
                    else
                    {
                        timeRemainingText = "00:00:00";
                    }
                }

                return timeRemainingText;
            }
        }

        /// <summary>
        /// Count of the active event's level files, or 0 when there is no active event or no list.
        /// </summary>
        public static int numberOfLevels
        {
            get
            {
                MinimapEventData activeEvent = Instance.GetActiveEvent();
                return activeEvent == null || activeEvent.levelsFileList == null
                    ? 0
                    : activeEvent.levelsFileList.Length;
            }
        }

        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// Always returns a new list: the database's version-filtered copy for the cohort, minus
        /// null entries. The list is empty while the database has not loaded.
        /// </summary>
        public List<MinimapEventData> GetMinimapEvents(string cohort = DefaultCohortName)
        {
            List<MinimapEventData> returnData = new List<MinimapEventData>();

            if (m_minimapEventDatabase == null)
            {
                LogIt.Error(this, "Unexpected null data");
                return returnData;
            }

            List<MinimapEventData> cohortData = m_minimapEventDatabase.GetMinimapEventsForCohort(cohort);

            for (int i = 0; i < cohortData.Count; i++)
            {
                MinimapEventData ided = cohortData[i];
                if (ided == null)
                {
                    LogIt.Error(this, "Came across a null data[n].");
                    continue;
                }
                returnData.Add(ided);
            }

            return returnData;
        }

        /// <summary>
        /// Linear search by ID through GetMinimapEvents, so events below their minVersion are never
        /// found. Returns the first match, or null.
        /// </summary>
        public MinimapEventData GetMinimapEventData(string minimapEventId, string cohort = DefaultCohortName)
        {
            var items = GetMinimapEvents(cohort);
            for (int i = 0; i < items.Count; i++)
            {
                MinimapEventData test = items[i];
                if (test.ID == minimapEventId)
                {
                    return test;
                }
            }

            return null;
        }

        #endregion

        #region Private Methods

        void Start()
        {
            StartCoroutine(InitializationRoutine());
        }

        /// <summary>
        /// Loads the database, then requests the current event's files. The prefetch waits until an
        /// event exists, so the hourly loop starts only after one has been found.
        /// </summary>
        IEnumerator InitializationRoutine()
        {
            yield return StartCoroutine(LoadEventDatabase());
            yield return StartCoroutine(PriorityDownloadCurrentEventFiles());

            while (true)
            {
                yield return new WaitForSeconds(3600);
                // Let's make sure we are using the latest JSON
                yield return LoadFromCdnRoutine();
                yield return StartCoroutine(PriorityDownloadCurrentEventFiles());
            }
        }

        /// <summary>
        /// Polls every second for the model, then retries FindCurrentAndLevelRequirementMetEvents
        /// with a delay that doubles from 1 s up to a 3600 s cap (1, 2, 4, … 2048, then 3600). Once
        /// an event is found, a normal-priority CdnRequest is created for each texture, level and
        /// required CDN file. The requests are not yielded on, so the coroutine ends as soon as
        /// they are created.
        /// </summary>
        IEnumerator PriorityDownloadCurrentEventFiles()
        {
            // wait for the model to be sent
            while (Model == null)
            {
                yield return new WaitForSeconds(1f);
            }

            // wait until we find an event
            MinimapEventData event_ = null;
            float secondsUntilNextAttempt = 1f;
            while (event_ == null)
            {
                event_ = this.FindCurrentAndLevelRequirementMetEvents();
                if (event_ == null)
                {
                    yield return new WaitForSeconds(secondsUntilNextAttempt);
                    secondsUntilNextAttempt = Mathf.Min(2*secondsUntilNextAttempt, 3600);
                }
            }

            // A missing TextureData is only logged; the level and CDN files are still requested.
            if (event_.TextureData == null)
            {
                LogIt.Error(this, "Somehow we received an active event with null TextureData.");
            }
            else
            {
                foreach (var textureIdAndFilename in event_.TextureData)
                {
                    new CdnRequest(textureIdAndFilename.Filename, Priority.Normal);
                }
            }

            if (event_.levelsFileList != null)
            {
                foreach (var s in event_.levelsFileList)
                {
                    new CdnRequest(s, Priority.Normal);
                }
            }

            if (event_.RequiredCdnFilenames != null)
            {
                foreach (var s in event_.RequiredCdnFilenames)
                {
                    new CdnRequest(s, Priority.Normal);
                }
            }
        }

        /// <summary>
        /// Reads Model.Cohort without a null check, so a model must already be set; the callers in
        /// this class check for it or wait for it first. Returns the cohort's current event only if
        /// its level requirement is met, otherwise null.
        /// </summary>
        MinimapEventData FindCurrentAndLevelRequirementMetEvents()
        {
            if (m_minimapEventDatabase == null)
            {
                LogIt.Error("MinimapEventManager", "null m_minimap");
                return null;
            }

            if (!ServerTime.isServerTimeFetched)
            {
                return null;
            }

            var cohortName = Model.Cohort;
            var events = m_minimapEventDatabase.GetMinimapEventsForCohort(cohortName);

            MinimapEventData validEvent = FindCurrentEvent(events);

            if(validEvent == null)
            {
                return null;
            }

            if(!LevelRequirementMet(validEvent))
            {
                return null;
            }

            return validEvent;
        }

        /// <summary>
        /// Skips loading when the static database already exists, for example from an earlier
        /// manager.
        /// </summary>
        IEnumerator LoadEventDatabase()
        {
            if (m_minimapEventDatabase != null)
            {
                yield break;
            }

            yield return StartCoroutine(LoadFromCdnRoutine());
        }

        /// <summary>
        /// Loops until the static database is set. Each pass requests the file from the CDN and, if
        /// the download succeeds and the local file exists, loads it into a new database. Any
        /// exception while loading resets the field to null so the next pass retries. A successful
        /// load breaks out before waiting; otherwise the wait doubles from 1 s up to 3600 s.
        /// </summary>
        IEnumerator LoadFromCdnRoutine()
        {
            float retryWaitTime = 1f;
            while (m_minimapEventDatabase == null)
            {
                var cdnRequest = new CdnRequest(JSON_FILENAME, Priority.Normal);
                yield return cdnRequest;
                bool hadError = !string.IsNullOrEmpty(cdnRequest.Error);
                bool fileExists = !hadError && !string.IsNullOrEmpty(cdnRequest.LocalPath) && File.Exists(cdnRequest.LocalPath);

                if (!hadError && fileExists)
                {
                    try
                    {
                        if (m_minimapEventDatabase == null)
                        {
                            m_minimapEventDatabase = ScriptableObject.CreateInstance<MinimapEventDatabase>();
                        }
                        m_minimapEventDatabase.LoadFromJsonFile(cdnRequest.LocalPath);
                        if (m_minimapEventDatabase != null)
                        {
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        LogIt.Error("MinimapEventManager", e.Message);
                        m_minimapEventDatabase = null;
                    }
                }

                yield return new WaitForSeconds(retryWaitTime);
                retryWaitTime = Mathf.Min(2 * retryWaitTime, 3600);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// True when the model's completed minimap level count has reached the active event's level
        /// count and rewards are not yet marked as given. Example: with 5 level files,
        /// LevelNumberCompleted 5 and RewardsGivenForActiveEvent false, it returns true. With no
        /// active event, numberOfLevels is 0, so only the rewards flag decides.
        /// </summary>
        public bool ShouldRewardUserForTheCurrentEvent()
        {
            if (Model == null)
            {
                LogIt.Error(this, "null Model. ShouldRewardUserForTheCurrentEvent() is returning false.");
                return false;
            }

            var youCompletedALevelForThisEventId = Model.LevelNumberCompleted >= numberOfLevels;
            var needToRewardUser = !Model.RewardsGivenForActiveEvent;

            return youCompletedALevelForThisEventId && needToRewardUser;
        }

        /// <summary>
        /// Supplies the model that event selection needs. It may run before or after Start, because
        /// PriorityDownloadCurrentEventFiles polls until it is set.
        /// </summary>
        public void Init(IMinimapModel model)
        {
            this.Model = model;
        }
        #endregion
    }
}
