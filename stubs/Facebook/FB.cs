// Stand-in for Facebook.Unity.FB (Facebook SDK for Unity): login, Graph calls and app requests answered on the next frame from the local file facebook_users.json; app events recorded. Nothing leaves the machine.
//
// The file lives in UnityEngine.Application.persistentDataPath. Absent = nobody can log in (login is cancelled).
// A login's access token is kept there in facebook_token.json, restored by Init at the next start; LogOut deletes it.
// Format (JSON):
//   {
//     "me":       { "id": "100001", "name": "Ann Example", "first_name": "Ann", "last_name": "Example",
//                   "email": "ann@example.com", "picture": "pictures/ann.png" },
//     "friends":  [ { "id": "100002", "name": "Bo Example", "first_name": "Bo", "installed": true, "picture": "pictures/bo.png" } ],
//     "requests": [ { "id": "5001", "from": { "id": "100002", "name": "Bo Example" }, "message": "Bo sent you a Heart", "data": "HeartSent" } ]
//   }
// "me" is the user who logs in; "friends" (those with "installed": true, who use the app) answer /me/friends; any may be asked by id; "requests" answer /me/apprequests,
// and a DELETE of a request id removes it from the file. "picture" is an image file path (relative to persistentDataPath,
// or absolute) that answers /{id}/picture; without one the result has no texture. Any other keys are returned as given.
// AppRequest without "to" addresses the friends that match its filter ("app_users": installed true, "app_non_users":
// installed false, none: all friends); nobody to address = cancelled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>
    /// Login, Graph queries and app requests read facebook_users.json again on each call and pass
    /// their result to the callback on a later frame. The token lives in
    /// AccessToken.CurrentAccessToken and facebook_token.json, and Graph and AppRequest refuse to
    /// work without a live one, so LogIn, or a token restored by Init, must come first.
    /// LoggedAppEvents and SentAppRequests have no counterpart in the SDK's FB class.
    /// </summary>
    public static class FB
    {
        public const string UsersFileName = "facebook_users.json";
        public const string TokenFileName = "facebook_token.json";

        static int s_LoginCount;
        static int s_RequestCount;

        public static readonly List<Dictionary<string, object>> LoggedAppEvents = new List<Dictionary<string, object>>();
        public static readonly List<Dictionary<string, object>> SentAppRequests = new List<Dictionary<string, object>>();

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { var t = AccessToken.CurrentAccessToken; return t != null && t.ExpirationTime > DateTime.UtcNow; }
        }

        /// <summary>
        /// Init sets IsInitialized and calls onInitComplete before it returns. It ignores
        /// onHideUnity and authResponse and reads no app id, whereas the SDK calls onHideUnity to
        /// report when its dialogs cover the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            // The SDK restores the access token it kept from the last session.
            AccessToken.CurrentAccessToken = File.Exists(TokenPath) ? Newtonsoft.Json.JsonConvert.DeserializeObject<AccessToken>(File.ReadAllText(TokenPath)) : null;
            if (onInitComplete != null) onInitComplete();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        /// <summary>
        /// Both login calls grant every requested permission without a dialog and treat read and
        /// publish permissions alike, whereas the SDK asks the user, who may decline some.
        /// </summary>
        static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            StandInResult result;
            string error;
            var data = ReadUsers(out error);
            var me = data == null ? null : Dict(data, "me");
            string id = me == null ? null : Str(me, "id");
            if (error != null) result = StandInResult.Failed(error);
            else if (data == null) result = StandInResult.Cancel();
            else if (string.IsNullOrEmpty(id)) result = StandInResult.Failed("No user in " + UsersFileName);
            else
            {
                var granted = permissions == null ? new List<string>() : permissions.ToList();
                var token = new AccessToken("standin-" + id + "-" + (++s_LoginCount), id, DateTime.UtcNow.AddDays(60), granted, DateTime.UtcNow);
                AccessToken.CurrentAccessToken = token;
                File.WriteAllText(TokenPath, Newtonsoft.Json.JsonConvert.SerializeObject(token));
                result = StandInResult.Ok(new Dictionary<string, object>
                {
                    { "user_id", id },
                    { "access_token", token.TokenString },
                    { "granted_permissions", string.Join(",", granted) },
                    { "expiration_timestamp", Utilities.TotalSeconds(token.ExpirationTime).ToString() }
                });
                result.AccessToken = token;
            }
            if (callback != null) Later(() => callback(result));
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            File.Delete(TokenPath);
        }

        /// <summary>
        /// formData is ignored and POST is answered like a GET, whereas the SDK sends the method
        /// and form data to the Graph API.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            var result = Graph(query ?? "", method);
            if (callback != null) Later(() => callback(result));
        }

        static StandInResult Graph(string query, HttpMethod method)
        {
            if (!IsLoggedIn) return StandInResult.Failed("An active access token must be used to query information about the current user.");
            string error;
            var data = ReadUsers(out error);
            if (error != null) return StandInResult.Failed(error);
            if (data == null) return StandInResult.Failed("No " + UsersFileName);

            var args = new Dictionary<string, string>();
            string path = query;
            int q = query.IndexOf('?');
            if (q >= 0)
            {
                path = query.Substring(0, q);
                foreach (var pair in query.Substring(q + 1).Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0) args[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            }
            var parts = path.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return StandInResult.Failed("Unsupported request: " + query);
            string fields;
            args.TryGetValue("fields", out fields);

            string meId = AccessToken.CurrentAccessToken.UserId;
            string subject = parts[0] == "me" ? meId : parts[0];
            var requests = List(data, "requests");

            if (method == HttpMethod.DELETE)
            {
                var request = parts.Length == 1 ? requests.OfType<Dictionary<string, object>>().FirstOrDefault(r => Str(r, "id") == subject) : null;
                if (request == null) return StandInResult.Failed("Unsupported delete request: " + query);
                requests.Remove(request);
                data["requests"] = requests;
                WriteUsers(data);
                return StandInResult.Ok(new Dictionary<string, object> { { "success", true } });
            }

            var user = FindUser(data, subject);
            if (parts.Length == 1)
            {
                if (user != null) return StandInResult.Ok(Project(user, fields));
                var request = requests.OfType<Dictionary<string, object>>().FirstOrDefault(r => Str(r, "id") == subject);
                if (request != null) return StandInResult.Ok(Project(request, fields));
                return StandInResult.Failed("Unsupported get request: " + query);
            }
            if (user == null) return StandInResult.Failed("Unknown user " + subject);

            switch (parts[1])
            {
                case "friends":
                    if (subject != meId) return StandInResult.Failed("(#200) Permissions error");
                    // total_count here counts only the listed friends who use the app, whereas in
                    // the Graph API it counts all of the user's friends.
                    var friends = List(data, "friends").OfType<Dictionary<string, object>>().Where(Installed).Select(f => (object)Project(f, fields)).ToList();
                    return StandInResult.Ok(new Dictionary<string, object>
                    {
                        { "data", friends },
                        { "summary", new Dictionary<string, object> { { "total_count", (long)friends.Count } } }
                    });
                case "apprequests":
                    if (subject != meId) return StandInResult.Failed("(#200) Permissions error");
                    var own = requests.OfType<Dictionary<string, object>>().Select(r => (object)Project(r, fields)).ToList();
                    return StandInResult.Ok(new Dictionary<string, object> { { "data", own } });
                case "picture":
                    var picture = StandInResult.Ok(new Dictionary<string, object>());
                    picture.Texture = LoadPicture(Str(user, "picture"));
                    return picture;
                default:
                    return StandInResult.Failed("Unsupported get request: " + query);
            }
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            StandInResult result;
            if (!IsLoggedIn) result = StandInResult.Failed("An active access token must be used to send requests.");
            else
            {
                var recipients = to == null ? new List<string>() : to.Where(id => !string.IsNullOrEmpty(id)).ToList();
                if (recipients.Count == 0)
                {
                    string error;
                    var users = ReadUsers(out error);
                    var filter = filters == null ? null : filters.OfType<string>().FirstOrDefault();
                    foreach (var f in users == null ? new List<object>() : List(users, "friends"))
                    {
                        var friend = f as Dictionary<string, object>;
                        if (friend == null || string.IsNullOrEmpty(Str(friend, "id"))) continue;
                        if (filter == "app_users" && !Installed(friend)) continue;
                        if (filter == "app_non_users" && Installed(friend)) continue;
                        recipients.Add(Str(friend, "id"));
                    }
                }
                if (excludeIds != null) recipients = recipients.Except(excludeIds).ToList();
                if (maxRecipients.HasValue && recipients.Count > maxRecipients.Value) recipients = recipients.Take(maxRecipients.Value).ToList();

                if (recipients.Count == 0) result = StandInResult.Cancel();
                else
                {
                    string requestId = (1000000 + (++s_RequestCount)).ToString();
                    SentAppRequests.Add(new Dictionary<string, object>
                    {
                        { "id", requestId }, { "from", AccessToken.CurrentAccessToken.UserId }, { "to", recipients },
                        { "message", message }, { "title", title }, { "data", data }
                    });
                    result = StandInResult.Ok(new Dictionary<string, object> { { "request", requestId }, { "to", string.Join(",", recipients) } });
                    result.RequestID = requestId;
                    result.To = recipients;
                }
            }
            if (callback != null) Later(() => callback(result));
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            var e = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
            e["_eventName"] = logEvent;
            if (valueToSum.HasValue) e["_valueToSum"] = valueToSum.Value;
            LoggedAppEvents.Add(e);
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            var e = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
            e["_eventName"] = "fb_mobile_purchase";
            e["_valueToSum"] = logPurchase;
            e["fb_currency"] = string.IsNullOrEmpty(currency) ? "USD" : currency;
            LoggedAppEvents.Add(e);
        }

        // The SDK answers on a later frame, as the real one does once its dialog or request is done.
        static void Later(Action answer)
        {
            Action run = null;
            run = delegate
            {
                EngineHost.FrameStarted -= run;
                Engine.Call(null, answer);
            };
            EngineHost.FrameStarted += run;
        }

        static string UsersPath { get { return Path.Combine(Application.persistentDataPath, UsersFileName); } }
        static string TokenPath { get { return Path.Combine(Application.persistentDataPath, TokenFileName); } }

        // null with no error = the file does not exist.
        static Dictionary<string, object> ReadUsers(out string error)
        {
            error = null;
            if (!File.Exists(UsersPath)) return null;
            try
            {
                var data = Json.Deserialize(File.ReadAllText(UsersPath)) as Dictionary<string, object>;
                if (data == null) error = UsersFileName + " is not a JSON object";
                return data;
            }
            catch (Exception e)
            {
                error = UsersFileName + ": " + e.Message;
                return null;
            }
        }

        static void WriteUsers(Dictionary<string, object> data)
        {
            File.WriteAllText(UsersPath, Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented));
        }

        static Dictionary<string, object> FindUser(Dictionary<string, object> data, string id)
        {
            var me = Dict(data, "me");
            if (me != null && Str(me, "id") == id) return me;
            return List(data, "friends").OfType<Dictionary<string, object>>().FirstOrDefault(f => Str(f, "id") == id);
        }

        // A friend who uses the app.
        static bool Installed(Dictionary<string, object> friend)
        {
            object installed;
            return friend.TryGetValue("installed", out installed) && installed is bool && (bool)installed;
        }

        static Dictionary<string, object> Project(Dictionary<string, object> source, string fields)
        {
            // With no fields every stored key is returned, whereas the Graph API answers a request
            // without fields with its default fields only.
            if (string.IsNullOrEmpty(fields)) return new Dictionary<string, object>(source);
            var result = new Dictionary<string, object>();
            foreach (var field in fields.Split(',').Select(f => f.Trim()).Concat(new[] { "id" }))
            {
                object value;
                if (source.TryGetValue(field, out value)) result[field] = value;
            }
            return result;
        }

        static Texture2D LoadPicture(string file)
        {
            if (string.IsNullOrEmpty(file)) return null;
            string full = Path.IsPathRooted(file) ? file : Path.Combine(Application.persistentDataPath, file);
            if (!File.Exists(full)) return null;
            var texture = new Texture2D(2, 2);
            return texture.LoadImage(File.ReadAllBytes(full)) ? texture : null;
        }

        static Dictionary<string, object> Dict(Dictionary<string, object> d, string key)
        {
            object v;
            return d.TryGetValue(key, out v) ? v as Dictionary<string, object> : null;
        }

        static List<object> List(Dictionary<string, object> d, string key)
        {
            object v;
            return d.TryGetValue(key, out v) && v is List<object> ? (List<object>)v : new List<object>();
        }

        static string Str(Dictionary<string, object> d, string key)
        {
            object v;
            return d.TryGetValue(key, out v) && v != null ? v.ToString() : null;
        }
    }
}
