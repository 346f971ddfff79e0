/*
 * Backs the minimap with the game's saved player data. Most properties read or write a Minimap
 * field on the PlayerData held by the save service. When there is no player data, getters fall
 * back to 0, -1, null, false or the default time, and setters log an error and change nothing. The
 * save service comes from its singleton or, failing that, from a cached scene search, and
 * PlayerData is read from it on every access. Changes stay in memory until Save runs, except
 * ActiveEventId, whose setter saves at once. The class also starts scene loads, finds the popup
 * service, fetches the profile picture and records best level results, which also updates the star
 * counters.
 */
using System;
using QuameVio.Minimap;
using QuameVio.Utilites;
using QuameVio.ZallaVan;
using QuameVio.BubbleShooter;
using UnityEngine;
using System.Collections.Generic;

using PopupService = QuameVio.BubbleShooter.PopupService;
using LevelLoader = QuameVio.ZallaVan.LevelLoader;
using static UnityEngine.Object;
using QuameVio.Lannodex;

public class WheelMinimapModel : BaseMinimapModel
{
    // Member Data
    private bool alreadyDisplayedRewardIdWarning;
    /// <summary>
    /// Filled on the first successful lookup in the PopupService property. It stays null, and the
    /// lookup repeats, until a popup service is found.
    /// </summary>
    private PopupService m_popupServiceInstance;
    /// <summary>
    /// Used only when the SaveService singleton is null. It holds the scene search result so the
    /// search is not repeated once a service is found.
    /// </summary>
    private SaveService m_cachedSaveService;

    /// <summary>
    /// Returned by Cohort when the string constants or their key are missing.
    /// </summary>
    private const string DefaultCohort = "DEFAULT";


    // Properties
    public TreasureHuntItemDatabase TreasureHuntItemDatabase { get; private set; }

    public override int HeartsRemaining
    {
        get
        {
            if (PlayerData == null)
            {
                return 0;
            }

            return PlayerData.life;
        }
    }

    public override string LastLevelOutcome
    {
        get
        {
            if (PlayerData == null)
            {
                return null;
            }

            return PlayerData.MinimapLastLevelOutcome;
        }
        set
        {
            if (PlayerData == null)
            {
                LogIt.Error(this, "null PlayerData. Cannot set LastLevelOutcome.");
                return;
            }

            PlayerData.MinimapLastLevelOutcome = value;
        }
    }
    public override bool RewardsGivenForActiveEvent
    {
        get
        {
            return (PlayerData != null && PlayerData.MinimapRewardsGivenForActiveEvent);
        }
        set
        {
            if (PlayerData == null)
            {
                LogIt.Error(this, "null PlayerData. Cannot set RewardsGivenForActiveEvent.");
                return;
            }

            PlayerData.MinimapRewardsGivenForActiveEvent = value;
        }
    }

