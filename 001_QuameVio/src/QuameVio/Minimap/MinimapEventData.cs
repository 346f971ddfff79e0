/*
 * Holds one minimap event's settings as public fields filled by deserialization. These are the id,
 * minimum version, required level, text ids, start and end times as strings, per-scene file lists,
 * required file names and texture data. The parsed time properties turn the date strings into
 * DateTime values lazily and cache them. ToString dumps the id, both parsed times and the required
 * level for logging.
 */
using System;
using System.Collections.Generic;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.Minimap
{
    [Serializable]
    public class MinimapEventData
    {
        // formatted like "2017-04-01T00:00:00Z"
        private DateTime? m_parsedStartTime = null;
        private DateTime? m_parsedEndTime = null;

        // Would have ideally been readonly but we're using easy json deserialization.
        public string ID;

        public string minVersion;

        public int requiredLevel;

        public string header_id = string.Empty;
        public string eventFtueBlurb_id = string.Empty;

        public string startDateTime = "mm/dd/yyyy hh:mm:ss";
        public string endDateTime = "mm/dd/yyyy hh:mm:ss";
        public string[] levelsFileList = new string[5]; // Deprecated

        public string[] RequiredCdnFilenames;
        public Dictionary<string, List<string>> loadFilesBeforeSceneLoad = new Dictionary<string, List<string>>();
        public TextureIdAndFilename[] TextureData;

        /// <summary>
        /// Parses startDateTime on the first successful read and caches the result. While parsing
        /// fails it returns null and tries again on every access, so later edits to startDateTime
        /// count only until one parse succeeds.
        /// </summary>
        public DateTime? parsedStartTime
        {
            get
            {
                DateTime? parsedDateTime = m_parsedStartTime;
                DateTime dt;
                if (parsedDateTime == null && DateTime.TryParse(startDateTime, out dt))
                {
                    m_parsedStartTime = dt;
                }

                return m_parsedStartTime;
            }
        }

        /// <summary>
        /// Same lazy parse and cache as parsedStartTime, applied to endDateTime.
        /// </summary>
        public DateTime? parsedEndTime
        {
            get
            {
                DateTime? parsedDateTime = m_parsedEndTime;
                DateTime dt;
                if (parsedDateTime == null && DateTime.TryParse(endDateTime, out dt))
                {
                    m_parsedEndTime = dt;
                }

                return m_parsedEndTime;
            }
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(Dump("Minimap Event ID:", ID));
            sb.Append(Dump("parsedStartTime:", parsedStartTime));
            sb.Append(Dump("parsedEndTime:", parsedEndTime));
            sb.Append(Dump("requiredLevel:", requiredLevel));
            return sb.ToString();
        }

        /// <summary>
        /// Writes one line as label, colon and value; a null time prints as empty text.
        /// </summary>
        private string Dump(string name, object value)
        {
            return string.Format("{0}: {1}\n", name, value);
        }
    }
}
