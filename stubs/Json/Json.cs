// Stand-in for the global MiniJSON Json class (MiniJSON, Dictionary flavour): Deserialize handed on to Newtonsoft.Json, objects as Dictionary<string, object>, arrays as List<object>, integers as long.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class Json
{
    // Returns null when the text is not valid JSON, as MiniJSON does.
    public static object Deserialize(string json)
    {
        if (json == null) return null;
        try
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { FloatParseHandling = FloatParseHandling.Double, DateParseHandling = DateParseHandling.None })
            {
                var token = JToken.ReadFrom(reader);
                if (reader.Read()) return null;
                return ToPlain(token);
            }
        }
        catch (JsonException) { return null; }
    }

    static object ToPlain(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                var dict = new Dictionary<string, object>();
                foreach (var p in (JObject)token) dict[p.Key] = ToPlain(p.Value);
                return dict;
            case JTokenType.Array:
                var list = new List<object>();
                foreach (var item in (JArray)token) list.Add(ToPlain(item));
                return list;
            case JTokenType.Integer: return token.Value<long>();
            case JTokenType.Float: return token.Value<double>();
            case JTokenType.Boolean: return token.Value<bool>();
            case JTokenType.Null:
            case JTokenType.Undefined: return null;
            default: return token.ToString();
        }
    }
}
