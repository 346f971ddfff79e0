/*
 * Drives the pre-level popup that shows a level's number, its star rating or treasure chest,
 * pregame booster toggles, a social leaderboard and a countdown for minimap levels. A caller
 * assigns levelIndex, stars and then SetType, and SetType rebuilds the leaderboard from the stored
 * level type and index, so those values should be set before it. Booster buttons and the Facebook
 * buttons are wired in OnEnable and unwired in OnDisable, while the login listener lives from
 * OnIntroStart until OnOutroStart. On confirm, toggled boosters are deducted and saved before
 * PlayEvent reports the level index, and booster changes, purchase requests and Facebook clicks
 * are passed on through the popup's own events.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

using System.Collections.Generic;
using System;
using QuameVio.Frameworks.Localization;




// NOTE: Disabling warnings about assigning a prefab reference to a member variable.
// We are only doing this to clone the prefab. Due to the Unity API limitations we can't clone without setting the original reference.
#pragma warning disable 618
namespace QuameVio.ZallaVan
{
    public class LevelInfoPopup : ConfirmCancelPopup
    {
        #region typedefs
        /// <summary>
        /// Chooses which layout SetType shows; Minimap also selects the cruise-ship leaderboard and
        /// shows the cruise objects.
        /// </summary>
        public enum LevelType
        {
            Regular,
            Hard,
            Treasure,
            Minimap,
        }
        #endregion

        #region Inspector Variables
#pragma warning disable 649
        /// <summary>
        /// Text placed before the level number whenever levelIndex is assigned; OverrideText can
        /// replace it.
        /// </summary>
        [SerializeField] private string levelPrefix = "LEVEL ";
        [SerializeField] private GameObject hardParent;
        [SerializeField] private GameObject levelParent;
        [SerializeField] private Text levelText;

        [SerializeField] private Text boosterTitleText;
        [SerializeField] private Text boosterDescriptionText;

        // Cruise Ship objects
        [SerializeField] private GameObject[] m_cruiseObjectsToActivate;
        /// <summary>
        /// Objects in the activate list are shown only for Minimap levels and objects in this list
        /// are hidden for them; every other type reverses both.
        /// </summary>
        [SerializeField] private GameObject[] m_cruiseObjectsToDeactivate;
        /// <summary>
        /// Countdown label refreshed every frame from MinimapEndTime; when it is unassigned, Update
        /// does nothing.
        /// </summary>
        [SerializeField] private Text m_cruiseTimerText;

        // Facebook invite friends
        [SerializeField] private Button facebookInviteButton;

        [SerializeField] private GameObject starParent;
        /// <summary>
        /// Stars for regular levels, index-matched with treasureStarGameObjects; the stars setter
        /// walks both arrays using this array's length.
        /// </summary>
        public GameObject[] starGameObjects;
        [SerializeField] private GameObject treasureParent;
        public GameObject[] treasureStarGameObjects;
        [SerializeField] private GameObject treasureOpen;
        [SerializeField] private GameObject treasureClosed;
        /// <summary>
        /// Pregame booster toggles; their events are subscribed while the popup is enabled, and
        /// OnConfirmClicked deducts one unit for each toggle that is on.
        /// </summary>
        [SerializeField] private BoosterButton[] m_boosterButtons;

        // Facebook invite friends
        public InviteFriendsController inviteFriendsController;
#pragma warning restore 649 
        #endregion

        #region Public Variables
        /// <summary>
        /// When null, the leaderboard and login containers are left untouched and ResetLeaderboards
        /// only clears the old rows.
        /// </summary>
        public ISocialService socialService;
        public GameObject leaderBoardContainer;
        public GameObject facebookConnectContainer;
        public Button facebookButton;
        /// <summary>
        /// Cloned once per leaderboard entry, plus once more for the local player's own row.
        /// </summary>
        public LeaderboardGridElement leaderboardElementPrefab;
        public Transform leaderboardParent;
        public Transform playerLeaderboardContainer;
        #endregion

        #region Private Variables
        private int m_stars;
        private LevelType m_levelType;
        /// <summary>
        /// Extra copy of the local player's row under playerLeaderboardContainer; destroyed and
        /// nulled on each leaderboard rebuild.
        /// </summary>
        private LeaderboardGridElement myLeaderboardElement;
        /// <summary>
        /// Rows keyed by user id so profile-picture callbacks can find their row; the dictionary is
        /// created on first access, so the backing field stays null until then.
        /// </summary>
        private Dictionary<string, LeaderboardGridElement> leaderboardElements
        {
            get
            {
                if (m_leaderboardElements == null)
                {
                    m_leaderboardElements = new Dictionary<string, LeaderboardGridElement>();
                }
                return m_leaderboardElements;
            }
        }
        private Dictionary<string, LeaderboardGridElement> m_leaderboardElements;
		#endregion

		#region Events
        /// <summary>
        /// Raised with levelIndex after confirm, once any booster deduction has been saved.
        /// </summary>
        public event Action<int> PlayEvent;
        public event Action<LevelInfoPopup> FacebookClickEvent;
        /// <summary>
        /// Forwarded from any booster button's status change after the booster description text is
        /// updated.
        /// </summary>
        public event Action<TrackedBoosterType, bool> BoosterStatusChangeEvent;
        /// <summary>
        /// This event and the next relay a booster button's purchase requests unchanged.
        /// </summary>
        public event Action<TrackedBoosterType> RequestPurchaseEvent;
        public event Action<TrackedBoosterType> RequestReturnPurchaseEvent;
        #endregion

        #region Properties
        /// <summary>
        /// Starts at -1 until assigned; SetType (through ResetLeaderboards) and OverrideText read
        /// it, so assign it first.
        /// </summary>
        private int m_levelIndex = -1;
        public int levelIndex
        {
            get { return m_levelIndex; }
            set
            {
                m_levelIndex = value;
                // The displayed number is 1-based: index 4 with the default prefix gives "LEVEL
                // 5".
                levelText.text = levelPrefix + (m_levelIndex + 1);
            }
        }

        public int stars
        {
            get { return m_stars; }
            set
            {
                m_stars = value;
                // Hides every star first so that lowering the count clears previously lit ones;
                // treasureStarGameObjects needs at least as many entries as starGameObjects.
                for (int starIndex = 0; starIndex < starGameObjects.Length; starIndex++)
                {
                    starGameObjects[starIndex].SetActive(false);
                    treasureStarGameObjects[starIndex].SetActive(false);
                }
                // Lights the first m_stars entries in both sets, so stars must not exceed either
                // array's length; with 2, entries 0 and 1 are lit.
                for (int starIndex = 0; starIndex < m_stars; starIndex++)
                {
                    starGameObjects[starIndex].SetActive(true);
                    treasureStarGameObjects[starIndex].SetActive(true);
                }
                // The chest opens only at three or more stars: 3 shows treasureOpen, 2 keeps
                // treasureClosed.
                if (m_stars > 2)
                {
                    treasureOpen.SetActive(true);
                    treasureClosed.SetActive(false);
                }
                else
                {
                    treasureOpen.SetActive(false);
                    treasureClosed.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Null means no countdown; Update then blanks the timer text.
        /// </summary>
        public DateTime? MinimapEndTime { get; set; }
		#endregion

		#region Public
        /// <summary>
        /// Refreshes every booster button, then switches on each button whose type matches booster;
        /// an empty array does nothing.
        /// </summary>
        public void ForceUpdate(TrackedBoosterType booster)
        {
            if (m_boosterButtons.Length > 0)
            {
                for (int boosterIndex = 0; boosterIndex < m_boosterButtons.Length; boosterIndex++)
                {
                    m_boosterButtons[boosterIndex].ForceUpdate();
                    if (m_boosterButtons[boosterIndex].BoosterType == booster)
                    {
                        m_boosterButtons[boosterIndex].ForceOn();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the layout parents and cruise objects for the chosen type and rebuilds the
        /// leaderboard, which depends on the stored type and on levelIndex.
        /// </summary>
        public void SetType(LevelType levelType)
        {
            // Stored before the remap below because ResetLeaderboards reads m_levelType to choose
            // between the cruise leaderboard and the normal one.
            m_levelType = levelType;
            // Only the local copy changes, so a Hard level is laid out like Regular (levelParent
            // shown, hardParent hidden) while m_levelType still records Hard.
            if (levelType == LevelType.Hard)
            {
                levelType = LevelType.Regular;
            }
            switch (levelType)
            {
                case LevelType.Regular:
                    hardParent.SetActive(false);
                    levelParent.SetActive(true);
                    starParent.SetActive(true);
                    treasureParent.SetActive(false);

                    foreach (var go in m_cruiseObjectsToActivate)
                    {
                        go.SetActive(false);
                    }

                    foreach (var go in m_cruiseObjectsToDeactivate)
                    {
                        go.SetActive(true);
                    }

                    ResetLeaderboards();

                    break;
                case LevelType.Hard:
                    hardParent.SetActive(true);
                    levelParent.SetActive(false);
                    starParent.SetActive(true);
                    treasureParent.SetActive(false);

                    foreach (var go in m_cruiseObjectsToActivate)
                    {
                        go.SetActive(false);
                    }

                    foreach (var go in m_cruiseObjectsToDeactivate)
                    {
                        go.SetActive(true);
                    }

                    ResetLeaderboards();

                    break;
                case LevelType.Treasure:
                    hardParent.SetActive(false);
                    levelParent.SetActive(true);
                    // Treasure swaps the star row for the treasure chest display.
                    starParent.SetActive(false);
                    treasureParent.SetActive(true);

                    foreach (var go in m_cruiseObjectsToActivate)
                    {
                        go.SetActive(false);
                    }

                    foreach (var go in m_cruiseObjectsToDeactivate)
                    {
                        go.SetActive(true);
                    }

                    ResetLeaderboards();

                    break;
                case LevelType.Minimap:
                    hardParent.SetActive(false);
                    levelParent.SetActive(true);
                    starParent.SetActive(true);
                    treasureParent.SetActive(false);

                    // Minimap is the only type that shows the activate list and hides the
                    // deactivate list.
                    foreach (var go in m_cruiseObjectsToActivate)
                    {
                        go.SetActive(true);
                    }

                    foreach (var go in m_cruiseObjectsToDeactivate)
                    {
                        go.SetActive(false);
                    }

                    ResetLeaderboards();

                    break;
            }
        }
		#endregion

		#region Unity
        /// <summary>
        /// Each subscription here is matched by a removal in OnDisable, so repeated enable and
        /// disable cycles don't stack handlers.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            if (facebookButton)
            {
                facebookButton.onClick.AddListener(OnFacebookClicked);
            }

            if (facebookInviteButton)
            {
                facebookInviteButton.onClick.AddListener(InviteFriends);
            }

            if (m_boosterButtons.Length > 0)
            {
                for (int boosterIndex = 0; boosterIndex < m_boosterButtons.Length; boosterIndex++)
                {
                    m_boosterButtons[boosterIndex].BoosterStatusChangeEvent += ActiveBoosterStatusChangeEvent;
                    m_boosterButtons[boosterIndex].RequestPurchaseEvent += RequestBoosterPurchaseEvent;
                    m_boosterButtons[boosterIndex].RequestReturnPurchaseEvent += RequestReturnBoosterPurchaseEvent;
                }
            }

            // Each enable resets the booster panel to the localized no-booster title and
            // description; ActiveBoosterStatusChangeEvent replaces them when a booster is toggled.
            boosterTitleText.UpdateText(Localization.GetText("PregamePopup_BoosterNone_Title"));
            boosterDescriptionText.UpdateText(Localization.GetText("PregamePopup_BoosterNone_Description"));
        }

        protected override void OnDisable()
        {

            // Removes the same handlers OnEnable added, before base.OnDisable runs.
            if (facebookButton)
            {
                facebookButton.onClick.RemoveListener(OnFacebookClicked);
            }

            if (facebookInviteButton)
            {
                facebookInviteButton.onClick.RemoveListener(InviteFriends);
            }

            if (m_boosterButtons.Length > 0)
            {
                for (int boosterIndex = 0; boosterIndex < m_boosterButtons.Length; boosterIndex++)
                {
                    m_boosterButtons[boosterIndex].BoosterStatusChangeEvent -= ActiveBoosterStatusChangeEvent;
                    m_boosterButtons[boosterIndex].RequestPurchaseEvent -= RequestBoosterPurchaseEvent;
                    m_boosterButtons[boosterIndex].RequestReturnPurchaseEvent -= RequestReturnBoosterPurchaseEvent;
                }
            }

            base.OnDisable();
        }

        private void InviteFriends()
        {
            if (inviteFriendsController)
            {
                // The source tag passed to the controller identifies this popup; the call is
                // skipped when no controller is assigned.
                inviteFriendsController.InviteFriends("levelInfoPopup");
            }
        }

        #endregion

        #region Overrides
        protected override void OnConfirmClicked()
        {
            // Base confirm handling runs first; then each toggled booster of the three pregame
            // types loses one unit, and other types are left as they are.
            base.OnConfirmClicked();

            if (m_boosterButtons.Length > 0)
            {
                // Tracks whether any quantity changed, so Save runs once at most and not at all
                // when nothing was on.
                bool boosterConsumed = false;
                for (int boosterIndex = 0; boosterIndex < m_boosterButtons.Length; boosterIndex++)
                {
                    if (m_boosterButtons[boosterIndex].IsOn)
                    {
                        switch (m_boosterButtons[boosterIndex].BoosterType)
                        {
                            case TrackedBoosterType.Pregame_MegaSpin:
                                SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Pregame_MegaSpin, -1);
                                boosterConsumed = true;
                                break;
                            case TrackedBoosterType.Pregame_PlusBubbles:
                                SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Pregame_PlusBubbles, -1);
                                boosterConsumed = true;
                                break;
                            case TrackedBoosterType.Pregame_SpellCheck:
                                SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Pregame_SpellCheck, -1);
                                boosterConsumed = true;
                                break;
                        }
                    }
                }
                // One save covers all deductions: two boosters on gives two -1 changes and a
                // single Save.
                if (boosterConsumed)
                {
                    SaveService.instance.Save();
                }
            }


            // Call select event after save
            if (PlayEvent != null)
            {
                PlayEvent(levelIndex);
            }
        }

        /// <summary>
        /// Shows either the leaderboard or the connect prompt based on the current login state, and
        /// listens for login changes until OnOutroStart removes the handler.
        /// </summary>
        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            if (socialService != null)
            {
                leaderBoardContainer.SetActive(socialService.isLoggedIn);
                facebookConnectContainer.SetActive(!socialService.isLoggedIn);
                socialService.LoginResultEvent += OnLoginResult;
                // Rebuilds the rows on each opening, so they reflect the service's current data.
                ResetLeaderboards();
            }

            if (m_boosterButtons.Length > 0) 
            {
                for (int boosterIndex = 0; boosterIndex < m_boosterButtons.Length; boosterIndex++)
                {
                    // Buttons are reset on each opening; OnOutroStart forces them off when the
                    // popup closes.
                    m_boosterButtons[boosterIndex].Reset();
                }
            }
        }

        protected override void OnOutroStart()
        {
            base.OnOutroStart();
            if (socialService != null)
            {
                socialService.LoginResultEvent -= OnLoginResult;
            }
            if (m_boosterButtons.Length > 0)
            {
                for (int boosterIndex = 0; boosterIndex < m_boosterButtons.Length; boosterIndex++)
                {
                    m_boosterButtons[boosterIndex].ForceOff();
                }
            }
        }

        #endregion

		#region event handlers
        /// <summary>
        /// Visibility follows socialService.isLoggedIn when the callback runs, and the board is
        /// rebuilt after every login result.
        /// </summary>
        private void OnLoginResult(bool success)
        {
            leaderBoardContainer.SetActive(socialService.isLoggedIn);
            facebookConnectContainer.SetActive(!socialService.isLoggedIn);
            ResetLeaderboards();
        }

        /// <summary>
        /// Destroys all current rows; then, if a service is present, fetches this level's entries
        /// and creates one row per entry in rank order, plus a separate row for the local player.
        /// </summary>
        private void ResetLeaderboards()
        {
            bool isMinimapLevel = m_levelType == LevelType.Minimap;

            LogIt.Garth(this, "ResetLeaderboards() is running. isMinimapLevel: " + isMinimapLevel);

            // Clearing happens before the null-service check so stale rows disappear even without
            // a service.
            foreach (var kvp in leaderboardElements)
            {
                GameObject.Destroy(kvp.Value.gameObject);
            }
            if (myLeaderboardElement)
            {
                GameObject.Destroy(myLeaderboardElement.gameObject);
                myLeaderboardElement = null;
            }
            leaderboardElements.Clear();

            if (socialService == null)
            {
                return;
            }

            LeaderboardEntry[] leaderboard;

            // Minimap levels read the cruise-ship leaderboard for the same index; all other types
            // use the regular one.
            if (isMinimapLevel)
            {
                leaderboard = socialService.GetCruiseShipLeaderboard(levelIndex);
            }
            else
            {
                leaderboard = socialService.GetLeaderboard(levelIndex);
            }

            // A null or empty board leaves the area empty after the cleanup above.
            if (leaderboard == null || leaderboard.Length == 0)
            {
                return;
            }

            for (int i = 0; i < leaderboard.Length; i++)
            {
                LeaderboardEntry entry = leaderboard[i];

                LeaderboardGridElement leaderboardElement = Instantiate<LeaderboardGridElement>(leaderboardElementPrefab);
                leaderboardElement.userName = entry.userData.name;
                leaderboardElement.score = entry.score;
                // Places are 1-based by array position, so the first entry is place 1; the
                // service's ordering decides the rank.
                leaderboardElement.place = i + 1;
                // After parenting, local position and scale are reset so the clone sits at the
                // parent's origin at unit scale.
                leaderboardElement.transform.SetParent(leaderboardParent);
                leaderboardElement.transform.localPosition = Vector3.zero;
                leaderboardElement.transform.localScale = Vector3.one;

                // Dictionary.Add throws on a repeated key, so each user id may appear only once
                // per board.
                leaderboardElements.Add(entry.userData.userId, leaderboardElement);

                leaderboardElement.userId = entry.userData.userId;

                // setup my leaderboard element
                if (entry.userData.userId == socialService.userId)
                {
                    // When the local user is on the board, a second copy with the same name, score
                    // and place goes into playerLeaderboardContainer; passing false keeps its
                    // local transform values.
                    LeaderboardGridElement leaderboard2 = Instantiate<LeaderboardGridElement>(leaderboardElementPrefab);
                    leaderboard2.userName = entry.userData.name;
                    leaderboard2.score = entry.score;
                    leaderboard2.place = i + 1;
                    leaderboard2.transform.SetParent(playerLeaderboardContainer, false);
                    this.myLeaderboardElement = leaderboard2;
                }
                
                // Requested for every entry; the image arrives later through
                // OnProfilePictureFetched, keyed by the same user id.
                socialService.GetProfilePicture(entry.userData.userId, OnProfilePictureFetched);
            }
        }

        private void OnProfilePictureFetched(string facebookId, Texture2D profilePicture)
        {
            // Rows are looked up by id, so a picture for an id with no current row is ignored.
            if (leaderboardElements.ContainsKey(facebookId))
            {
                leaderboardElements[facebookId].SetImage(profilePicture);
            }

            // The player's own row is a separate object, so it needs the same picture applied
            // separately.
            if (facebookId == socialService.userId && myLeaderboardElement)
            {
                myLeaderboardElement.SetImage(profilePicture);
            }
        }

        private void OnFacebookClicked()
        {
            if (FacebookClickEvent != null)
            {
                FacebookClickEvent(this);
            }
        }

        /// <summary>
        /// Replaces the label when text is non-null, then appends a space and the 1-based number
        /// unless hideLevel is set: OverrideText("BONUS") at index 2 gives "BONUS 3", and with null
        /// text the number is appended to the label already shown.
        /// </summary>
        public virtual void OverrideText(string text, bool hideLevel = false)
        {
            if (text != null)
            {
                levelText.text = text;
            }

            if (!hideLevel)
            {
                // Concatenate the level info AND level number
                levelText.text += " " + (m_levelIndex + 1);
            }
        }

        private void RequestBoosterPurchaseEvent(TrackedBoosterType boosterType)
        {
            if (RequestPurchaseEvent != null)
            {
                RequestPurchaseEvent(boosterType);
            }
        }

        private void RequestReturnBoosterPurchaseEvent(TrackedBoosterType boosterType)
        {
            if (RequestReturnPurchaseEvent != null)
            {
                RequestReturnPurchaseEvent(boosterType);
            }
        }

        /// <summary>
        /// Shows the title and description for the toggled type whether it was turned on or off,
        /// leaves the text unchanged for other types, then forwards the change.
        /// </summary>
        private void ActiveBoosterStatusChangeEvent(TrackedBoosterType boosterType, bool IsOn)
        {
            switch (boosterType)
            {
                case TrackedBoosterType.Pregame_MegaSpin:
                    boosterTitleText.UpdateText(Localization.GetText("PregamePopup_BoosterMegaSpin_Title"));
                    boosterDescriptionText.UpdateText(Localization.GetText("PregamePopup_BoosterMegaSpin_Description"));
                    break;
                case TrackedBoosterType.Pregame_PlusBubbles:
                    boosterTitleText.UpdateText(Localization.GetText("PregamePopup_BoosterPlusBubbles_Title"));
                    boosterDescriptionText.UpdateText(Localization.GetText("PregamePopup_BoosterPlusBubbles_Description"));
                    break;
                case TrackedBoosterType.Pregame_SpellCheck:
                    boosterTitleText.UpdateText(Localization.GetText("PregamePopup_BoosterStarBlast_Title"));
                    boosterDescriptionText.UpdateText(Localization.GetText("PregamePopup_BoosterStarBlast_Description"));
                    break;                
            }

            if (BoosterStatusChangeEvent != null)
            {
                BoosterStatusChangeEvent(boosterType, IsOn);
            }
        }
        #endregion // event handlers

        #region Unity -- Update
        /// <summary>
        /// Refreshes the cruise countdown every frame while the popup is active.
        /// </summary>
        void Update()
        {
            if (m_cruiseTimerText == null)
                return;

            // If there's no time, clear out the text and return
            if (!MinimapEndTime.HasValue)
            {
                m_cruiseTimerText.text = string.Empty;
                return;
            }

            // Otherwise, get the time until the end
            TimeSpan timeLeft;
            // If reading the server time throws, a zero duration is shown and the update
            // continues.
            try
            {
                timeLeft = MinimapEndTime.Value - ServerTime.GetCurrentServerDateTime();
            }
            catch
            {
                timeLeft = TimeSpan.Zero;
            }
            m_cruiseTimerText.text = timeLeft.ToColonSeparatedString();
        }
        #endregion
    }
}
#pragma warning restore 618
