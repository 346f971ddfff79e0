/*
 * Schedules Android local notifications from game state and logs, on the next start, which
 * scheduled ones have since come due. Init registers the first instance and runs a startup pass:
 * for each notification kind with a recorded schedule whose fire time has passed, it sends an
 * analytics event, then it cancels everything and reschedules. Pausing the app schedules the full
 * set and resuming cancels it, while quitting schedules only if no pause has already done so.
 * ScheduleAllNotifications reads the saved player data and calls one Set method per kind, each of
 * which decides from rule flags and player state whether to call ScheduleNotification and with
 * what delay. Each scheduled notification stores two PlayerPrefs entries keyed by the start of its
 * message text.
 */
using Area730.Notifications;
using System;
using System.Collections.Generic;
using QuameVio.ZallaVan;
using UnityEngine;

public class LocalNotifications : MonoBehaviour
{
#pragma warning disable CS0649
    /// <summary>
    ///  ID's must be unique, less than 1000, and never change over the lifetime of the game.
    /// </summary>
    private enum Ids
    {
        /// <summary>
        /// Each value, cast to int, is the notification id handed to the plugin, so scheduling a
        /// kind again reuses the same id.
        /// </summary>
        FirstSession = 100,
        CoinsLeft = 101,
        TreasureHunt = 102,
        TreasureHunt2 = 103,
        HeartsFull = 104,
        CompleteMap = 105,
        CruiseStart = 106,
        CruiseEnd24 = 107,
        CruiseEnd2 = 108,
        CruiseEnd1 = 109,
        CruiseLastLevel = 110,
        ChallengeStart = 111,
        ChallengeEnd24 = 112,
        ChallengeEnd2 = 113,
        ChallengeEnd1 = 114,
        DailySpin = 115,
        OneLifeRestored = 116,
        MissionsStart = 117,
        MissionsRewardClaim = 118,
        StarChest10Left = 119,
        StarChestAlmost = 120,
    }
#pragma warning restore CS0649


    /// <summary>
    /// Set by the first Init call only. The Set methods schedule through this instance rather than
    /// through this.
    /// </summary>
    private static LocalNotifications instance = null;
    [SerializeField]
    bool devMode = false;

    bool isInEditor = false;
    /// <summary>
    /// True after a pause has scheduled the set, so OnApplicationQuit does not schedule it a second
    /// time.
    /// </summary>
    bool notificationsAreSet = false;

    QuameVio.ZallaVan.PlayerData playerData;
    /// <summary>
    /// Every Ids value needs an entry here, or the loops over the enum throw KeyNotFoundException.
    /// The first ten characters of each message also build its PlayerPrefs keys, so editing a
    /// message's opening changes its keys, and each message must be at least ten characters long.
    /// </summary>
    static Dictionary<Ids, string> notificationStrings = new Dictionary<Ids, string>()
    {
        { Ids.FirstSession, "\U0001f534 Can't stop! Won't stop! Pop till you drop! \U0001f535" },
        { Ids.CoinsLeft, "\U0001f300 SPIN THE WHEEL!\U0001f300\nWin boosters to beat levels!"},
        { Ids.TreasureHunt, "Let's go on a Treasure Hunt! \U0001f50D\n\U0001f3c6Collect all trophies and win a big reward! \U0001f3c6"},
        { Ids.TreasureHunt2, "Only one more Treasure Trophy left to collect! \U0001f3c6"},
        { Ids.HeartsFull, "\u2764\ufe0f Hearts are full again! \u2764\ufe0f\nTime to pop bubbles again! \U0001f4a5\U0001f535"},
        { Ids.CompleteMap, "\U0001f6a8 Beat only one more level to enter the next area! \U0001f6a8"},
        { Ids.CruiseStart, "\U0001f6a2 Play new puzzles on the Cruise Ship and win BIG PRIZES!"},
        { Ids.CruiseEnd24, "Cruise Ship sailing away in 24 hours!\nPlay and collect your rewards!\u26f4"},
        { Ids.CruiseEnd2, "Cruise Ship levels going away in 2 hours! \U0001f6a2"},
        { Ids.CruiseEnd1, "\u26f4 Last chance to play Cruise Ship levels! \u26f4"},
        { Ids.CruiseLastLevel, "\U0001f6a8 So close! One more level left on the Cruise Ship! \U0001f6a8"},
        { Ids.ChallengeStart, "\U0001f4c5  Play the Weekly Challenge to win rewards! \U0001f4c5"},
        { Ids.ChallengeEnd24, "⏰ 24 hours left for the Weekly Challenge!\nChance to win big!"},
        { Ids.ChallengeEnd2, "⌛\ufe0f Weekly Challenge ending in few hours! ⌛\ufe0f"},
        { Ids.ChallengeEnd1, "\U0001f6a8  Last chance to complete the Weekly Challenge! \U0001f6a8"},
        { Ids.DailySpin, "\U0001f300  SPIN THAT WHEEL!\U0001f300\nFREE SPIN is ready now!"},
        { Ids.OneLifeRestored, "You have one life restored! \u2764\ufe0f\nLet's try to beat that level again! \U0001f4a5\U0001f535"},
        { Ids.MissionsStart, "\U0001f4C5 NEW MISSIONS! Play to win rewards! \U0001f4C5" },
        { Ids.MissionsRewardClaim, "MISSION COMPLETE! Claim your \U0001F381 now!" },
        { Ids.StarChest10Left, "Collect more \u2b50\ufe0fs to win BIG rewards! \U0001f4b0" },
        { Ids.StarChestAlmost, "Just a few more \u2b50\ufe0fs needed to open the STAR CHEST! \U0001F381" },
    };

