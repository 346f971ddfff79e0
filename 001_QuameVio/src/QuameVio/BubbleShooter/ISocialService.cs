/*
 * Declares the social-network service the game talks to: login state, friends, names, profile
 * pictures, leaderboards, score sharing, invites, lives and messages. Some calls report back
 * through callbacks, while the leaderboard, friend and name getters return their data at once.
 * InitializedEvent, LoginResultEvent and LogoutEvent let callers follow changes in state.
 */
using System;
using UnityEngine;
using QuameVio.ZallaVan;

namespace QuameVio.BubbleShooter
{
    public interface ISocialService
    {
        event Action InitializedEvent;
        event Action<bool> LoginResultEvent;
        event Action LogoutEvent;

        string userId { get; }
        bool isInitialized { get; }
        bool isLoggedInFromLastSession { get; }
        bool isLoggedIn { get; }

        void Login(string location, Action<bool> callback = null, bool incentivized = false);
        void Logout(string location);
        string[] GetFriends();
        void GetProfilePicture(string userId, Action<string, Texture2D> callback);
        string GetName(string userId = "");
        LeaderboardEntry[] GetLeaderboard(int levelIndex);
        LeaderboardEntry[] GetCruiseShipLeaderboard(int levelIndex);
        MapLeaderboardEntry[] GetMapLeaderboard();
        void ShareScore(int score, int level, Action<bool> callback = null);
        void InviteFriends(string location, Action<bool> callback = null);
        PlayerData GetFriendData(string facebookId);
        void RequestLives(Action<bool> callback);
        bool CanSendLifeToFriend(string userId);
        /// <summary>
        /// It takes an array of user ids, so one call can send lives to several friends.
        /// </summary>
        void SendLife(string[] userId, Action<bool> callback = null);
        void GetReceivedMessages(Action<bool, SocialMessageInfo[]> callback);
        void DeleteMessage(string messageId, Action<bool> callback = null);
    }
}
