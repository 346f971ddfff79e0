/*
 * Connects the game to Facebook through the Facebook Unity SDK. It initializes the SDK, logs the
 * player in and loads the player's own profile and friend list, then fetches each of those users'
 * saved game data from a backend and merges the player's own record into the save service before
 * reporting success. Three lazily created collections (profiles, friend ids and per-user game
 * data) are cleared at login and logout and feed the name, friend and leaderboard queries, which
 * return null until isLoggedIn is set. A coroutine started in Start waits for an SDK login, then
 * hands the player's email and names to a storage component. Hearts, invites, sharing and
 * app-request messages wrap SDK calls and report results through callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using QuameVio;
using QuameVio.Minimap;
using QuameVio.ServerService;
using QuameVio.BubbleShooter;

using Facebook.Unity;

using UnityEngine;

namespace QuameVio.ZallaVan
{	
	public class ZallaVanSocialService : MonoBehaviour, ISocialService
	{
		public event Action InitializedEvent;
		public event Action<bool> LoginResultEvent;
		public event Action LogoutEvent;

		public string userId { get; private set; }
		public bool isInitialized { get; private set; }
		/// <summary>
		/// Reads the SDK's token state directly, so it can be true before Login runs, while
		/// isLoggedIn only turns true once WaitForLoginFinish has merged the game data.
		/// </summary>
		public bool isLoggedInFromLastSession { get { return FB.IsLoggedIn; } }
		public bool isLoggedIn { get; private set; }
		
		/// <summary>
		/// Appended to a friend id to form the PlayerPrefs key that CanSendLifeToFriend reads.
		/// </summary>
		const string SEND_LIFE_PREF_KEY = "timer";

		const string SEND_HEARTS_TITLE = "Send Hearts";
		const string ASK_FOR_HEARTS_TITLE = "Ask for Hearts";	

		const string REQUEST_HEART_STRING = " requested a Heart";
		const string HEART_SENT_STRING = " sent you a Heart";

		string m_userId;
		SaveService saveService;

		/// <summary>
		/// These four flags are written by the two Graph callbacks in LoadFriendsData and polled by
		/// WaitForLoginFinish. Login resets all of them before each attempt so stale results from a
		/// previous login cannot satisfy the wait.
		/// </summary>
		bool finishedLoadingUserData;
		bool finishedLoadingFriendsData;

		bool isLoadingUserDataSuccessful;
		bool isLoadingFriendsDataSuccessful;
		Texture2D _defaultProfilePic;

		/// <summary>
		/// The backing fields are created on first access and later cleared rather than replaced,
		/// so callers never see null collections.
		/// </summary>
		HashSet<string> m_friendIds;
		HashSet<string> friendIds
		{
			get
			{
				if (m_friendIds == null)
				{
					m_friendIds = new HashSet<string>();
				}
				return m_friendIds;
			}
		}

		/// <summary>
		/// Holds the id and first name for the player and each friend. The leaderboards look up
		/// this map with every key of playerData, so each user with game data needs a profile entry
		/// here as well.
		/// </summary>
		Dictionary<string, SocialUserData> m_userData;
		Dictionary<string, SocialUserData> userData
		{
			get
			{
				if (m_userData == null)
				{
					m_userData = new Dictionary<string, SocialUserData>();
				}
				return m_userData;
			}
		}

		/// <summary>
		/// Holds per-user game data, keyed by the same ids as userData. WaitForLoginFinish fills
		/// it.
		/// </summary>
		Dictionary<string, PlayerData> m_playerData;
		Dictionary<string, PlayerData> playerData 
		{
			get
			{
				if (m_playerData == null)
				{
					m_playerData = new Dictionary<string, PlayerData>();
				}
				return m_playerData;
			}
		}
		/// <summary>
		/// Lets only one WaitForLoginFinish run poll the loading flags at a time.
		/// </summary>
		bool m_isRunning;

		/// <summary>
		/// The indexer throws KeyNotFoundException for an id whose data was not loaded during
		/// login.
		/// </summary>
		public PlayerData GetFriendData(string facebookId)
		{
			return playerData[facebookId];
		}

		/// <summary>
		/// The SDK callback sets isInitialized and raises InitializedEvent. The save service and
		/// default picture stored here are used later by login, logout and GetProfilePicture.
		/// </summary>
		public void Init(SaveService saveService, Texture2D defaultProfilePicture)
		{			
			_defaultProfilePic = defaultProfilePicture;
			this.saveService = saveService;

			UnityFacebookExtrasManager.SetNativeAppValue(true);

			FB.Init(delegate(){
				isInitialized = true;
				
				if (InitializedEvent != null){
					InitializedEvent();
				}
			});
		}

		void Start() {
			StartCoroutine(SendPiiOnceLoggedIn());
		}
		/// <summary>
		/// Polls the SDK login state every five seconds, then requests email and names once.
		/// fetching is cleared only inside the success path of the Graph callback.
		/// </summary>
		private IEnumerator SendPiiOnceLoggedIn() {
			while(!FB.IsLoggedIn) {
				yield return new WaitForSeconds(5.0f);
			}

			bool fetching = true;
			string email = string.Empty;
			string firstName = string.Empty;
			string lastName = string.Empty;

			FB.API("/me?fields=email,first_name,last_name", HttpMethod.GET, delegate(IGraphResult graphResult) {
				if(!graphResult.ResultDictionary.ContainsKey("email")) {
					DebugLogger.Log("FB API request did not contain id/email, no longer sending PII");
					return;
				}
				email = graphResult.ResultDictionary["email"] as string;

				if(graphResult.ResultDictionary.ContainsKey("first_name")) {
					firstName = graphResult.ResultDictionary["first_name"] as string;
				}

				if(graphResult.ResultDictionary.ContainsKey("last_name")) {
					lastName = graphResult.ResultDictionary["last_name"] as string;
				}

				fetching = false;
			});

			// Wait until we got data back from FB
			while(fetching) {
				yield return null;
			}

			// An empty email at this point means the Graph result returned no usable email value.
			if(email == string.Empty) {
				DebugLogger.LogWarning("Facebook email not retrieved. PII transfer cancelled.");
				yield break;
			}

			var piiGO = new GameObject();

			// Add PII storage component and nothing else
			var piiStorage = piiGO.AddComponent<PIIStorage>();

			// The player id stored in the save is overwritten with the current token's user id
			// before it is passed to the storage component.
			saveService.playerData.playerid = AccessToken.CurrentAccessToken.UserId;
			piiStorage.setPlayerId(saveService.playerData.playerid);

			piiStorage.setFacebookEmail(email);
			piiStorage.setFirstName(firstName);
			piiStorage.setLastName(lastName);

			piiStorage.setProductVersion("android." + CurrentBundleVersion.version);

			piiStorage.Send();
		}

		/// <summary>
		/// The waiting coroutine starts first, then two independent Graph requests run. They can
		/// finish in either order, and the coroutine proceeds only once both have set their
		/// finished flags.
		/// </summary>
		void LoadFriendsData(Action<bool> callback) {
			StartCoroutine(WaitForLoginFinish(callback));			

			FB.API("/me/friends?fields=id,first_name", HttpMethod.GET, delegate(IGraphResult getFriendsResult) {
				finishedLoadingFriendsData = true;

				if (String.IsNullOrEmpty(getFriendsResult.Error) && !getFriendsResult.Cancelled)
				{
					var result = getFriendsResult.ResultDictionary;
					object rawData;
					var data = new List<object>();

					// A response without a "data" key counts as a failed friends load, even when
					// the request itself reported no error.
					if (result.TryGetValue("data", out rawData)) {
						data = (List<object>) rawData;
						foreach(object obj in data) {
							var item = (Dictionary<string, object>) obj;
							var entry = new SocialUserData();

							entry.userId = (string) item["id"];
							entry.name = (string) item["first_name"];

							// Dictionary.Add throws on an existing key, which is why Login clears
							// userData before this runs.
							userData.Add(entry.userId, entry);
							friendIds.Add(entry.userId);
						}
						isLoadingFriendsDataSuccessful = true;
					}
					else {
						isLoadingFriendsDataSuccessful = false;
					}
				}
				else {
					isLoadingFriendsDataSuccessful = false;
				}
			});

			FB.API("/me?fields=id,first_name", HttpMethod.GET, delegate(IGraphResult getFriendsResult) {
				finishedLoadingUserData = true;

				if (String.IsNullOrEmpty(getFriendsResult.Error) && !getFriendsResult.Cancelled)
				{					
					var result = getFriendsResult.ResultDictionary;
					var entry = new SocialUserData();

					entry.userId = (string) result["id"];
					entry.name = (string) result["first_name"];

					userData.Add(entry.userId, entry);
					isLoadingUserDataSuccessful = true;
				}
				else {
					isLoadingUserDataSuccessful = false;
				}
			});
			
		}

		/// <summary>
		/// Waits for both Graph loads, then requests game data for every loaded user and completes
		/// the login. If either load failed, it reports false through both the callback and
		/// LoginResultEvent and stops.
		/// </summary>
		IEnumerator WaitForLoginFinish(Action<bool> callback) {
			if (!m_isRunning)
			{
				m_isRunning = true;

				while (gameObject != null)
				{						
					yield return null;

					if (finishedLoadingFriendsData && finishedLoadingUserData)
					{
						if (isLoadingFriendsDataSuccessful && isLoadingUserDataSuccessful)
						{
							// We have user data. Get out of the wait loop
							break;
						}
						else
						{
							m_isRunning = false;
							AudioFocusController.Instance.ForceOnApplicationFocus(true);

							if (callback != null)
							{
								callback(false);
							}
							if (LoginResultEvent != null)
							{
								LoginResultEvent(false);
							}
							yield break;
						}
					}
				}
				m_isRunning = false;
			}

			// userData holds the player plus each friend, so with 3 friends userCount is 4 and the
			// wait below needs 4 backend callbacks.
			var userCount = userData.Count; // Includes us
			var usersLoaded = 0;
			var failed = false;
			PlayerData thisPlayerData = null;
			foreach (var userIdAndData in userData)
			{
				var loadingUserId = userIdAndData.Key;
				// The player's own entry is seeded with the local save right away. The backend
				// callback for the player's own id stores into thisPlayerData instead, so that key
				// is added only once.
				if (loadingUserId == userId)
				{
					playerData.Add(userId, saveService.playerData);
				}

				// Each result starts from a fresh save. Server data replaces it on success, and a
				// missing or corrupted record keeps the fresh save. Any other failure sets failed,
				// which ends the wait early and fails the login.
				SonyBackendRunner.GetPlayerData(loadingUserId, delegate(bool success, bool notFound, bool isCorrupted, PlayerData playerDataFromServer, string facebookId) {
					var playerData = saveService.GetNewSave();

					if (success)
					{
						// Player data exists on the server. Use that to override local save
						playerData = playerDataFromServer;
					}
					else if (!notFound && !isCorrupted)
					{
						// Sony Backend failed for some reason (other than no data)
						failed = true;
					}

					if (facebookId == this.userId)
					{
						thisPlayerData = playerData;
					}
					else
					{
						this.playerData.Add(facebookId, playerData);
					}
					usersLoaded++;
				});
			}

			// Exits when every user has reported or on the first hard failure, without waiting for
			// the remaining callbacks.
			while ((usersLoaded != userCount) && !failed)
			{
				yield return null;
			}

			if (thisPlayerData == null)
			{
				DebugLogger.Log("Something went wrong. This should never be null.");
			}

			if (failed || (thisPlayerData == null))
			{
				AudioFocusController.Instance.ForceOnApplicationFocus(true);

				if (callback != null)
				{
					callback(false);
				}
				if (LoginResultEvent != null)
				{
					LoginResultEvent(false);
				}
			}
			else
			{				
				// swap save Service saver to sonyBackendSaver
				var saver = new SonyBackendSaver();
				// From here the save goes through the backend saver. SetUser runs before the
				// server record is synced in and saved under the player's id.
				saveService.saver = saver;

				saveService.SetUser(userId);
				
				saveService.playerData.SyncPlayerData(thisPlayerData);

				saveService.playerData.facebookid = userId;
				saveService.Save();				
				
				// Points the player's leaderboard entry at the save service's merged record
				// instead of the local save seeded earlier.
				if (playerData.ContainsKey(userId))
				{
					playerData[userId] = saveService.playerData;
				}
				isLoggedIn = true;
				
				// Restores the focus state that Login set to false before showing the login
				// dialog.
				AudioFocusController.Instance.ForceOnApplicationFocus(true);

				if (callback != null)
				{
					callback(true);
				}
				if (LoginResultEvent != null)
				{
					LoginResultEvent(true);
				}
			}
		}

		/// <summary>
		/// Clears all cached social data and loading flags so this attempt starts from empty. When
		/// a token from a previous session exists, the login dialog is skipped and loading starts
		/// directly.
		/// </summary>
		public void Login(string location, Action<bool> callback = null, bool incentivized = false)
		{
			userData.Clear();
			friendIds.Clear();
			playerData.Clear();
			finishedLoadingUserData = false;
			finishedLoadingFriendsData = false;
			isLoadingUserDataSuccessful = false;
			isLoadingFriendsDataSuccessful = false;

			var permissions = new[] { "public_profile", "user_friends", "email" };

			if (!isLoggedInFromLastSession)
			{
				Sony.Analytics.FB_Connect_Attempt(location);
				// Focus handling is switched off while the SDK dialog is open. Each outcome path
				// later calls ForceOnApplicationFocus(true).
				AudioFocusController.Instance.ForceOnApplicationFocus(false);
				FB.LogInWithReadPermissions(permissions, delegate (ILoginResult res){
					var result = string.IsNullOrEmpty(res.Error) && !res.Cancelled;

					var responseDictionary = res.ResultDictionary;
					object rawResult;
					// An "is_logged_in" value in the response can turn an otherwise error-free,
					// uncancelled result into a failure.
					if (responseDictionary.TryGetValue("is_logged_in", out rawResult))
					{
						result = result && (bool)rawResult;
					}

					if (result)
					{
						if (string.IsNullOrEmpty(res.Error))
						{
							userId = res.AccessToken.UserId;
						}

						// The PlayerPrefs flag makes the first-time analytics event fire only on
						// the first successful login on this device.
						if (!PlayerPrefs.HasKey("HasConnectedFacebook"))
						{
							PlayerPrefs.SetInt("HasConnectedFacebook", 1);
							Sony.Analytics.Basic_Event("fb_login_firstTime");
						}

						// The callback is not invoked here. LoadFriendsData passes it to
						// WaitForLoginFinish, which reports the final result.
						LoadFriendsData(callback);
						string facebookUserId = AccessToken.CurrentAccessToken.UserId;
						String couponString = String.Empty; 
						int numCoupons = 0;
						Sony.Analytics.FB_Event(FacebookEffector.LOGIN, location, result, 0, String.Empty, couponString, numCoupons, facebookUserId);
						Dictionary<String, object> analyticProperties = new Dictionary<string, object>();
						analyticProperties.Add("facebookId", facebookUserId);
						Sony.Analytics.Custom_Event("userProperties", analyticProperties);
					}
					else
					{
						var errorCode = String.Empty;
						
						// The error code is "cancelled" for a cancelled dialog, the SDK error text
						// otherwise, or empty when neither applies.
						if (res.Cancelled)
						{
							// User cancel login
							errorCode = "cancelled";
						}
						else if (!string.IsNullOrEmpty(res.Error))
						{	
							errorCode = res.Error;
						}
						Sony.Analytics.FB_Event(FacebookEffector.LOGIN, location, result, 0, errorCode, String.Empty, 0, String.Empty);
						AudioFocusController.Instance.ForceOnApplicationFocus(true);
						
						if (callback != null)
						{
							callback(false);
						}
						if (LoginResultEvent != null)
						{
							LoginResultEvent(false);
						}
					}
					
				});
			}
			else
			{
				userId = AccessToken.CurrentAccessToken.UserId;
				LoadFriendsData(callback);

				Dictionary<String, object> analyticProperties = new Dictionary<string, object>();
				analyticProperties.Add("facebookId", AccessToken.CurrentAccessToken.UserId);
				Sony.Analytics.Custom_Event("userProperties", analyticProperties);
			}
		}

		/// <summary>
		/// Saves before detaching the saver so the last state is written through the backend saver.
		/// A null location skips the analytics event but still logs out and raises LogoutEvent.
		/// </summary>
		public void Logout(string location)
		{
			saveService.Save();
			saveService.saver = null;

			userId = null;			
			isLoggedIn = false;
			userData.Clear();
			friendIds.Clear();
			playerData.Clear();

			if (location != null)
			{
				Sony.Analytics.FB_Event(FacebookEffector.LOGOUT, location, true, 0, String.Empty, String.Empty, 0, String.Empty);
			}
			FB.LogOut();

			if (LogoutEvent != null)
			{
				LogoutEvent();
			}
		}


		/// <summary>
		/// Returns the ids of the user's friends.
		/// </summary>
		/// <returns>The friends.</returns>
		public string[] GetFriends()
		{
			// Return as just an array
			var outputFriendIds = new string[friendIds.Count];
			// Copies into a new array so callers cannot change the internal set.
			friendIds.CopyTo(outputFriendIds, 0);
			return outputFriendIds;
		}

		/// <summary>
		/// A null or empty id falls back to the player's own id. An error, a cancellation or a
		/// missing texture all yield the default picture, and the requested id is passed back with
		/// the result.
		/// </summary>
		public void GetProfilePicture(string p_userId = null, Action<string, Texture2D> callback = null)
		{
			if(string.IsNullOrEmpty(p_userId))
			{
				p_userId = userId;
			}

			var query = "/" + p_userId + "/picture?type=normal";
			FB.API(query, HttpMethod.GET, delegate(IGraphResult res){
				if (!string.IsNullOrEmpty(res.Error) || res.Cancelled)
				{
					if (callback != null)
					{
						callback(p_userId, _defaultProfilePic);
					}
				}
				else
				{
					if (callback != null)
					{
						if (res.Texture == null)
						{
							callback(p_userId, _defaultProfilePic);
						}
						else
						{
							callback(p_userId, res.Texture);
						}
					}
				}

			});				
		}

		/// <summary>
		/// Null or empty falls back to the player's id. Returns null for any id with no loaded
		/// profile, including before login.
		/// </summary>
		public string GetName(string userId = "")
		{
			if (string.IsNullOrEmpty(userId))
			{
				userId = this.userId;
			}

			if (userData.ContainsKey(userId))
			{
				return userData[userId].name;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Includes only users whose levelResults contain this index. Ordering comes from
		/// LeaderboardEntry's own comparison used by Sort.
		/// </summary>
		public LeaderboardEntry[] GetLeaderboard(int levelIndex)
		{
			if (!isLoggedIn)
			{			
				return null;
			}

			var entries = new List<LeaderboardEntry>();

			foreach (var keyValuePair in playerData)
			{
				var facebookId = keyValuePair.Key;
				var level = keyValuePair.Value;

				if (!level.levelResults.ContainsKey(levelIndex))
				{
					// This player didn't complete this level
					continue;
				}

				var entry = new LeaderboardEntry();
				entry.userData = userData[facebookId];
				entry.score = level.levelResults[levelIndex].score;

				entries.Add(entry);
			}
			entries.Sort();
			return entries.ToArray();
		}

		/// <summary>
		/// Requires an active minimap event. Users are skipped when they have an empty id, no
		/// minimap results or a different active event id, and each remaining user contributes at
		/// most one score for the level.
		/// </summary>
		public LeaderboardEntry[] GetCruiseShipLeaderboard(int levelIndex)
		{
			LogIt.Garth(this, "GetCruiseShipLeaderboard(" + levelIndex + ") is running.");

			if (!isLoggedIn)
			{			
				LogIt.Garth(this, "GetCruiseShipLeaderboard(" + levelIndex + ") is returning null because we are not logged in");
				return null;
			}

			var minimapEvent = MinimapEventManager.Instance.GetActiveEvent();
			var minimapActiveEventId = minimapEvent == null ? null : minimapEvent.ID;
			if (string.IsNullOrEmpty(minimapActiveEventId))
			{
				LogIt.Garth(this, "GetCruiseShipLeaderboard(" + levelIndex + ") is returning null because we cannot find the MinimapActiveEventId.");
				return null;
			}

			var entries = new List<LeaderboardEntry>();

			foreach (var keyValuePair in playerData)
			{
				var leaderboardUserId = keyValuePair.Key;

				if (string.IsNullOrEmpty(leaderboardUserId))
				{
					continue;
				}

				// This local shadows the playerData field for the rest of the loop body.
				var playerData = keyValuePair.Value;
				// For the player's own row, the live save is preferred over the cached entry. If
				// the stored save service or its data is null, any SaveService in the scene is
				// used instead.
				if (leaderboardUserId == userId)
				{
					SaveService saveService = this.saveService;
					if ((saveService == null) || (saveService.playerData == null))
					{
						saveService = GameObject.FindObjectOfType<SaveService>();
					}
					if ((saveService != null) && (saveService.playerData != null))
					{
						playerData = saveService.playerData;
					}
				}

				if ((playerData == null) || (playerData.MinimapLevelResults == null) || (playerData.MinimapLevelResults.Length <= 0))
				{
					LogIt.Garth(this, "leaderboardUserId " + leaderboardUserId + " has no MinimapLevelResults");
					continue;
				}

				if (playerData.MinimapActiveEventId != minimapActiveEventId)
				{
					LogIt.Garth(this, "leaderboardUserId " + leaderboardUserId + " is on event " + playerData.MinimapActiveEventId + " not " + minimapActiveEventId);
					continue;
				}

				var minimapResults = playerData.MinimapLevelResults;
				var length = minimapResults.Length;
				for (var index = 0; index < length; index++)
				{
					var minimapResult = minimapResults[index];
					if (minimapResult == null)
					{
						LogIt.Garth(this, "Ignoring null minimapResult");
						continue;
					}
					if (minimapResult.levelIndex != levelIndex)
					{
						LogIt.Garth(this, "Ignoring results for level index " + minimapResult.levelIndex + " which had score " + minimapResult.score);
						continue;
					}

					var entry = new LeaderboardEntry();
					entry.userData = userData[leaderboardUserId];
					entry.score = minimapResult.score;
					entries.Add(entry);
					LogIt.Garth(this, "Found a score of " + entry.score + " for levelIndex " + levelIndex + " and user " + leaderboardUserId);
					// Stops at the first matching result, so a user with several results for the
					// same level is listed once.
					break;
				}
			}
			entries.Sort();
			return entries.ToArray();
		}

		/// <summary>
		/// Lists every loaded user, including those who have completed nothing, in dictionary order
		/// without sorting.
		/// </summary>
		public MapLeaderboardEntry[] GetMapLeaderboard()
		{
			if (!isLoggedIn)
			{			
				return null;
			}

			var entries = new List<MapLeaderboardEntry>();

			foreach (var keyValuePair in playerData)
			{
				var facebookId = keyValuePair.Key;
				var level = keyValuePair.Value;

				var entry = new MapLeaderboardEntry();
				entry.userData = userData[facebookId];
				entry.highestCompletedLevelIndex = level.highestLevelCompletedIndex;

				entries.Add(entry);
			}
			return entries.ToArray();
		}

		public void ShareScore(int score, int levelIndex, Action<bool> callback = null)
		{
			String subject = "Wheel of Fortune POP!";
			// Level numbers are shown 1-based: levelIndex 0 is written as "Level 1".
			String message = "I just scored " + string.Format("{0:n0}", score.ToString()) + " in Level " + (levelIndex + 1) + ". Let’s play together! Can you beat my best score today?";

			LogIt.Log(this, "Posting scores to Social Service now. subject: " + subject + ", message: " + message);

			string iconLink = QuameVio.ServerService.DownloadManager.Instance.GetLocalPath("WP-icon-600.jpg");
			if (string.IsNullOrEmpty(iconLink)) iconLink = "https://cdn.games.example/games/bubblepop/en-us/content//WP-icon-600.jpg";
			else iconLink = "file://" + iconLink;
			NativeShare.Share(message, iconLink, string.Empty, subject);
			Sony.Analytics.FB_Event(FacebookEffector.SHARE, "game", true, levelIndex + 1, String.Empty, String.Empty, 0, String.Empty);
		}

		public void InviteFriends(string location, Action<bool> callback = null)
		{
			List<object> filters = new List<object>();
			// The "app_non_users" filter limits the SDK request dialog to friends who do not use
			// the app.
			filters.Add("app_non_users");

			string msg = "Let's go bubble bursting with Vanna White! It's time to spin that wheel and solve some bubble poppin' puzzles!";
			string title = "Invite Friends!";

			FB.AppRequest(message: msg, title: title, filters: filters, callback: delegate(IAppRequestResult res){
				if (String.IsNullOrEmpty(res.Error) && !res.Cancelled)
				{
					if (callback != null)
					{
						callback(true);
					}
					var r = MiniJSON.jsonDecode(res.RawResult) as Hashtable;
					if (r == null)
					{
						LogIt.Error(this, "null r when decoding.");
					}
					var value = r["to"];
					if (value == null)
					{
						LogIt.Error(this, "null toValue. r.Count: " + r.Count);
						foreach (var key in r.Keys)
						{
							LogIt.Garth(this, "Hashtable has key " + key + " of type " + key.GetType() + ". It has value " + r[key] + " of type " + r[key].GetType());
						}
						callback.Dispatch(false);
						return;
					}
					var stringValue = value.ToString();
					if (string.IsNullOrEmpty(stringValue))
					{
						LogIt.Error(this, "missing stringValue");
					}
					// The "to" value is a comma-separated id list, so "11,22,33" counts as 3
					// invites sent.
					var invitedIds = stringValue.Split(new [] { ',' });
					if (invitedIds == null)
					{
						LogIt.Error(this, "null invitedIds");
					}

					Dictionary<string, string> attributes = new Dictionary<string, string>();
					attributes.Add("invitesSent", invitedIds.Length.ToString());
					Sony.Analytics.SwrveNamedEvent("FB_invited_friends", attributes);
					Dictionary<String, object> analyticProperties = new Dictionary<string, object>();
					analyticProperties.Add("invites_sent", invitedIds.Length);
					Sony.Analytics.Custom_Event("fb_invitedFriends", analyticProperties);
					Sony.Analytics.FB_Event(FacebookEffector.INVITE, location, true, 0, String.Empty, String.Empty, 0, String.Empty);
				}
				else
				{
					if (callback != null)
					{
						callback(false);
					}
					Sony.Analytics.FB_Event(FacebookEffector.INVITE, location, false, 0, res.Error, String.Empty, 0, String.Empty);
				}
			});
		}

		
		/// <summary>
		/// Each recipient gets a next-allowed time 24 hours ahead. Ids with no entry, or whose time
		/// has passed, are sent; the rest are dropped without notice. For example, a heart sent at
		/// 10:00 blocks that friend until 10:00 the next day. The time is recorded before the
		/// request returns, so a failed send still starts the wait.
		/// </summary>
		public void SendLife(string[] userIds, System.Action<bool> callback)
		{
			FacebookDelegate<IAppRequestResult> wrappedCallback = delegate(IAppRequestResult result) {
				var success = false;
				if (String.IsNullOrEmpty(result.Error) && !result.Cancelled)
				{
					success = true;
				}
				if (callback != null)
				{
					callback(success);
				}
			};

			var outgoingUserIds = new List<string>();
			for (int i = 0; i < userIds.Length; i++)
			{
				if (!saveService.playerData.heartsSent.ContainsKey(userIds[i]))
				{
					outgoingUserIds.Add(userIds[i]);
					saveService.playerData.heartsSent.Add(userIds[i], System.DateTimeOffset.Now.AddHours(24));
					continue;
				}
				else if (saveService.playerData.heartsSent[userIds[i]] <= System.DateTimeOffset.Now)
				{
					outgoingUserIds.Add(userIds[i]);
					saveService.playerData.heartsSent[userIds[i]] = System.DateTimeOffset.Now.AddHours(24); //Reset the time since they haven't sent a new heart yet
				}
			}

			FbService.instance.SendHeartsToListOfFriends(outgoingUserIds, wrappedCallback);
		}

		/// <summary>
		/// Success means the SDK request returned no error and was not cancelled; the ids are
		/// passed on unchanged.
		/// </summary>
		public void RequestLives(string[] userIds, System.Action<bool> callback)
		{
			FacebookDelegate<IAppRequestResult> wrappedCallback = delegate(IAppRequestResult result) {
				var success = false;
				if (String.IsNullOrEmpty(result.Error) && !result.Cancelled)
				{	
					success = true;
				}
				if (callback != null)
				{
					callback(success);
				}
			};
				

			FbService.instance.RequestLifeFromFriends(userIds, wrappedCallback);
		}

		/// <summary>
		/// Reports true immediately, without waiting for any result from the request.
		/// </summary>
		public void RequestLives(Action<bool> callback)
		{
			FbService.instance.AskFriendsForHearts();
			callback(true);
		}

		/// <summary>
		/// Parses each app request into a message and skips any request missing an id, sender id,
		/// message text or a type name that parses. Only one message per type and sender is kept;
		/// each later duplicate is deleted on the server.
		/// </summary>
		public void GetReceivedMessages(Action<bool, SocialMessageInfo[]> callback)
		{
			FB.API("/me/apprequests", HttpMethod.GET, delegate(IGraphResult result) {
				var messageInfos = new List<SocialMessageInfo>();

				Dictionary<string, SocialMessageInfo> dict = new Dictionary<string, SocialMessageInfo>();

				if (result.ResultDictionary.ContainsKey("data") && result.ResultDictionary["data"] != null)
				{
					foreach (var requestObj in (result.ResultDictionary["data"] as System.Collections.IEnumerable))
					{
						// Extract message id or skip
						string messageId;
						if (!Utilities.TryGetValue((Dictionary<string, object>) requestObj,
							  "id", out messageId))
						{
							continue;
						}

						// Extract user id or skip
						Dictionary<string, object> from;
						if (!Utilities.TryGetValue((Dictionary<string, object>) requestObj,
							  "from", out from))
						{
							continue;
						}
						string userId;
						if (!Utilities.TryGetValue((Dictionary<string, object>) from,
							  "id", out userId))
						{
							continue;
						}

						// Extract message or skip
						string messageText;
						if (!Utilities.TryGetValue((Dictionary<string, object>) requestObj,
							  "message", out messageText))
						{
							continue;
						}

						// Determine message type
						MessageType messageType;
						string rawMessageType;
						if (!Utilities.TryGetValue((Dictionary<string, object>) requestObj,
							  "data", out rawMessageType))
						{
							continue;
						}
						try
						{
							// Enum.Parse throws on names that are not MessageType members, so
							// unknown request types are caught and skipped.
							messageType = (MessageType)Enum.Parse(typeof(MessageType), rawMessageType);
						}
						catch
						{
							continue;
						}

						var socialMessage = new SocialMessageInfo(userId, messageId, messageText, messageType);

						// For example, two requests of the same type from the same sender share
						// this key. The first one in the response is kept and the second is
						// deleted.
						var key = rawMessageType + "_" + userId;
						if (!dict.ContainsKey(key))
						{
							dict.Add(key, socialMessage);
						}
						else
						{
							DeleteMessage(socialMessage.MessageId);
						}
					}
				}
				
				foreach (var keyValuePair in dict)
				{
					messageInfos.Add(keyValuePair.Value);
				}

				if (callback != null)
				{
					// Success depends only on the Graph error. Messages parsed from the response
					// are returned either way.
					var succeess = String.IsNullOrEmpty(result.Error);
					callback(succeess, messageInfos.ToArray());
				}
			});				
		}

		public void DeleteMessage(string messageId, Action<bool> callback = null)
		{
			// The callback is optional. Failures are logged with the message id either way.
			FB.API("/" + messageId, HttpMethod.DELETE, delegate(IGraphResult result) {
				if (String.IsNullOrEmpty(result.Error))
				{
					if (callback != null)
					{
						callback(true);
					}
				}
				else
				{
					DebugLogger.LogError(GetType() + "::DeleteMessageId(" + messageId + ") - returned " + result.Error);
					if (callback != null)
					{
						callback(false);
					}
				}
			});
		}

		/// <summary>
		/// Returns false for the player's own id. Otherwise it allows sending when more than one
		/// day has passed since the time stored under the friend's PlayerPrefs key.
		/// </summary>
		public bool CanSendLifeToFriend(string userId)
		{
			if (userId == AccessToken.CurrentAccessToken.UserId)
			{
				return false;
			}
			
			var sendLifePrefKey = userId + SEND_LIFE_PREF_KEY;
			// A missing or unparsable value leaves sentAt at 0 ticks, which is year 1. The
			// difference then far exceeds one day, so sending is allowed.
			var saveString = PlayerPrefs.GetString(sendLifePrefKey, "0");

			long sentAt = 0;
			long.TryParse(saveString, out sentAt);

			// The stored value is read as DateTime ticks and compared against UtcNow.
			var sentAtDate = new DateTime(sentAt);
			var timespan = new TimeSpan(1, 0, 0, 0);

			if (DateTime.UtcNow - sentAtDate > timespan)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
