/*
 * Leaderboard row that pairs a social user with a score; CompareTo sorts rows from highest score
 * to lowest, so 500 comes before 300.
 */
using System;

namespace QuameVio.BubbleShooter
{
    public class LeaderboardEntry : IComparable<LeaderboardEntry>
    {
        public SocialUserData userData;
        public int score;

        public int CompareTo(LeaderboardEntry other)
        {
            if (score > other.score)
            {
                return -1;
            }
            else if (score < other.score)
            {
                return 1;
            }
            return 0;
        }
    }
}
