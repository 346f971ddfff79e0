// Stand-in for UnityEngine.Networking.UnityWebRequest, UnityWebRequestAsyncOperation, DownloadHandler(Buffer) and UploadHandler(Raw) (Unity engine): real requests through WebStandIn (host replaced by GAME_SERVER, file:// read locally).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }

        protected override bool IsDoneCore()
        {
            bool done = webRequest != null && webRequest.isDone;
            if (done) SetDone();
            return done;
        }

        /// <summary>
        /// Progress jumps from 0 to 1 when the request finishes, with nothing in between, whereas
        /// Unity reports the download progress as it runs.
        /// </summary>
        protected override float ProgressCore() { return webRequest != null && webRequest.isDone ? 1f : 0f; }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        internal bool m_Done;

        public bool isDone { get { return m_Done; } }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }

        protected virtual byte[] GetData() { return m_Data; }
        protected virtual string GetText() { return m_Data == null ? null : WebStandIn.DecodeText(m_Data); }

        internal virtual void Receive(byte[] bytes)
        {
            m_Data = bytes ?? new byte[0];
            m_Done = true;
        }

        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) { return www.downloadHandler != null ? www.downloadHandler.text : null; }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;

        public byte[] data { get { return m_Data; } }
        public string contentType { get; set; }
        /// <summary>
        /// Always 1 in this stub, even before the request is sent; Unity reports how much of the
        /// body has been uploaded.
        /// </summary>
        public float progress { get { return 1f; } }

        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Task<WebResult> m_Task;
        bool m_Delivered;
        bool m_Aborted;

        public UnityWebRequest() : this(null, kHttpVerbGET) { }
        public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }
        public UnityWebRequest(Uri uri) : this(uri != null ? uri.ToString() : null, kHttpVerbGET) { }
        public UnityWebRequest(string url, string method) : this(url, method, null, null) { }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method ?? kHttpVerbGET;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get { return url != null ? new Uri(url) : null; } set { url = value != null ? value.ToString() : null; } }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; } = true;
        /// <summary>
        /// redirectLimit is stored but not read by this stub: WebStandIn follows at most its own
        /// fixed count of redirects, whereas Unity stops after this many.
        /// </summary>
        public int redirectLimit { get; set; } = 32;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        WebResult Finished
        {
            get
            {
                if (m_Task == null || !m_Task.IsCompleted) return null;
                WebResult r = m_Task.Result;
                if (!m_Delivered)
                {
                    m_Delivered = true;
                    // Unlike Unity, which fills the download handler as bytes arrive, this stub
                    // hands it the whole body at once, on the first read of a property that checks
                    // for completion; a network error gives it an empty array.
                    if (downloadHandler != null) downloadHandler.Receive(r.networkError == null ? r.data : new byte[0]);
                }
                return r;
            }
        }

        public bool isDone { get { return m_Aborted || Finished != null; } }
        public bool isModifiable { get { return m_Task == null; } }

        public Result result
        {
            get
            {
                if (m_Aborted) return Result.ConnectionError;
                WebResult r = Finished;
                if (r == null) return Result.InProgress;
                if (r.networkError != null) return Result.ConnectionError;
                if (r.status >= 400) return Result.ProtocolError;
                return Result.Success;
            }
        }

        [Obsolete("UnityWebRequest.isNetworkError is deprecated. Use (UnityWebRequest.result == UnityWebRequest.Result.ConnectionError) instead.")]
        public bool isNetworkError { get { return result == Result.ConnectionError; } }

        [Obsolete("UnityWebRequest.isHttpError is deprecated. Use (UnityWebRequest.result == UnityWebRequest.Result.ProtocolError) instead.")]
        public bool isHttpError { get { return result == Result.ProtocolError; } }

        public string error
        {
            get
            {
                if (m_Aborted) return "Request aborted";
                WebResult r = Finished;
                if (r == null) return null;
                if (r.networkError != null) return r.networkError;
                if (r.status >= 400) return "HTTP/1.1 " + r.status + " " + r.reason;
                return null;
            }
        }

        public long responseCode
        {
            get
            {
                WebResult r = Finished;
                if (r == null) return -1;
                return r.networkError != null ? 0 : r.status;
            }
        }

        public ulong downloadedBytes { get { WebResult r = Finished; return r == null ? 0UL : (ulong)r.data.Length; } }
        public ulong uploadedBytes { get { return isDone && uploadHandler != null && uploadHandler.data != null ? (ulong)uploadHandler.data.Length : 0UL; } }
        /// <summary>
        /// Both progress values are -1 before sending, as in Unity, but stay 0 until done instead
        /// of rising with the transfer.
        /// </summary>
        public float downloadProgress { get { return isDone ? 1f : (m_Task == null ? -1f : 0f); } }
        public float uploadProgress { get { return isDone ? 1f : (m_Task == null ? -1f : 0f); } }

        public void SetRequestHeader(string name, string value)
        {
            if (m_Task != null) throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            m_RequestHeaders[name] = value;
        }

        public string GetRequestHeader(string name)
        {
            string v;
            return name != null && m_RequestHeaders.TryGetValue(name, out v) ? v : null;
        }

        public string GetResponseHeader(string name)
        {
            WebResult r = Finished;
            string v;
            return r != null && name != null && r.headers.TryGetValue(name, out v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            WebResult r = Finished;
            if (r == null || r.networkError != null) return null;
            return new Dictionary<string, string>(r.headers);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            var headers = new Dictionary<string, string>(m_RequestHeaders);
            byte[] body = uploadHandler != null ? uploadHandler.data : null;
            if (uploadHandler != null && uploadHandler.contentType != null && !headers.ContainsKey("Content-Type"))
                headers["Content-Type"] = uploadHandler.contentType;
            m_Task = WebStandIn.Send(method, url, body, headers, timeout);
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        [Obsolete("Use SendWebRequest.")]
        public AsyncOperation Send() { return SendWebRequest(); }

        public void Abort() { if (!isDone) m_Aborted = true; }

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Get(Uri uri) { return Get(uri.ToString()); }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }

        public static UnityWebRequest Post(string uri, string postData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (!string.IsNullOrEmpty(postData))
                r.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(WebUtility.UrlEncode(postData))) { contentType = "application/x-www-form-urlencoded" };
            return r;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                byte[] data = formData.data;
                if (data.Length > 0) r.uploadHandler = new UploadHandlerRaw(data);
                foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            }
            return r;
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        }

        public static string EscapeURL(string s) { return WWW.EscapeURL(s); }
        public static string UnEscapeURL(string s) { return WWW.UnEscapeURL(s); }
    }
}
