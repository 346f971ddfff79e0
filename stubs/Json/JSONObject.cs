// Stand-in for Boomlagoon.JSON.JSONObject (Boomlagoon JSON): the game only imports the namespace; parsing and writing are handed on to Newtonsoft.Json.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Boomlagoon.JSON
{
    public class JSONObject
    {
        readonly JObject m_obj;

        JSONObject(JObject obj) { m_obj = obj; }
        public JSONObject() : this(new JObject()) { }

        // Returns null when the text is not a JSON object, as Boomlagoon's parser does.
        public static JSONObject Parse(string jsonString)
        {
            try { return JToken.Parse(jsonString) is JObject o ? new JSONObject(o) : null; }
            catch (JsonException) { return null; }
        }

        public override string ToString() => m_obj.ToString(Formatting.None);
    }
}
