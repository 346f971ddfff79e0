// Stand-in for DeltaDNA.DDNA, DeltaDNA.Logger and DeltaDNA.ClientInfo (deltaDNA SDK for Unity): keeps its start settings and records every event it is sent after StartSDK (RecordedEvents); nothing is uploaded.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DeltaDNA
{
    public static class Logger
    {
        public enum Level { DEBUG = 0, INFO = 1, WARN = 2, ERROR = 3 }

        public static Level CurrentLevel = Level.WARN;
    }

    public static class ClientInfo
    {
        public static string DeviceName { get { return SystemInfo.deviceModel; } }
    }

    public class DDNA
    {
        static DDNA s_Instance;
        static int s_Sessions;

        public static DDNA Instance { get { return s_Instance ?? (s_Instance = new DDNA()); } }

        public readonly List<Dictionary<string, object>> RecordedEvents = new List<Dictionary<string, object>>();

        public bool HasStarted { get; private set; }
        public string EnvironmentKey { get; private set; }
        public string CollectURL { get; private set; }
        public string EngageURL { get; private set; }
        public string SessionID { get; private set; }
        public string ClientVersion { get; set; }
        public string UserID { get; set; }

        public void SetLoggingLevel(Logger.Level level) { Logger.CurrentLevel = level; }

        public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
        {
            EnvironmentKey = envKey;
            CollectURL = collectURL;
            EngageURL = engageURL;
            if (!string.IsNullOrEmpty(userID)) UserID = userID;
            if (string.IsNullOrEmpty(UserID)) UserID = SystemInfo.deviceUniqueIdentifier;
            // Session ids here come from a process-wide counter (session-1, session-2, ...), while
            // deltaDNA's SDK makes a GUID for each session.
            SessionID = "session-" + (++s_Sessions);
            HasStarted = true;
        }

        public void RecordEvent(GameEvent gameEvent)
        {
            if (gameEvent == null) throw new ArgumentNullException("gameEvent");
            if (!HasStarted)
            {
                if (Logger.CurrentLevel <= Logger.Level.WARN) Debug.LogWarning("[DDNA] Event " + gameEvent.Name + " not recorded: the SDK has not been started");
                return;
            }
            var e = gameEvent.AsDictionary();
            e["userID"] = UserID;
            e["sessionID"] = SessionID;
            e["eventTimestamp"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");
            RecordedEvents.Add(e);
        }
    }
}
