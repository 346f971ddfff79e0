/*
 * Per-scene ISocialService that forwards each call to one ZallaVanSocialService held in a static
 * field. The first component that needs the service creates it on a new persistent object, passing
 * its own saveService and default picture. Later components reuse that service, and their own
 * settings are not used. Each component subscribes to the service's initialize, login and logout
 * events in Awake, unsubscribes in OnDestroy, and re-raises them on its own events.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan
{
    /// <summary>
    /// Scene component that gives access to one shared, persistent ZallaVanSocialService and forwards
    /// its events.
    /// </summary>
    public class MBZallaVanSocialService : MonoBehaviour, ISocialService
    {
        public event Action InitializedEvent;
        public event Action<bool> LoginResultEvent;
        public event Action LogoutEvent;
        public event Action<string, bool> SendLifeResult;

        public SaveService saveService;

        [SerializeField]
        private Texture2D _defaultProfilePicture;

        private static ISocialService s_socialService;
        /// <summary>
        /// Returns the shared service without creating it, so this is null until some component has
        /// woken or read socialService.
        /// </summary>
        public static ISocialService Instance
        {
            get
            {
                return s_socialService;
            }
        }

        public ISocialService socialService
        {
            get
            {
                // The check is on an interface-typed reference, so it compares the reference only;
                // once Load has stored a service, Load is not called again.
                if (s_socialService == null)
                {
                    Load();
                }
                return s_socialService;
            }
        }

        /// <summary>
        /// Events the service raised before this component woke do not reach it unless raised
        /// again, so isInitialized and isLoggedIn are the way to read the current state.
        /// </summary>
        private void Awake()
        {
            if (s_socialService == null)
            {
                Load();
            }
            Bind();
        }

        private void OnDestroy()
        {
            // The service outlives scenes, so without unsubscribing it would keep calling handlers
            // on destroyed components.
            Unbind();
        }

        private void Bind()
        {
            socialService.InitializedEvent += OnInitialized;
            socialService.LoginResultEvent += OnLoginResult;
            socialService.LogoutEvent += OnLogout;
        }

        private void Unbind()
        {
            socialService.InitializedEvent -= OnInitialized;
            socialService.LoginResultEvent -= OnLoginResult;
            socialService.LogoutEvent -= OnLogout;
        }

        private void OnInitialized()
        {
            if (InitializedEvent != null)
            {
                InitializedEvent();
            }
        }

        private void OnLoginResult(bool success)
        {
            if(success)
            {
                // A successful login is reported to MissionManager before listeners hear of it.
                MissionManager.Instance.ReportConnectToFB();
            }

            if (LoginResultEvent != null)
            {
                LoginResultEvent(success);
            }
        }

        private void OnLogout()
        {
            if (LogoutEvent != null)
            {
                LogoutEvent();
            }
        }

        private void OnSendLifeResult(string recipientId, bool success)
        {
            if (SendLifeResult != null)
            {
                SendLifeResult(recipientId, success);
            }
        }

        private void Load()
        {
            GameObject go = new GameObject();
            ZallaVanSocialService zallavanSocialService = go.AddComponent<ZallaVanSocialService>();

            UnityFacebookExtrasManager.SetNativeAppValue(true);
            
            // saveService and _defaultProfilePicture come from this component, so they must be
            // assigned on whichever instance loads first.
            zallavanSocialService.Init(saveService, _defaultProfilePicture);
            s_socialService = zallavanSocialService;

            // Type.ToString gives the full type name, so the object is named
            // QuameVio.ZallaVan.ZallaVanSocialService.
            go.name = typeof(ZallaVanSocialService).ToString();
            DontDestroyOnLoad(go);
        }

        #region ISocialService

        /// <summary>
        /// Each ISocialService member below forwards to socialService, which loads the shared
        /// service on first use if Awake has not done so yet.
        /// </summary>
        public string userId
        {
            get
            {
                return socialService.userId;
            }
        }

        public bool isInitialized
        {
            get
            {
                return socialService.isInitialized;
            }
        }

        public bool isLoggedInFromLastSession
        {
            get
            {
                return socialService.isLoggedInFromLastSession;
            }
        }

        public bool isLoggedIn
        {
            get
            {
                return socialService.isLoggedIn;
            }
        }

        public void Login(string location, Action<bool> callback = null, bool incentivized=false)
        {
            socialService.Login(location, callback, incentivized); 
        }

        public void Logout(string location)
        {
            socialService.Logout(location);
        }

        public string[] GetFriends()
        {
            return socialService.GetFriends();
        }

        public void GetProfilePicture(string userId, Action<string, Texture2D> callback)
        {
            socialService.GetProfilePicture(userId, callback);
        }

        public string GetName(string userId = "")
        {
            return socialService.GetName(userId);
        }

        public LeaderboardEntry[] GetLeaderboard(int levelIndex)
        {
            return socialService.GetLeaderboard(levelIndex);
        }

        public LeaderboardEntry[] GetCruiseShipLeaderboard(int levelIndex)
        {
            return socialService.GetCruiseShipLeaderboard(levelIndex);
        }

        public MapLeaderboardEntry[] GetMapLeaderboard()
        {
            return socialService.GetMapLeaderboard();
        }

        public void ShareScore(int score, int level, Action<bool> callback = null)
        {
            socialService.ShareScore(score, level, callback);
        }

        public void InviteFriends(string location, Action<bool> callback = null)
        {
            socialService.InviteFriends(location, callback);
        }

        public PlayerData GetFriendData(string facebookId)
        {
            return socialService.GetFriendData(facebookId);
        }

        public void RequestLives(string[] userId, Action<bool> callback = null)
        {
            socialService.SendLife(userId, callback);
        }

        public void RequestLives(Action<bool> callback)
        {
            socialService.RequestLives(callback);
        }

        public bool CanSendLifeToFriend(string userId)
        {
            return socialService.CanSendLifeToFriend(userId);
        }

        public void SendLife(string[] userId, Action<bool> callback = null)
        {
            socialService.SendLife(userId, callback);
        }

        public void GetReceivedMessages(Action<bool, SocialMessageInfo[]> callback)
        {
            socialService.GetReceivedMessages(callback);
        }

        public void DeleteMessage(string messageId, Action<bool> callback = null)
        {
            socialService.DeleteMessage(messageId, callback);
        }
        #endregion
    }
}