    private void Awake()
    {
        // Overrides whatever value the inspector set.
        devMode = false;
    }

    public void Init()
    {
        // A second component calling Init leaves the registered instance and the startup pass
        // untouched.
        if (LocalNotifications.instance != null) { return; }
        LocalNotifications.instance = this;
        CheckIfLaunchedFromNotification();
    }

    private void CheckIfLaunchedFromNotification()
    {
        CheckForImpressions();
    }

    void CheckForImpressions()
    {
        // A stored id key means the kind was scheduled and not cancelled before the app stopped.
        // The matching time key gives its fire time, and when that key is absent the current time
        // is used.
        foreach (Ids noteId in Enum.GetValues(typeof(Ids)))
        {
            string noteBody = notificationStrings[noteId];
            string noteIdKey = GetPrefsKeyForNoteId(noteBody);
            if (PlayerPrefs.HasKey(noteIdKey))
            {
                string noteTimeString = PlayerPrefs.GetString(GetPrefsKeyForNoteTime(noteBody), DateTimeOffset.UtcNow.ToString());
                DateTimeOffset noteTime = DateTimeOffset.Parse(noteTimeString);

                // The id key is removed before logging, so each schedule is counted at most once.
                PlayerPrefs.DeleteKey(noteIdKey);
                PlayerPrefs.Save();
                if (noteTime < DateTimeOffset.UtcNow)
                {
                    // Logs the whole minutes since the fire time. For example, a notification due
                    // at 10:00 and an app opened at 11:30 log 90.
                    LogNotificationEvent(noteId.ToString(), "IMPRESSION", (int)(DateTimeOffset.UtcNow - noteTime).TotalMinutes);
                }
            }
        }
        // This must run after the impression check, because cancelling deletes the keys that the
        // check reads.
        CancelAllNotifications();
        ScheduleAllNotifications();
    }

    void CancelAllNotifications()
    {
        // Clears the plugin's pending notifications. The loop then removes both keys for every
        // kind, so no impression is logged for them later.
        AndroidNotifications.cancelAll();
        foreach (Ids noteId in Enum.GetValues(typeof(Ids)))
        {
            PlayerPrefs.DeleteKey(GetPrefsKeyForNoteId(notificationStrings[noteId]));
            PlayerPrefs.DeleteKey(GetPrefsKeyForNoteTime(notificationStrings[noteId]));
            PlayerPrefs.Save();
        }
        Sony.SonyLog.Log(instance, "Canceled all scheduled local notifications");
    }


