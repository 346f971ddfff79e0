// Stand-in for SwrveUnity.SwrveConfig, SwrveUnity.AndroidChannel and SwrveLog (Swrve SDK for Unity): the settings the game gives Swrve, kept as given.
namespace SwrveUnity
{
    public class SwrveConfig
    {
        public string UserId;
        public string AppStore = "google";
        public string GCMSenderId;
        public string GCMPushNotificationTitle;
        public bool PushNotificationEnabled;
        public AndroidChannel DefaultAndroidChannel;
    }

    public class AndroidChannel
    {
        public enum ImportanceLevel { Default, High, Low, Max, Min, None }

        public AndroidChannel(string id, string name, ImportanceLevel importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id;
        public string Name;
        public ImportanceLevel Importance;
    }
}

public static class SwrveLog
{
    public enum LogLevel { Verbose, Info, Warning, Error, Disabled }

    public static LogLevel Level = LogLevel.Info;
}
