/*
 * Map leaderboard row that pairs a social user with the highest completed level index. Unlike
 * LeaderboardEntry, CompareTo sorts in ascending order, so indices 7 and 3 sort as 3, then 7.
 */
using System;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public class MapLeaderboardEntry : IComparable<MapLeaderboardEntry>
    {
        public SocialUserData userData;
        public int highestCompletedLevelIndex;

        public int CompareTo(MapLeaderboardEntry other)
        {
            if (highestCompletedLevelIndex > other.highestCompletedLevelIndex)
            {
                return 1;
            }
            else if (highestCompletedLevelIndex < other.highestCompletedLevelIndex)
            {
                return -1;
            }
            return 0;
        }
    }
}
