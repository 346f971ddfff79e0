// Stand-in for UnityEngine.WWW, WWWForm and ThreadPriority (Unity engine, obsolete web API): real requests through WebStandIn (host replaced by GAME_SERVER, file:// read locally); yieldable until done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string m_Url;
        readonly Task<WebResult> m_Task;

        public WWW(string url) : this(url, null, null, "GET") { }

        public WWW(string url, WWWForm form)
            : this(url, form != null ? form.data : null, form != null ? form.headers : null, "POST") { }

        public WWW(string url, byte[] postData) : this(url, postData, null, "POST") { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, "POST") { }

        WWW(string url, byte[] postData, Dictionary<string, string> headers, string method)
        {
            m_Url = url;
            if (postData == null) method = "GET";
            m_Task = WebStandIn.Send(method, url, postData, headers, 0);
        }

        WebResult Result
        {
            get { return m_Task != null && m_Task.IsCompleted ? m_Task.Result : null; }
        }

        public override bool keepWaiting { get { return !isDone; } }

        public bool isDone { get { return Result != null; } }
        /// <summary>
        /// Progress values go straight from 0 to 1 on completion in this stub; Unity reports
        /// partial progress during the transfer.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public float uploadProgress { get { return isDone ? 1f : 0f; } }
        public int bytesDownloaded { get { return isDone ? Result.data.Length : 0; } }
        public string url { get { return m_Url; } }
        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;

        // null while there is no error, as in Unity.
        public string error
        {
            get
            {
                WebResult r = Result;
                if (r == null) return null;
                if (r.networkError != null) return r.networkError;
                if (r.status >= 400) return r.status + " " + r.reason;
                return null;
            }
        }

        public byte[] bytes
        {
            get
            {
                WebResult r = Result;
                return r == null ? new byte[0] : r.data;
            }
        }

        public string text { get { return WebStandIn.DecodeText(bytes); } }

        // Header names in capitals, plus "STATUS" with the status line, as Unity's WWW gives them.
        public Dictionary<string, string> responseHeaders
        {
            get
            {
                var d = new Dictionary<string, string>();
                WebResult r = Result;
                if (r == null || r.networkError != null) return d;
                if (r.statusLine.Length > 0) d["STATUS"] = r.statusLine;
                foreach (var h in r.headers) d[h.Key.ToUpperInvariant()] = h.Value;
                return d;
            }
        }

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                if (isDone) t.LoadImage(bytes);
                return t;
            }
        }

        /// <summary>
        /// Returns the same readable texture as texture, whereas Unity gives one whose pixels
        /// cannot be read back.
        /// </summary>
        public Texture2D textureNonReadable { get { return texture; } }

        public AudioClip audioClip { get { return GetAudioClip(true); } }

        public AudioClip GetAudioClip() { return GetAudioClip(true); }
        public AudioClip GetAudioClip(bool threeD) { return GetAudioClip(threeD, false); }
        public AudioClip GetAudioClip(bool threeD, bool stream) { return GetAudioClip(threeD, stream, AudioType.UNKNOWN); }

        /// <summary>
        /// threeD, stream and audioType are ignored here: the clip comes only from a name and the
        /// bytes, whereas Unity uses audioType to choose the decoder.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            string name = "";
            try { name = Path.GetFileNameWithoutExtension(WebStandIn.IsFile(m_Url) ? WebStandIn.FilePath(m_Url) : new Uri(m_Url).AbsolutePath); }
            catch (Exception) { }
            return AudioClip.FromBytes(name, isDone ? bytes : null);
        }

        public void LoadImageIntoTexture(Texture2D texture)
        {
            if (texture == null) throw new ArgumentNullException("texture");
            if (isDone) texture.LoadImage(bytes);
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, where disposing stops a download still in
        /// progress.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }

        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (s.Length == 0) return "";
            // The encoding e is ignored; WebUtility.UrlEncode always escapes as UTF-8, whereas
            // Unity uses the given encoding.
            return WebUtility.UrlEncode(s);
        }

        public static string UnEscapeURL(string s) { return UnEscapeURL(s, Encoding.UTF8); }

        public static string UnEscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            // e is ignored here too; decoding is always UTF-8.
            return WebUtility.UrlDecode(s);
        }
    }

    public class WWWForm
    {
        readonly List<string> m_Names = new List<string>();
        readonly List<byte[]> m_Values = new List<byte[]>();
        readonly List<string> m_FileNames = new List<string>();
        readonly List<string> m_Types = new List<string>();
        readonly string m_Boundary = "stand-in-boundary-" + Guid.NewGuid().ToString("N").Substring(0, 16);
        bool m_Binary;

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }

        public void AddField(string fieldName, string value, Encoding e)
        {
            m_Names.Add(fieldName);
            m_Values.Add((e ?? Encoding.UTF8).GetBytes(value ?? ""));
            m_FileNames.Add(null);
            // Labelled utf-8 even when e is another encoding, and data later decodes these bytes
            // as UTF-8; Unity names the charset of e.
            m_Types.Add("text/plain; charset=\"utf-8\"");
        }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_Binary = true;
            m_Names.Add(fieldName);
            m_Values.Add(contents ?? new byte[0]);
            m_FileNames.Add(fileName ?? fieldName + ".dat");
            m_Types.Add(mimeType ?? "application/octet-stream");
        }

        public Dictionary<string, string> headers
        {
            get
            {
                var d = new Dictionary<string, string>();
                d["Content-Type"] = m_Binary ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded";
                return d;
            }
        }

        public byte[] data
        {
            get
            {
                using (var ms = new MemoryStream())
                {
                    if (!m_Binary)
                    {
                        for (int i = 0; i < m_Names.Count; i++)
                        {
                            string part = (i > 0 ? "&" : "") + WebUtility.UrlEncode(m_Names[i]) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(m_Values[i]));
                            byte[] b = Encoding.UTF8.GetBytes(part);
                            ms.Write(b, 0, b.Length);
                        }
                        return ms.ToArray();
                    }
                    for (int i = 0; i < m_Names.Count; i++)
                    {
                        var head = new StringBuilder();
                        head.Append("--").Append(m_Boundary).Append("\r\n");
                        head.Append("Content-Type: ").Append(m_Types[i]).Append("\r\n");
                        head.Append("Content-disposition: form-data; name=\"").Append(m_Names[i]).Append('"');
                        if (m_FileNames[i] != null) head.Append("; filename=\"").Append(m_FileNames[i]).Append('"');
                        head.Append("\r\n\r\n");
                        byte[] h = Encoding.UTF8.GetBytes(head.ToString());
                        ms.Write(h, 0, h.Length);
                        ms.Write(m_Values[i], 0, m_Values[i].Length);
                        ms.Write(new byte[] { 13, 10 }, 0, 2);
                    }
                    byte[] end = Encoding.UTF8.GetBytes("--" + m_Boundary + "--\r\n");
                    ms.Write(end, 0, end.Length);
                    return ms.ToArray();
                }
            }
        }
    }
}
