// Stand-in for UnityEngine.PlayerPrefs (Unity engine): key/values kept in playerprefs.json under GAME_DATA_DIR.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public class PlayerPrefs
    {
        static Dictionary<string, object> s_values;

        static string FilePath => Path.Combine(Application.DataDir, "playerprefs.json");

        /// <summary>
        /// Values are loaded from the JSON file on first use. An unreadable file logs a warning and
        /// leaves the set empty, and only whole numbers, decimals and strings from the file are
        /// kept. Unity instead keeps these in a platform store such as the registry or a plist.
        /// </summary>
        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath))
                    {
                        foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                        {
                            switch (p.Value.Type)
                            {
                                case JTokenType.Integer: s_values[p.Name] = (int)(long)p.Value; break;
                                case JTokenType.Float: s_values[p.Name] = (float)(double)p.Value; break;
                                case JTokenType.String: s_values[p.Name] = (string)p.Value; break;
                            }
                        }
                    }
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message); }
                return s_values;
            }
        }

        internal static void ClearCache() { s_values = null; }

        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => key != null && Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (key != null) Values.Remove(key); }
        public static void DeleteAll() => Values.Clear();

        public static void Save()
        {
            if (s_values == null) return;
            var o = new JObject();
            foreach (var kv in s_values)
            {
                if (kv.Value is int i) o[kv.Key] = i;
                else if (kv.Value is float f) o[kv.Key] = new JValue((double)f);
                else o[kv.Key] = (string)kv.Value;
            }
            string path = FilePath, tmp = path + ".tmp";
            File.WriteAllText(tmp, o.ToString(Formatting.Indented));
            File.Move(tmp, path, true);
        }
    }
}