    public override string ActiveEventId
    {
        get
        {
            if (PlayerData == null)
            {
                return null;
            }

            return PlayerData.MinimapActiveEventId;
        }
        set
        {
            if (PlayerData == null)
            {
                LogIt.Error(this, "null PlayerData. Cannot set ActiveEventId.");
                return;
            }

            // This is the only setter here that saves right away. SaveService cannot be null at
            // this point, because PlayerData was non-null and is read from it.
            LogIt.Garth(this, "Setting ActiveEventId to " + value);
            PlayerData.MinimapActiveEventId = value;
            SaveService.Save();
        }
    }
    public override bool FtuePopupShown
    {
        get
        {
            return (PlayerData != null && PlayerData.MinimapFtuePopupShown);
        }
        set
        {
            if (PlayerData == null)
            {
                LogIt.Error(this, "null PlayerData. Cannot set FtuePopupShown.");
                return;
            }

            PlayerData.MinimapFtuePopupShown = value;
        }
    }
    public override DateTimeOffset LastLevelOutcomeTime
    {
        get
        {
            if (PlayerData == null)
            {
                return default(DateTimeOffset);
            }

            // The stored ticks are read back with a zero offset. A stored value of 0 therefore
            // gives the same result as the no-player-data fallback.
            long ticks = PlayerData.MinimapLastLevelOutcomeTimeTicks;
            return new DateTimeOffset(ticks, TimeSpan.Zero);
        }
        set
        {
            if (PlayerData == null)
            {
                LogIt.Error(this, "null PlayerData. Cannot set LastLevelOutcomeTime.");
                return;
            }

            // Only the clock ticks of the given value are stored, not its offset. The value read
            // back always has offset zero.
            PlayerData.MinimapLastLevelOutcomeTimeTicks = value.Ticks;
        }
    }
    public override bool RunningOutOfTimeShown
    {
        get
        {
            return (PlayerData != null && PlayerData.MinimapRunningOutOfTimePopupShown);
        }
        set
        {
            if (PlayerData == null)
            {
                LogIt.Error(this, "null PlayerData. Cannot set RanOutOfTimePopupShown.");
                return;
            }

            PlayerData.MinimapRunningOutOfTimePopupShown = value;
        }
    }
    public override bool HasVisitedMinimapScene
    {
        get
        {
            return (PlayerData != null && PlayerData.MinimapHasVisitedScene);
        }
        set
        {
            if (PlayerData == null)
            {
                LogIt.Error(this, "null PlayerData. Cannot set HasVisitedMinimapScene.");
                return;
            }

            PlayerData.MinimapHasVisitedScene = value;
        }
    }
    public override DateTimeOffset TimePlayerStartedEvent
    {
        get
        {
            if (PlayerData == null)
            {
                return default(DateTimeOffset);
            }

            long ticks = PlayerData.MinimapTimeEventStartedTicks;
            return new DateTimeOffset(ticks, TimeSpan.Zero);
        }
        set
        {
            if (PlayerData == null)
            {
                LogIt.Error(this, "null PlayerData. Cannot set TimePlayerStartedEvent.");
                return;
            }

            PlayerData.MinimapTimeEventStartedTicks = value.Ticks;
        }
    }
    public override string[] CompletedEventIds
    {
        get
        {
            return PlayerData == null ? null : PlayerData.MinimapCompletedEventIds;
        }
    }

    public override int HighestMainGameLevelNumberCompleted
    {
        get
        {
            // Returns -1 when there is no player data. Otherwise the stored zero-based index is
            // shifted by one, so an index of 4 reports level 5.
            if (PlayerData == null)
            {
                return -1;
            }

            // In progress level zero-indexed so highest completed main game level number is:
            return PlayerData.highestLevelCompletedIndex + 1;
        }
    }

    public override string Cohort
    {
        get
        {
            if (GameConstants.strings == null)
            {
                return DefaultCohort;
            }

            const string keyName = "CRUISE_DATA_GROUP";

            string cohort;
            // A missing key gives "DEFAULT", the same result as missing constants.
            return GameConstants.strings.TryGetValue(keyName, out cohort) ? cohort : DefaultCohort;
        }
    }

    public override bool RogueLike
    {
        get
        {
            LogIt.Warn(this, "The RogueLike property is not implemented. Always returning false.");
            return true;
        }
    }

    public override int CoinCount
    {
        get {
            return (PlayerData != null) ? PlayerData.GetCoins() : 0;
        }
    }

    public override int LifeCount
    {
        get {
            return (PlayerData != null) ? PlayerData.life : 0;
        }
    }

    public override int MaxLives
    {
        get {
            int maxLives;
            // Reads "HEART_LIMIT" from the integer constants and returns 0 when the key is absent.
            return GameConstants.ints.TryGetValue("HEART_LIMIT", out maxLives) ? maxLives : 0;
        }
    }

    public override LevelResult[] LevelResults
    {
        get
        {
            if (PlayerData == null)
            {
                return null;
            }

            return PlayerData.MinimapLevelResults;
        }
        set
        {
            if (PlayerData == null)
            {
                LogIt.Error(this, "Cannot set LevelResults to a null PlayerData");
                return;
            }

            PlayerData.MinimapLevelResults = value;
        }
    }
    #region BaseMinimapModel implementation

    public override void RecordEventIdAsComplete(string currentEventId)
    {
        if (string.IsNullOrEmpty(currentEventId))
        {
            LogIt.Error(this, "Cannot RecordEventIdAsComplete with a missing currentEventId");
            return;
        }

        if (PlayerData == null)
        {
            LogIt.Error(this, "Cannot RecordEventIdAsComplete with a null PlayerData");
            return;
        }

        // A null or empty list is replaced by a new one-element array holding the id.
        if (PlayerData.MinimapCompletedEventIds == null || PlayerData.MinimapCompletedEventIds.Length <= 0)
        {
            PlayerData.MinimapCompletedEventIds = new string[] { currentEventId };
            return;
        }

        // A linear scan keeps ids unique; an id already present leaves the array unchanged.
        foreach (var thisId in PlayerData.MinimapCompletedEventIds)
        {
            if (thisId == currentEventId)
            {
                return;
            }
        }

        // Grows the array by one and appends at the end, so ["a","b"] plus "c" gives
        // ["a","b","c"]. Nothing is saved here; callers must call Save.
        var newIds = new string[PlayerData.MinimapCompletedEventIds.Length + 1];
        PlayerData.MinimapCompletedEventIds.CopyTo(newIds, 0);
        newIds[newIds.Length - 1] = currentEventId;
        PlayerData.MinimapCompletedEventIds = newIds;
    }