    /// <summary>
    /// Builds and schedules one notification, then records its id and UTC fire time in PlayerPrefs
    /// for the next startup pass. An empty message or a fire time in the past aborts without
    /// scheduling or storing anything. The comparison of a UTC time with local DateTimeOffset.Now
    /// is by instant, so the offset has no effect. Only ArgumentException is caught, and that
    /// includes the ArgumentOutOfRangeException that Substring throws for a message shorter than
    /// ten characters.
    /// </summary>
    private void ScheduleNotification(
        TimeSpan delay,
        Ids notificationId,
        string message,
        string title = null )
    {
        try
        {
            DateTimeOffset fireTime = DateTimeOffset.UtcNow + delay;

            // A null title becomes a single space.
            if (title == null) { title = " "; }

            if (string.IsNullOrEmpty(message))
            {
                Sony.SonyLog.Error(this, "Aborting new notification since message is empty. Type: " + notificationId.ToString());
                return;
            }

            if (fireTime < DateTimeOffset.Now)
            {
                Sony.SonyLog.Error(this, "Aborting new notification; attempting to schedule in the past.");
                return;
            }

            NotificationBuilder notification = new NotificationBuilder((int)notificationId, title, message);
            // The delay is recomputed from the stored fire time, so it comes out marginally
            // shorter than the delay passed in.
            notification.setDelay(fireTime - DateTimeOffset.UtcNow);
            notification.setSmallIcon("wofp_statusbaricon_48x48");
            notification.setAutoCancel(true);
            notification.setId((int)notificationId);

            if (!isInEditor)
            {
                AndroidNotifications.scheduleNotification(notification.build());
            }
            // These keys are written even when the plugin call is skipped, so the impression logic
            // still runs.
            PlayerPrefs.SetString(GetPrefsKeyForNoteId(message), notificationId.ToString());
            PlayerPrefs.SetString(GetPrefsKeyForNoteTime(message), fireTime.ToString());
            PlayerPrefs.Save();
            Sony.SonyLog.Log(this, "Scheduled notification of type: " + notificationId.ToString() + " to fire at: " + fireTime);
        }
        catch (System.ArgumentException e)
        {
            LogIt.Error(this, "ScheduleNotification exception :" + e.ToString());
        }
    }

    /// <summary>
    /// Takes the first ten UTF-16 characters, with an emoji counting as two, and then drops the
    /// spaces. For FirstSession those characters are the emoji, a space and "Can't s", which gives
    /// the key "Sony_LPID_" followed by the emoji and "Can'ts".
    /// </summary>
    private string GetPrefsKeyForNoteId(string noteBody)
    {
        return "Sony_LPID_" + noteBody.Substring(0, 10).Replace(" ", string.Empty);
    }

    private string GetPrefsKeyForNoteTime(string noteBody)
    {
        return "Sony_LPT_" + noteBody.Substring(0, 10).Replace(" ", string.Empty);
    }

    void OnApplicationQuit()
    {
        // Covers a quit that was not preceded by a pause.
        if (!notificationsAreSet) { ScheduleAllNotifications(); }
    }

    void OnApplicationPause(bool paused)
    {
        // Notifications are pending only while the app is in the background, and resuming cancels
        // them so none fire during play.
        if (paused) { ScheduleAllNotifications(); notificationsAreSet = true; }
        else { CancelAllNotifications(); notificationsAreSet = false; }
    }

    /// <summary>
    /// Sends one "notification" analytics event, with the kind, the effect label and a minute count
    /// as its parameters.
    /// </summary>
    void LogNotificationEvent(string noteType, string noteEffector, int minutesSinceImpression)
    {
        Dictionary<string, object> paramDict = new Dictionary<string, object>();
        paramDict.Add("itemType", noteType.ToString());
        paramDict.Add("effector", noteEffector);
        paramDict.Add("amount", minutesSinceImpression);
        Sony.Analytics.Custom_Event("notification", paramDict);
    }

