// Stand-in for UnityEngine.RemoteSettings (Unity engine): key/value settings read from remotesettings.json (one flat JSON object) in GAME_DATA_DIR when that file exists.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();

        public static event UpdatedEventHandler Updated;
        public static event Action BeforeFetchFromServer;
        public static event Action<bool, bool, int> Completed;

        static Dictionary<string, JToken> s_Values;

        static Dictionary<string, JToken> Values
        {
            get
            {
                if (s_Values == null) Load();
                return s_Values;
            }
        }

        static void Load()
        {
            var values = new Dictionary<string, JToken>();
            try
            {
                string file = Path.Combine(Application.persistentDataPath, "remotesettings.json");
                if (File.Exists(file))
                {
                    foreach (var p in JObject.Parse(File.ReadAllText(file)).Properties()) values[p.Name] = p.Value;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("RemoteSettings: could not read remotesettings.json: " + e.Message);
            }
            s_Values = values;
        }

        // Reads the file again and raises Updated.
        public static void ForceUpdate()
        {
            if (BeforeFetchFromServer != null) BeforeFetchFromServer();
            Load();
            if (Updated != null) Updated();
            // The arguments are fixed (not from the server, settings changed, response 200)
            // whatever the file held, unlike Unity, which passes the real outcome of the fetch.
            if (Completed != null) Completed(false, true, 200);
        }

        /// <summary>
        /// Always false here, unlike Unity, which reports whether the current values came from the
        /// server rather than from the local cache.
        /// </summary>
        public static bool WasLastUpdatedFromServer() { return false; }

        public static bool HasKey(string key) { return key != null && Values.ContainsKey(key); }
        public static int GetCount() { return Values.Count; }
        public static string[] GetKeys() { return new List<string>(Values.Keys).ToArray(); }

        static T Get<T>(string key, T defaultValue)
        {
            JToken t;
            if (key == null || !Values.TryGetValue(key, out t) || t == null || t.Type == JTokenType.Null) return defaultValue;
            try { return t.ToObject<T>(); }
            catch (Exception) { return defaultValue; }
        }

        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static long GetLong(string key) { return Get(key, 0L); }
        public static long GetLong(string key, long defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static bool GetBool(string key) { return Get(key, false); }
        public static bool GetBool(string key, bool defaultValue) { return Get(key, defaultValue); }

        // Drops the cached values (for tests that change the file).
        internal static void Reset() { s_Values = null; }
    }
}