    public override void Save()
    {
        if (SaveService == null)
        {
            LogIt.Error(this, "Cannot Save with a null SaveService");
            return;
        }

        // Persists every in-memory player data change, including those made by the plain setters
        // above.
        SaveService.Save();
    }

    public override void CheatClearMinimapPlayerData()
    {
        if (PlayerData == null)
        {
            LogIt.Error(this, "Cannot EditorCheatResetCompletedEvents with a null PlayerData");
            return;
        }

        LogIt.Log(this, "EditorCheatResetCompletedEvents running.");

        // Resets every minimap field to empty, zero or false. Coins and lives are not touched, and
        // nothing is saved.
        PlayerData.MinimapCompletedEventIds = new string[0];
        PlayerData.MinimapActiveEventId = string.Empty;
        PlayerData.MinimapFtuePopupShown = false;
        PlayerData.MinimapHasVisitedScene = false;
        PlayerData.MinimapLastLevelOutcome = string.Empty;
        PlayerData.MinimapLastLevelOutcomeTimeTicks = 0;
        PlayerData.MinimapLevelNumberCompleted = 0;
        PlayerData.MinimapLevelResults = new LevelResult[0];
        PlayerData.MinimapRewardsGivenForActiveEvent = false;
        PlayerData.MinimapRunningOutOfTimePopupShown = false;
        PlayerData.MinimapTimeEventStartedTicks = 0;
    }

    public override bool GetRewardIdIsValid(string rewardId)
    {
        // The flag limits the warning to once per model instance. The method returns true for any
        // id, including null.
        if (!alreadyDisplayedRewardIdWarning) {
            LogIt.Warn(this, "GetRewardIdIsValid is not implemented. Returning true.");
            alreadyDisplayedRewardIdWarning = true;
        }
        return true;
    }

    public override void PlayLevel(string levelFilename, int levelNumber)
    {
        // Saves before the scene change so minimap progress is written before the level loads.
        Save();
        PerformanceCounter.StartTrackingLoadTime(Sony.LoadType.CRUISE_GAME.ToString());

        // Converts the 1-based level number to the 0-based index the loader takes, so level 3 is
        // passed as 2.
        LevelLoader.PlayMinimapLevel(levelFilename, levelNumber - 1);
    }

    public override void LeaveMinimapScene()
    {
        PerformanceCounter.StartTrackingLoadTime(Sony.LoadType.CRUISE_MAP.ToString());

        LoadingScreen.LoadLevel("WorldMap");
    }

    public override void GetPlayerPicture(Action<Texture2D> callback)
    {
        // When the user is not logged in, the callback gets a null texture right away and no fetch
        // starts.
        if (!FbService.instance.IsLoggedIn)
        {
            callback.Dispatch(null);
            return;
        }

        // The returned id is ignored; only the picture is passed on, and a null callback is
        // skipped.
        Action<string, Texture2D> onComplete = (fbId, pic) =>
        {
            if (callback != null)
            {
                callback.Dispatch(pic);
            }
        };

        FbService.instance.GetProfilePicture(null, onComplete);
    }

    public override PopupService PopupService
    {
        get
        {
            // Prefers the singleton when it has an attach point; otherwise it searches the scene.
            if (m_popupServiceInstance == null)
            {
                if (PopupService.instance != null && PopupService.instance.attachPoint != null)
                {
                    m_popupServiceInstance = PopupService.instance;
                }
                else
                {
                    // A null search result is not cached in practice, so the next access searches
                    // again.
                    m_popupServiceInstance = FindObjectOfType<PopupService>();
                }
            }
            
            return m_popupServiceInstance;
        }
    }

