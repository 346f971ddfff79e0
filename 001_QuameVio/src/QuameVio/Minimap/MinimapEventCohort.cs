using System;
using System.Collections.Generic;
using QuameVio.ZallaVan;
using UnityEngine;

namespace QuameVio.Minimap
{
    [Serializable]
    public class MinimapEventCohort
    {
        public string name = "CONTROL";
        public List<MinimapEventData> minimapEvents = new List<MinimapEventData>();

        /// <summary>
        /// Returns the first event whose ID matches exactly, or null when the id is empty, the list
        /// is empty, or nothing matches.
        /// </summary>
        public MinimapEventData GetMinimapEventData(string minimapEventId)
        {
            if (string.IsNullOrEmpty(minimapEventId))
            {
                LogIt.Error(this, "Cannot GetMinimapEventData a missing or null minimapEventId");
                return null;
            }

            if (minimapEvents == null || minimapEvents.Count <= 0)
            {
                string error = "minimapEvents doesn't seem to have any MinimapEventData for " + name + ". minimapEvents.Count: ";
                error += (minimapEvents == null) ? "null" : minimapEvents.Count.ToString();

                LogIt.Error(this, error);
                return null;
            }

            for (int i = 0; i < minimapEvents.Count; ++i)
            {
                if (minimapEvents[i].ID == minimapEventId)
                {
                    LogIt.Garth(this, "minimapEvent with id " + minimapEventId + " has an end time of " + minimapEvents[i].parsedEndTime);
                    return minimapEvents[i];
                }
            }

            Debug.LogWarning("Cannot find Minimap event info for " + minimapEventId);
            return null;
        }

        /// <summary>
        /// The main reason for sorting is to make sure that End Date Time is super important.  So sort it by Reverse ID
        /// Also sort it because sometimes the End Date is the same for one event as another - and so we'll also want the
        /// latest minimap event available to our game to come first in the sort.  Assuming that the ID is strictly ordered
        /// smallest to greatest we'll use this assumption as our sorting factor.
        /// </summary>
        public void Sort()
        {
            bool needsSorting = true;
            while (needsSorting)
            {
                needsSorting = false;
                for (int i = 1; i < minimapEvents.Count; ++i)
                {
                    // Ordinal comparison goes character by character, so "10" sorts before "9".
                    // IDs need equal length or zero padding for this to follow numeric order.
                    int comparison = String.CompareOrdinal(minimapEvents[i].ID, minimapEvents[i - 1].ID);
                    if (comparison > 0)
                    {
                        var swap = minimapEvents[i - 1];
                        minimapEvents[i - 1] = minimapEvents[i];
                        minimapEvents[i] = swap;
                        needsSorting = true;
                    }
                }
            }

            // Second pass is now sorting by requiredLevel
            needsSorting = true;
            while (needsSorting)
            {
                needsSorting = false;
                for (int i = 1; i < minimapEvents.Count; ++i)
                {
                    if (minimapEvents[i].requiredLevel > minimapEvents[i - 1].requiredLevel)
                    {
                        var swap = minimapEvents[i - 1];
                        minimapEvents[i - 1] = minimapEvents[i];
                        minimapEvents[i] = swap;
                        needsSorting = true;
                    }
                }
            }
        }
    }
}
