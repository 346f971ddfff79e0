/*
 * Holds the serialized list of event cohorts and answers lookups against it. A cohort name selects
 * the first cohort with that name, and that cohort's events are copied into a fresh list that
 * keeps only events whose minVersion the running app version satisfies. Single-event lookups by ID
 * use the cohort's own lookup and skip the version filter. The editor methods round-trip the
 * cohort list through serialized text passed through Encryption on save and load, replacing the
 * whole list, and can fill every existing cohort with generated test events. Lookup failures are
 * logged and answered with an empty list or null rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FullInspector;
using UnityEngine;

using IOPath = System.IO.Path;
using File = System.IO.File;
using Debug = UnityEngine.Debug;

namespace QuameVio.Minimap
{
    public class MinimapEventDatabase : ScriptableObject
    {
        #region Inspector Variables
        /// <summary>
        /// Serialized cohort list, replaced as a whole by LoadFromJsonString. Lookups treat null
        /// and empty alike: they log and return nothing.
        /// </summary>
        public List<MinimapEventCohort> cohorts = new List<MinimapEventCohort>();
        #endregion

        #region Static Variables
        static bool _stopLogSpam = false;
        #endregion


        #region Constructor
        public MinimapEventDatabase()
        {
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// Never returns null: a missing name, an empty database or an unknown cohort each give a
        /// new empty list. When several cohorts share a name, only the first is used.
        /// </summary>
        public List<MinimapEventData> GetMinimapEventsForCohort(string cohortName)
        {
            if (string.IsNullOrEmpty(cohortName))
            {
                LogIt.Error(this, "Cannot GetMinimapEventsForCohort for a missing cohortName");
                return new List<MinimapEventData>();
            }

            if(cohorts == null || cohorts.Count <= 0)
            {
                LogIt.Warn("MinimapEventDatabase doesn't seem to have any Cohorts.");
                return new List<MinimapEventData>();
            }

            for (int i = 0; i < cohorts.Count; i++)
            {
                if (cohorts[i].name == cohortName)
                {
                    // Returns a copy, so callers can change the list without touching the
                    // serialized cohort.
                    return CopyAndCleanList(cohorts[i].minimapEvents);
                }
            }

            LogIt.Error(this, "Could not find cohortName " + cohortName);
            return new List<MinimapEventData>();
        }

        /// <summary>
        /// Builds a new list of the events that pass MeetsVersionRequirement, in their original
        /// order. Null entries fail that check and are dropped, and a null source gives an empty
        /// list.
        /// </summary>
        private static List<MinimapEventData> CopyAndCleanList(List<MinimapEventData> minimapEvents)
        {
            var copy = new List<MinimapEventData>();

            if (minimapEvents == null)
            {
                return copy;
            }

            for (int i = 0; i < minimapEvents.Count; i++)
            {
                if (MeetsVersionRequirement(minimapEvents[i]))
                {
                    copy.Add(minimapEvents[i]);
                }
            }

            return copy;
        }

        /// <summary>
        /// Compares Application.version with the event's minVersion using System.Version. An empty
        /// minVersion always passes. One that System.Version cannot parse, such as a bare "1" (it
        /// needs at least major.minor), always fails. An unparsable app version is treated as
        /// 0.0.0, which fails any minVersion above that. Example: app "1.6.0" passes minVersion
        /// "1.2" but fails "1.10", because components compare as numbers and 6 &lt; 10.
        /// </summary>
        private static bool MeetsVersionRequirement(MinimapEventData minimapEventData)
        {
            const string TAG = "MinimapDatabase";

            if (minimapEventData == null)
            {
                LogIt.Error(TAG, "null minimapEventData");
                return false;
            }

            // The app version is parsed again on every call, so it is parsed once per event
            // checked.
            string appVersionString = Application.version.Trim();
            if (string.IsNullOrEmpty(appVersionString))
            {
                LogIt.Error(TAG, "Unexpected appVersionString " + appVersionString);
                appVersionString = "0.0.0";
            }

            Version appVersion;
            try
            {
                appVersion = new Version(appVersionString);
            }
            catch (Exception e)
            {
                LogIt.Error(TAG, "Unable to parse appVersionString " + appVersionString + ". Received " + e + ": " + e.Message);
                appVersion = new Version(0, 0, 0);
            }

            string minimapMinVersionString = minimapEventData.minVersion;
            if (string.IsNullOrEmpty(minimapMinVersionString))
            {
                return true;
            }

            Version minimapMinVersion;
            try
            {
                minimapMinVersion = new Version(minimapMinVersionString);
            }
            catch (Exception e)
            {
                LogIt.Error(TAG, "Unable to parse minimapMinVersionString. Received " + e + ": " + e.Message);
                return false;
            }

            return appVersion >= minimapMinVersion;
        }

        /// <summary>
        /// Unlike GetMinimapEventsForCohort, this falls back to the default cohort name when none
        /// is given, and it takes the event from the cohort's GetMinimapEventData without the
        /// minVersion filter. Only the first cohort with the matching name is searched. If the ID
        /// is missing there, it logs that cohort's IDs and returns null instead of trying later
        /// cohorts.
        /// </summary>
        public MinimapEventData GetMinimapEventInfo(string minimapEventId, string cohortName)
        {
            if (string.IsNullOrEmpty(minimapEventId))
            {
                LogIt.Error(this, "Cannot GetMinimapEventInfo of a missing minimapEventId");
                return null;
            }

            if (string.IsNullOrEmpty(cohortName))
            {
                LogIt.Error(this, "Missing cohortName.");
                cohortName = MinimapEventManager.DefaultCohortName;
            }

            if (cohorts == null || cohorts.Count <= 0)
            {
                Debug.LogWarning("MinimapEventDatabase doesn't seem to have any Cohorts.");
                return null;
            }

            for (int i = 0; i < cohorts.Count; i++)
            {
                if (cohorts[i].name != cohortName)
                {
                    continue;
                }

                MinimapEventData returnEvent = cohorts[i].GetMinimapEventData(minimapEventId);
                if (returnEvent == null)
                {
                    string ids = GetIdsString(cohorts[i]);
                    LogIt.Error(this, "Could not find sData for minimap Event Id " + minimapEventId + " and cohortName " + cohortName + ". ids: " + ids);
                    return null;
                }
                return returnEvent;
            }

            LogIt.Error(this, Time.frameCount + " Cannot find Minimap Event Info for " + minimapEventId);
            return null;
        }

        /// <summary>
        /// Formats a cohort's event IDs for log messages. It gives "null" for a missing cohort or
        /// event list, "empty" for no events, and otherwise the IDs joined by ", ", e.g. "A, B, C".
        /// </summary>
        static string GetIdsString(MinimapEventCohort cohort)
        {
            if (cohort == null || cohort.minimapEvents == null)
            {
                if (cohort == null || (cohort.minimapEvents == null))
                {
                    return "null";
                }
            }

            if (cohort.minimapEvents.Count <= 0)
            {
                return "empty";
            }

            string returnString = string.Empty;
            for (int i = 0; i < cohort.minimapEvents.Count; i++)
            {
                returnString += cohort.minimapEvents[i].ID;
                if (i < cohort.minimapEvents.Count - 1)
                {
                    returnString += ", ";
                }
            }

            return returnString;
        }
        #endregion

        #region Editor Methods

        /// <summary>
        /// Takes a path without extension and appends ".json". The file holds the serialized
        /// cohorts after Encryption.Encrypt, not plain JSON. File errors propagate to the caller.
        /// </summary>
        public void SaveToJson(string filename)
        {
            LogIt.Log(this, "SavingToJson(" + filename + ")");
            string JSONtext = SerializationHelpers.SerializeToContent<List<MinimapEventCohort>, JsonNetSerializer>(cohorts);
            JSONtext = Encryption.Encrypt(JSONtext);
            File.WriteAllText(filename + ".json", JSONtext);
        }

        /// <summary>
        /// Takes the full path including its extension, unlike SaveToJson. Read, decrypt or parse
        /// failures throw to the caller; MinimapEventManager catches them and retries.
        /// </summary>
        public void LoadFromJsonFile(string pathToJsonFileWithExtension)
        {
            string json = File.ReadAllText(pathToJsonFileWithExtension);
            LoadFromJsonString(json);
        }

        void LoadFromJsonString(string json)
        {
            // Undoes the Encrypt step of SaveToJson, so it has to run before deserializing.
            json = Encryption.Decrypt(json);
            // The deserialized list replaces cohorts entirely; nothing is merged with the previous
            // contents.
            cohorts = SerializationHelpers.DeserializeFromContent<List<MinimapEventCohort>, JsonNetSerializer>(json);
        }

        /// <summary>
        /// Overwrites the events of every existing cohort with 180 generated events, first creating
        /// any null cohort object or event list. It adds no cohorts, so an empty cohort list stays
        /// empty.
        /// </summary>
        public void GenerateTestEvents()
        {
            if(cohorts == null)
            {
                return;
            }

            for (int j = 0; j < cohorts.Count; j++)
            {
                if (cohorts[j] == null)
                {
                    cohorts[j] = new MinimapEventCohort();
                }

                if (cohorts[j].minimapEvents == null)
                {
                    cohorts[j].minimapEvents = new List<MinimapEventData>();
                }

                List<MinimapEventData> allData = cohorts[j].minimapEvents;
                // Any events already in the cohort are discarded.
                allData.Clear();

                // starting
                DateTime now = DateTime.UtcNow;
                // Starts at midnight of the current UTC day; the new DateTime has its Kind left
                // unspecified.
                DateTime then = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                // Each event lasts 3h30m and a new one starts every 4 hours, so 180 events cover
                // 720 hours, or 30 days. Event 0 runs 00:00–03:30 and event 1 runs 04:00–07:30.
                // IDs embed the start time's Ticks, so they are unique within a cohort.
                for (int i = 0; i < 180; i++)
                {
                    MinimapEventData eventData = new MinimapEventData()
                    {
                        endDateTime = (then + new TimeSpan(3, 30, 0)).ToString(CultureInfo.InvariantCulture),
                        eventFtueBlurb_id = "MiniMapEvent_FTUE_BlurbGeneric",
                        header_id = "Minimap_FTUE_HeaderGeneric",
                        ID = "Cruise_Event_" + then.Ticks,
                        levelsFileList = new string[]
                    {
                    "CruiseShip1_Level1.bytes",
                    "CruiseShip1_Level2.bytes",
                    "CruiseShip1_Level3.bytes",
                    "CruiseShip1_Level4.bytes",
                    "CruiseShip1_Level5.bytes"
                    },
                        loadFilesBeforeSceneLoad = new Dictionary<string, List<string>>(),
                        minVersion = "1.2",
                        RequiredCdnFilenames = new string[]
                    {
                        "ZallaVan_CruiseShip_DefaultMusic.mp3"
                    },
                        requiredLevel = 17,
                        startDateTime = then.ToString(CultureInfo.InvariantCulture),
                        TextureData = new TextureIdAndFilename[]
                    {
                        new TextureIdAndFilename("UIAtlas", "1.6_Fall_UICDN.png"),
                        new TextureIdAndFilename("ContentAtlas", "1.6_Fall_CDN.png"),
                        new TextureIdAndFilename("UITxt", "1.6_Fall_UICDN.txt"),
                        new TextureIdAndFilename("ContentTxt", "1.6_Fall_CDN.txt"),
                        new TextureIdAndFilename("BGTxt", "1.6_Fall_BgCDN.txt"),
                        new TextureIdAndFilename("BGAtlas", "1.6_Fall_BgCDN.png")
                    }
                    };

                    allData.Add(eventData);

                    then += new TimeSpan(4, 0, 0);
                }
            }
        }
        #endregion

    }
}