    protected void ScheduleAllNotifications()
    {
        // Check if this is called from Init before the save data becomes available.
        if (Time.frameCount <= 2) { return; }
        // The Set methods read this cached field, so it must be assigned before any of them runs.
        // When the frame guard above returns early, a startup pass cancels without rescheduling,
        // and the next pause schedules instead.
        playerData = SaveService.instance.playerData;
        SetFirstInstall();
        SetCoinsLeft();
        SetTreasureHunt();
        SetHeartsNotifications();
        SetCompleteMap();
        SetDailySpin();
        SetCruiseNotifs();
        SetMissionNotifs();
        SetStarChestNotifs();
    }
    /// <summary>
    /// Schedules the FirstSession message 30 seconds from now.
    /// </summary>
    void TestNotification()
    {
        TimeSpan delay6days = new TimeSpan(0, 0, 30);
        string noteBodyTest = notificationStrings[Ids.FirstSession];

        ScheduleNotification(
            delay6days,
            Ids.FirstSession,
            notificationStrings[Ids.FirstSession]);
    }
    /// <summary>
    /// Keeps a FirstSession notification pending until its stored fire time has passed, and after
    /// that it never schedules it again. While the notification is pending, each call moves it four
    /// hours past the current time. If the stored value fails to parse, fireTime stays at its
    /// minimum value and the method returns.
    /// </summary>
    void SetFirstInstall()
    {
        if (!GameConstants.NotificationRules.allowFirstSession) { return; }

        DateTimeOffset fireTime;

        if (PlayerPrefs.HasKey("Sony_LP_FirstSession"))
        {
            DateTimeOffset.TryParse(PlayerPrefs.GetString("Sony_LP_FirstSession"), out fireTime);
            if (DateTimeOffset.UtcNow > fireTime)
            {
                return;
            }
        }

        fireTime = DateTimeOffset.UtcNow.AddHours(4);
        TimeSpan fireDelay = fireTime - DateTimeOffset.UtcNow;
        string noteBody = notificationStrings[Ids.FirstSession];

        ScheduleNotification(
            fireDelay,
            Ids.FirstSession,
            noteBody);
        PlayerPrefs.SetString("Sony_LP_FirstSession", fireTime.ToString());
    }
    void SetCoinsLeft()
    {
        if (!GameConstants.NotificationRules.allowCoinsLeft) { return; }

        // Only a balance above 1500 coins schedules this message, two hours out.
        if (playerData.GetCoins() > 1500)
        {
            DateTimeOffset fireTime = DateTimeOffset.UtcNow.AddHours(2);
            TimeSpan fireDelay = fireTime - DateTimeOffset.UtcNow;
            string noteBody = notificationStrings[Ids.CoinsLeft];

            instance.ScheduleNotification(
                fireDelay,
                Ids.CoinsLeft,
                noteBody);
        }
    }
    void SetTreasureHunt()
    {
        // Looks up the grouped world number for highestLevelCompletedIndex + 2 and subtracts one.
        // If that world's treasure reward is still uncollected, the message is scheduled ten hours
        // out.
        int worldId = Sony.Analytics.GetGroupedWorldNumber(playerData.highestLevelCompletedIndex + 2) - 1;
        if (GameConstants.NotificationRules.allowTreasureHunt &&
            !playerData.IsTreasureRewardCollected(worldId))
        {
            DateTimeOffset fireTime = DateTimeOffset.UtcNow.AddHours(10);
            TimeSpan fireDelay = fireTime - DateTimeOffset.UtcNow;
            string noteBody = notificationStrings[Ids.TreasureHunt];

            instance.ScheduleNotification(
                fireDelay,
                Ids.TreasureHunt,
                noteBody);
        }
    }
    void SetHeartsNotifications()
    {
        if (!GameConstants.NotificationRules.allowHeartsFull) { return; }

        if (playerData.life >= GameConstants.ints["HEART_LIMIT"]) { return; }

        // This holds the count of missing hearts. For example, with a limit of 5 and a life of 2
        // it is 3.
        int hoursUntilHeartsFull = GameConstants.ints["HEART_LIMIT"] - playerData.life;
        TimeSpan timeUntilAllHeartsRestored =
            UnityEngine.Object.FindObjectOfType<HeartReplenishTimer>().timeSpanLeft;

        // With no hearts left, a separate message fires when the running timer restores the first
        // one.
        if (playerData.life == 0)
        {
            string noteBody1 = notificationStrings[Ids.OneLifeRestored];
            instance.ScheduleNotification(
                timeUntilAllHeartsRestored,
                Ids.OneLifeRestored,
                noteBody1);
        }

        // The remaining timer time plus one full restore period for each further missing heart.
        // For example, 10 minutes left, 3 missing hearts and 1800 s per heart give 10 minutes +
        // 3600 s = 70 minutes.
        long durationToHeartsFull = (hoursUntilHeartsFull - 1) * HeartReplenishTimer.restoreDurationInSecs;
        timeUntilAllHeartsRestored = timeUntilAllHeartsRestored.Add(new TimeSpan(0, 0, (int)durationToHeartsFull));

        string noteBody2 = notificationStrings[Ids.HeartsFull];
        instance.ScheduleNotification(
            timeUntilAllHeartsRestored,
            Ids.HeartsFull,
            noteBody2);
    }