    public override void GoToMinimapScene()
    {
        Action onSuccess = () => {
            LoadingScreen.LoadLevel("Minimap");
        };

        LogIt.Garth(this, "Going to minimap.");

        // The scene load starts only in the success callback, after the atlases have been loaded.
        LannodexMinimapEventService.Instance.LoadAtlasesBeforeMinimapScene(onSuccess);
    }

    // Given I have already loaded the model, honestly, I do not want to be recopying values
    // from the model to the minimap model. It does not belong in the model.
    public override int LevelNumberCompleted {
        get {
            // Returns -1 when there is no player data, so the value differs from a real count of
            // 0.
            if (PlayerData == null)
            {
                return -1;
            }

            return PlayerData.MinimapLevelNumberCompleted;
        }

        set
        {
            if (PlayerData == null)
            {
                LogIt.Error(this, "Cannot set LevelNumberCompleted with a null PlayerData.");
                return;
            }

            PlayerData.MinimapLevelNumberCompleted = value;
        }
    }

    #endregion

    #region Constructors and supporting Properties
    /// <summary>
    /// Leaves TreasureHuntItemDatabase null; only the other constructor sets it.
    /// </summary>
    public WheelMinimapModel()
    {
    }

    public WheelMinimapModel(TreasureHuntItemDatabase treasureHuntItemDatabase)
    {
        LogIt.Garth(this, "Received TreasureHuntItemDatabase: " + treasureHuntItemDatabase);
        TreasureHuntItemDatabase = treasureHuntItemDatabase;
    }

    private PlayerData PlayerData {
        get {
            // Looked up on every access rather than cached, so it always follows whichever save
            // service is current.
            return (SaveService != null) ? SaveService.playerData : null;
        }
    }

    private SaveService SaveService {
        get {
            // The singleton wins whenever it exists; the cached scene result is used only while it
            // is null.
            if (QuameVio.ZallaVan.SaveService.instance != null && QuameVio.ZallaVan.SaveService.instance != null)
            {
                return QuameVio.ZallaVan.SaveService.instance;
            }

            if (m_cachedSaveService == null)
            {
                // Searches the scene only while nothing is cached. After a hit, the same object is
                // returned until the singleton appears.
                m_cachedSaveService = FindObjectOfType<SaveService>();
            }

            return m_cachedSaveService;
        }
    }
    #endregion

    public void SetBestLevelResult(int levelIndex, int bubbleShooterScore, int bubbleShooterStars)
    {
        List<LevelResult> levelResults;
        // Works on a list copy of the stored array; the stored array is replaced only when a
        // result is written.
        if (PlayerData.MinimapLevelResults == null) {
            levelResults = new List<LevelResult>();
        } else {
            levelResults = new List<LevelResult>(PlayerData.MinimapLevelResults);
        }

        // Walks backwards so that removing a null entry does not shift entries that have not been
        // visited yet.
        for (int i = levelResults.Count - 1; i >= 0; i--) {
            if (levelResults[i] == null) {
                levelResults.RemoveAt(i);
            }
            else if (levelResults[i].levelIndex == levelIndex) {
                // An equal or higher existing score wins and the method returns. The pruned nulls
                // are then not written back, because the store happens only on the update paths.
                if(levelResults[i].score >= bubbleShooterScore){
                    return;
                }
                // The star counters grow by the difference in stars. An old result of 2 stars
                // improved to 3 stars sets starsAboutToBeShown to 1 and adds 1 to
                // currentStarCountForChest.
                SaveService.instance.playerData.starsAboutToBeShown = bubbleShooterStars - levelResults[i].stars;
                SaveService.instance.playerData.currentStarCountForChest += bubbleShooterStars - levelResults[i].stars;
                levelResults[i].score = bubbleShooterScore;
                levelResults[i].stars = bubbleShooterStars;
                // Writes back the pruned and updated list as a new array and stops. At most one
                // entry per level index is updated.
                PlayerData.MinimapLevelResults = levelResults.ToArray();
                return;
            }
        }

        // When no entry matches the index, the level's full star count is shown and added to the
        // chest count.
        SaveService.instance.playerData.starsAboutToBeShown = bubbleShooterStars;
        SaveService.instance.playerData.currentStarCountForChest += bubbleShooterStars;
        levelResults.Add(new LevelResult(levelIndex, bubbleShooterScore, bubbleShooterStars));
        // The new result goes at the end of the list, and the whole list is stored as a fresh
        // array without saving.
        PlayerData.MinimapLevelResults = levelResults.ToArray();
    }
}
