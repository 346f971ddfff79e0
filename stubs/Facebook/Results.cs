// Stand-in for Facebook.Unity result interfaces, delegates, HttpMethod and AccessToken (Facebook SDK for Unity): the results the stand-in FB hands to the game's callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>
    /// One StandInResult type serves every callback kind. Ok serializes the data into RawResult and
    /// keeps it as ResultDictionary, or as ResultList when it is a list. Failed and Cancel build on
    /// Ok, so the error or the cancelled flag also shows in the dictionary.
    /// </summary>
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
        IList<object> ResultList { get; }
        Texture2D Texture { get; }
    }

    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }
        IEnumerable<string> To { get; }
    }

    internal class StandInResult : ILoginResult, IGraphResult, IAppRequestResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
        public IList<object> ResultList { get; set; }
        public Texture2D Texture { get; set; }
        public string RequestID { get; set; }
        public IEnumerable<string> To { get; set; }

        public static StandInResult Ok(object data)
        {
            var r = new StandInResult();
            r.RawResult = GraphJson.Serialize(data);
            r.ResultDictionary = data as IDictionary<string, object> ?? new Dictionary<string, object>();
            r.ResultList = data as IList<object>;
            return r;
        }

        public static StandInResult Failed(string error)
        {
            var r = Ok(new Dictionary<string, object> { { "error", error } });
            r.Error = error;
            return r;
        }

        public static StandInResult Cancel()
        {
            var r = Ok(new Dictionary<string, object> { { "cancelled", true } });
            r.Cancelled = true;
            return r;
        }
    }

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions, DateTime? lastRefresh)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
            Permissions = permissions;
            LastRefresh = lastRefresh;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public DateTime ExpirationTime { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
        public string UserId { get; private set; }
        public DateTime? LastRefresh { get; private set; }
    }
}
