// Stand-in for UnityEngine.Application (Unity engine): data folders under GAME_DATA_DIR, platform facts, Quit flag, log event.
using System;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20,
        PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
        Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42,
        Hugarian = 18
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum ApplicationInstallMode { Unknown = 0, Store = 1, DeveloperBuild = 2, Adhoc = 3, Enterprise = 4, Editor = 5 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Action<bool> focusChanged;

        internal static bool s_quitRequested;
        static string s_dataDir;

        /// <summary>
        /// Both events are raised on the thread that logs here, while Unity delivers to
        /// logMessageReceived only the messages logged on the main thread.
        /// </summary>
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }
        internal static void RaiseQuitting() => quitting?.Invoke();
        internal static void RaiseFocus(bool f) => focusChanged?.Invoke(f);

        internal static string DataDir
        {
            get
            {
                if (s_dataDir == null)
                {
                    string d = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                    if (string.IsNullOrEmpty(d)) d = Path.Combine(AppContext.BaseDirectory, "gamedata");
                    s_dataDir = Path.GetFullPath(d);
                }
                Directory.CreateDirectory(s_dataDir);
                return s_dataDir;
            }
        }
        internal static void ResetPaths() { s_dataDir = null; }
        static string Sub(string name) { var p = Path.Combine(DataDir, name); Directory.CreateDirectory(p); return p; }

        /// <summary>
        /// Unity uses its own folder for each platform, but here persistentDataPath is
        /// GAME_DATA_DIR (or gamedata beside the program), and the other paths are subfolders of
        /// it, each created when it is read.
        /// </summary>
        public static string persistentDataPath => DataDir;
        public static string temporaryCachePath => Sub("cache");
        public static string dataPath => Sub("Data");
        public static string streamingAssetsPath => Sub("StreamingAssets");
        public static string consoleLogPath => "";
        public static string absoluteURL => "";
        [Obsolete("Use absoluteURL instead.")]
        public static string srcValue => "";

        /// <summary>
        /// These are fixed values whatever the host is, while Unity reports the platform it runs
        /// on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static bool isMobilePlatform => true;
        public static bool isConsolePlatform => false;
        public static bool isPlaying => true;
        public static bool isFocused { get; internal set; } = true;
        public static bool isBatchMode => false;
        public static bool genuine => true;
        public static bool genuineCheckAvailable => false;
        public static ApplicationInstallMode installMode => ApplicationInstallMode.Store;
        /// <summary>
        /// Comes from GAME_VERSION, else "1.0.0", while Unity reports the version set in the build.
        /// </summary>
        public static string version { get { var v = Environment.GetEnvironmentVariable("GAME_VERSION"); return string.IsNullOrEmpty(v) ? "1.0.0" : v; } }
        public static string unityVersion => "2017.4.40f1";
        public static string identifier { get { var v = Environment.GetEnvironmentVariable("GAME_BUNDLE_ID"); return string.IsNullOrEmpty(v) ? DefaultIdentifier() : v; } }
        static string s_defaultIdentifier;

        // No GAME_BUNDLE_ID: the first id that the game's list of content servers (PriorityDownloadManager.serverUri)
        // names, the first string its code loads (ldstr), so that the content comes with GAME_SERVER alone.
        static string DefaultIdentifier()
        {
            if (s_defaultIdentifier != null) return s_defaultIdentifier;
            MethodInfo getter = Type.GetType("QuameVio.ServerService.PriorityDownloadManager, Game")?.GetProperty("serverUri", BindingFlags.NonPublic | BindingFlags.Instance)?.GetGetMethod(true);
            byte[] il = getter?.GetMethodBody().GetILAsByteArray() ?? new byte[0];
            for (int i = 0; i + 4 < il.Length; i++)
                if (il[i] == 0x72 && il[i + 4] == 0x70) return s_defaultIdentifier = getter.Module.ResolveString(BitConverter.ToInt32(il, i + 1));
            return "";
        }
        public static string applicationIdentifier => identifier;
        [Obsolete("bundleIdentifier is deprecated. Please use identifier instead (UnityUpgradable) -> identifier", false)]
        public static string bundleIdentifier => identifier;
        public static string productName => "Game";
        public static string companyName => "";
        public static string cloudProjectId => "";
        public static string buildGUID => "";
        /// <summary>
        /// Always English here, while Unity reports the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        /// <summary>
        /// Unity reports the device's network state, but here the value depends only on whether
        /// GAME_SERVER is set.
        /// </summary>
        public static NetworkReachability internetReachability =>
            string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER")) ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Writes the URL to standard output instead of opening it.
        /// </summary>
        public static void OpenURL(string url) => Console.Out.WriteLine("[OpenURL] " + url);
        /// <summary>
        /// Both overloads only set s_quitRequested and ignore any exit code, while Unity shuts the
        /// player down.
        /// </summary>
        public static void Quit() { s_quitRequested = true; }
        public static void Quit(int exitCode) { s_quitRequested = true; }
        public static bool CanStreamedLevelBeLoaded(string levelName) => Engine.FindSceneIndex(levelName) >= 0;
        public static bool CanStreamedLevelBeLoaded(int levelIndex) => levelIndex >= 0 && levelIndex < Engine.s_registered.Count;

        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(string name) => SceneManager.LoadScene(name);
        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(int index) => SceneManager.LoadScene(index);
        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevelAdditive(string name) => SceneManager.LoadScene(name, LoadSceneMode.Additive);
        [Obsolete("Use SceneManager.LoadSceneAsync")]
        public static AsyncOperation LoadLevelAsync(string name) => SceneManager.LoadSceneAsync(name);
        [Obsolete("Use SceneManager.LoadSceneAsync")]
        public static AsyncOperation LoadLevelAsync(int index) => SceneManager.LoadSceneAsync(index);
        [Obsolete("Use SceneManager.GetActiveScene().buildIndex")]
        public static int loadedLevel => SceneManager.GetActiveScene().buildIndex;
        [Obsolete("Use SceneManager.GetActiveScene().name")]
        public static string loadedLevelName => SceneManager.GetActiveScene().name;
        [Obsolete("Use SceneManager.sceneCountInBuildSettings")]
        public static int levelCount => Engine.s_registered.Count;
        [Obsolete("This property is deprecated, please use LoadLevelAsync to detect if a specific scene is currently loading.")]
        public static bool isLoadingLevel => Engine.s_pendingLoads.Count > 0;
    }

}