    void SetDailySpin()
    {
        if (!GameConstants.NotificationRules.allowDailySpin) { return; }

        // A spin time that has already passed schedules nothing, because the spin is already
        // available.
        if (playerData.nextDailySpin < DateTimeOffset.Now) { return; }


        TimeSpan dailyTimeSpan = playerData.nextDailySpin - DateTimeOffset.Now;
        string noteBody = notificationStrings[Ids.DailySpin];

        instance.ScheduleNotification(
            dailyTimeSpan,
            Ids.DailySpin,
            noteBody);
    }

    void SetCompleteMap()
    {
        if (!GameConstants.NotificationRules.allowCompleteMap) { return; }

        int worldId = LocalLevelDatabase.GetWorldIndex(playerData.highestLevelCompletedIndex);
        int numLevelsInWorld = LocalLevelDatabase.GetNumberOfLevelsInWorld(worldId);

        // Schedules only when the value below divides evenly by the world's level count. For
        // example, with 20 levels, a highestLevelCompletedIndex of 18 gives 20 % 20 = 0, so the
        // message is scheduled 12 hours out.
        if ((playerData.highestLevelCompletedIndex + 2) % numLevelsInWorld != 0) { return; }

        TimeSpan timeSpan12Hrs = new TimeSpan(12, 0, 0);
        string noteBody = notificationStrings[Ids.CompleteMap];

        instance.ScheduleNotification(
            timeSpan12Hrs,
            Ids.CompleteMap,
            noteBody);
    }

    void SetCruiseNotifs()
    {
    }

    void SetMissionNotifs()
    {
        if (!MissionManager.Instance.IsUnlocked) { return; }


        // The start message fires when the current missions' remaining time runs out.
        TimeSpan timespanUntilMissionsEnd = MissionManager.Instance.GetTimeLeftForCurrentMissions;
        string noteBody = notificationStrings[Ids.MissionsStart];

        instance.ScheduleNotification(
            timespanUntilMissionsEnd,
            Ids.MissionsStart,
            noteBody);

        // At most one reward-claim message is scheduled, an hour out, no matter how many missions
        // are complete.
        for (int idx = 0; idx < SaveService.instance.playerData.UserMissionSaveData.Count; idx++)
        {
            if (SaveService.instance.playerData.UserMissionSaveData[idx].IsMissionComplete())
            {
                TimeSpan delay = new TimeSpan(1, 0, 0);
                string rewardClaimnoteBody = notificationStrings[Ids.MissionsRewardClaim];

                instance.ScheduleNotification(
                    delay,
                    Ids.MissionsRewardClaim,
                    rewardClaimnoteBody);
                break;
            }
        }
    }

    /// <summary>
    /// No rule flag is checked here. A count of 17 or more picks StarChestAlmost, 10 to 16 picks
    /// StarChest10Left, and below 10 schedules nothing, each 12 hours out.
    /// </summary>
    void SetStarChestNotifs()
    {
        TimeSpan timeSpan12Hrs = new TimeSpan(12, 0, 0);

        int playerStarCount = SaveService.instance.playerData.currentStarCountForChest;
        if (playerStarCount >= 17)
        {
            string noteBody = notificationStrings[Ids.StarChestAlmost];
            instance.ScheduleNotification(
                timeSpan12Hrs,
                Ids.StarChestAlmost,
                noteBody);
        }
        else if (playerStarCount >= 10)
        {
            string noteBody = notificationStrings[Ids.StarChest10Left];
            instance.ScheduleNotification(
                timeSpan12Hrs,
                Ids.StarChest10Left,
                noteBody);
        }
    }
}
