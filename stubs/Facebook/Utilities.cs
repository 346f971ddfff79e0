// Stand-in for Facebook.Unity.Utilities and the SDK's JSON shapes (Facebook SDK for Unity): epoch seconds, typed dictionary lookups, JSON as Dictionary<string, object>/List<object> via Newtonsoft.Json.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.Unity
{
    public static class Utilities
    {
        public static long TotalSeconds(this DateTime dateTime)
        {
            return (long)(dateTime - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            object obj;
            if (dictionary != null && dictionary.TryGetValue(key, out obj) && obj is T)
            {
                value = (T)obj;
                return true;
            }
            value = default(T);
            return false;
        }
    }

    // JSON text of the Graph results; parsing is the global Json.Deserialize (objects as Dictionary<string, object>).
    internal static class GraphJson
    {
        public static string Serialize(object value) { return JsonConvert.SerializeObject(value); }
    }
}
