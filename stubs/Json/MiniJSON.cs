// Stand-in for the global MiniJSON class (MiniJSON, Hashtable flavour): jsonDecode/jsonEncode handed on to Newtonsoft.Json, objects as Hashtable, arrays as ArrayList, numbers as double.
using System;
using System.Collections;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MiniJSON
{
    // Returns null when the text is not valid JSON, as MiniJSON does.
    public static object jsonDecode(string json)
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

    // Returns null when the value cannot be written as JSON.
    public static string jsonEncode(object json)
    {
        try { return JsonConvert.SerializeObject(json, Formatting.None); }
        catch (JsonException) { return null; }
    }

    static object ToPlain(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                var table = new Hashtable();
                foreach (var p in (JObject)token) table[p.Key] = ToPlain(p.Value);
                return table;
            case JTokenType.Array:
                var list = new ArrayList();
                foreach (var item in (JArray)token) list.Add(ToPlain(item));
                return list;
            case JTokenType.Integer:
            case JTokenType.Float: return token.Value<double>();
            case JTokenType.Boolean: return token.Value<bool>();
            case JTokenType.Null:
            case JTokenType.Undefined: return null;
            default: return token.ToString();
        }
    }
}
