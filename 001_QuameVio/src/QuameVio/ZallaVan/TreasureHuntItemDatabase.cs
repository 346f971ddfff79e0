/*
 * Holds the treasure-hunt items as a serialized list and answers lookups by level index or by
 * treasure id through two dictionaries built lazily from that list on first use. Lookups return
 * null or false for unknown keys, GetTreasures lists every item or those inside one world's level
 * range, and RemoveInvalidTreasures filters id arrays against the database. TreasureDataComparer
 * orders items by level index.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FullInspector.Internal;
using FullInspector;

namespace QuameVio.ZallaVan
{
    public class TreasureHuntItemDatabase : BaseScriptableObject
    {
        [SerializeField]
        private List<TreasureData> treasureDataList;

        /// <summary>
        /// Built once on first access and never rebuilt, so list edits after that point are not
        /// seen; a duplicate levelIndex in the list makes Add throw ArgumentException on that first
        /// access.
        /// </summary>
        private Dictionary<int, TreasureData> m_treasureDataDictionaryLevelIndex = null;
        private Dictionary<int, TreasureData> treasureDataDictionaryLevelIndex
        {
            get
            {
                if(m_treasureDataDictionaryLevelIndex == null)
                {
                    m_treasureDataDictionaryLevelIndex = new Dictionary<int, TreasureData>();
                    foreach(var treasureData in treasureDataList)
                    {
                        m_treasureDataDictionaryLevelIndex.Add(treasureData.levelIndex, treasureData);
                    }
                }
                return m_treasureDataDictionaryLevelIndex;
            }
        }

        /// <summary>
        /// Same lazy build keyed by treasureId; a duplicate id throws ArgumentException, and a null
        /// id throws ArgumentNullException when added.
        /// </summary>
        private Dictionary<string, TreasureData> m_treasureDataDictionaryTreasureId = null;
        private Dictionary<string, TreasureData> treasureDataDictionaryTreasureId
        {
            get
            {
                if (m_treasureDataDictionaryTreasureId == null)
                {
                    m_treasureDataDictionaryTreasureId = new Dictionary<string, TreasureData>();
                    foreach (var treasureData in treasureDataList)
                    {
                        m_treasureDataDictionaryTreasureId.Add(treasureData.treasureId, treasureData);
                    }
                }
                return m_treasureDataDictionaryTreasureId;
            }
        }

        /// <summary>
        /// Returns null when no treasure is placed on the level.
        /// </summary>
        public TreasureData GetTreasureData(int levelIndex)
        {
            if (treasureDataDictionaryLevelIndex.ContainsKey(levelIndex))
            {
                return treasureDataDictionaryLevelIndex[levelIndex];
            }
            else
            {
                return null;
            }
        }

        public TreasureData GetTreasureData(string treasureId)
        {
            if (treasureDataDictionaryTreasureId.ContainsKey(treasureId))
            {
                return treasureDataDictionaryTreasureId[treasureId];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a new array in list order, so callers can reorder it without changing the
        /// database.
        /// </summary>
        public TreasureData[] GetTreasures()
        {
            return treasureDataList.ToArray();
        }

        /// <summary>
        /// The end index is exclusive: for start 20 and end 40, levels 20 through 39 are checked,
        /// and only levels that have a treasure are added, in ascending level order.
        /// </summary>
        public TreasureData[] GetTreasures(int worldIndex)
        {
            int startLevelIndex = 0;
            int endLevelIndex = 0;
            LocalLevelDatabase.GetWorldLevelIndexes(worldIndex, out startLevelIndex, out endLevelIndex);

            List<TreasureData> outputList = new List<TreasureData>();
            for(int levelIndex = startLevelIndex; levelIndex < endLevelIndex; ++levelIndex)
            {
               if(treasureDataDictionaryLevelIndex.ContainsKey(levelIndex))
               {
                    outputList.Add(treasureDataDictionaryLevelIndex[levelIndex]);
                }
            }
            return outputList.ToArray();
        }

        public bool Contains(int levelIndex)
        {
            return treasureDataDictionaryLevelIndex.ContainsKey(levelIndex);
        }

        public bool Contains(string treasureId)
        {
            return treasureDataDictionaryTreasureId.ContainsKey(treasureId);
        }

        /// <summary>
        /// Keeps input order and repeated ids and drops unknown ones; for example [a, x, a] with
        /// only a known gives [a, a].
        /// </summary>
        public string[] RemoveInvalidTreasures(string[] treasureIds)
        {
            List<string> validTreasureIds = new List<string>();

            foreach (string treasureId in treasureIds)
            {
                if (Contains(treasureId))
                {
                    validTreasureIds.Add(treasureId);
                }
            }

            return validTreasureIds.ToArray();
        }
    }

    public class TreasureData
    {
        public string treasureId;
        public int levelIndex;
        public string name;
        public Sprite itemTexture;
    }
    
    /// <summary>
    /// Ascending by levelIndex; equal levels compare as 0, and a null item throws
    /// NullReferenceException.
    /// </summary>
    public class TreasureDataComparer : IComparer<TreasureData>
    {
        public int Compare(TreasureData x, TreasureData y)
        {
            if (x.levelIndex > y.levelIndex)
            {
                return 1;
            }
            else if (x.levelIndex < y.levelIndex)
            {
                return -1;
            }
            else
            {
                // X and Y have the same order
                return 0;
            }
        }
    }
}
