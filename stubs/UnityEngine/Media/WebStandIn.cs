// Stand-in for the transport under UnityEngine.WWW and UnityWebRequest (Unity engine): real HTTP through System.Net.Http, but every host is replaced by the base URL in GAME_SERVER (no request leaves this machine), answered as a frame starts that waited for it; file:// reads the local file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal sealed class WebResult
    {
        public long status;              // 0 when no HTTP answer came
        public string statusLine = "";   // "HTTP/1.1 200 OK"
        public string reason = "";
        public byte[] data = new byte[0];
        public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string networkError;      // set when there was no answer at all
    }

    internal static class WebStandIn
    {
        public const string NoHostError = "Cannot resolve destination host";
        const int MaxRedirects = 8;

        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler
        {
            AllowAutoRedirect = false,   // redirects are followed here, through the same host replacement
            UseProxy = false,
            UseCookies = false,
        })
        { Timeout = Timeout.InfiniteTimeSpan };

        static string ServerBase
        {
            get
            {
                string s = Environment.GetEnvironmentVariable("GAME_SERVER");
                return string.IsNullOrEmpty(s) ? null : s.TrimEnd('/');
            }
        }

        public static bool IsFile(string url)
        {
            return url != null && url.StartsWith("file:", StringComparison.OrdinalIgnoreCase);
        }

        public static string FilePath(string url)
        {
            string p = url.Substring(5);
            if (p.StartsWith("//", StringComparison.Ordinal)) p = p.Substring(2);
            if (p.StartsWith("localhost/", StringComparison.OrdinalIgnoreCase)) p = p.Substring(9);
            return Uri.UnescapeDataString(p);
        }

        // The URL with its scheme, host and port replaced by GAME_SERVER; null when there is no
        // server to go to.
        public static string Rewrite(string url)
        {
            string server = ServerBase;
            if (server == null || string.IsNullOrEmpty(url)) return null;
            Uri uri;
            if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                if (!Uri.TryCreate("http://" + url.Trim(), UriKind.Absolute, out uri)) return null;
            }
            return server + uri.PathAndQuery;
        }

        // Requests on the wire, each with the answer the game sees once a frame starts after it came,
        // and the real time until which frames wait for it.
        sealed class InFlight
        {
            public Task<WebResult> request;
            public TaskCompletionSource<WebResult> answer;
            public DateTime waitUntil;
        }

        static readonly List<InFlight> s_InFlight = new List<InFlight>();
        static readonly TimeSpan WaitBound = TimeSpan.FromSeconds(10);

        // Completes at once (no server, or a file) or, for HTTP, as a later frame starts (Settle).
        public static Task<WebResult> Send(string method, string url, byte[] body, IDictionary<string, string> headers, int timeoutSeconds)
        {
            if (IsFile(url)) return Task.FromResult(ReadFile(url));
            string target = Rewrite(url);
            if (target == null) return Task.FromResult(new WebResult { networkError = NoHostError });
            var copy = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
            var r = new InFlight { request = Task.Run(() => Http(method, target, body, copy, timeoutSeconds)), answer = new TaskCompletionSource<WebResult>(), waitUntil = DateTime.UtcNow + WaitBound };
            s_InFlight.Add(r);
            return r.answer.Task;
        }

        // Called as a frame starts: simulated time does not advance while a request started before it
        // is in flight (each for at most WaitBound of real time), so a run gives the same result on
        // every machine.
        internal static void Settle()
        {
            foreach (InFlight r in s_InFlight)
            {
                TimeSpan left = r.waitUntil - DateTime.UtcNow;
                if (left > TimeSpan.Zero) r.request.Wait(left);
            }
            s_InFlight.RemoveAll(r => r.request.IsCompleted && r.answer.TrySetResult(r.request.Result));
        }

        static WebResult ReadFile(string url)
        {
            string path = FilePath(url);
            try
            {
                return new WebResult { data = File.ReadAllBytes(path), status = 0 };
            }
            catch (Exception)
            {
                return new WebResult { networkError = "Couldn't open file " + path };
            }
        }

        static WebResult Http(string method, string target, byte[] body, Dictionary<string, string> headers, int timeoutSeconds)
        {
            using (var cts = timeoutSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)) : new CancellationTokenSource())
            {
                try
                {
                    for (int hop = 0; ; hop++)
                    {
                        using (var request = new HttpRequestMessage(new HttpMethod(method), target))
                        {
                            string contentType = null;
                            foreach (var h in headers)
                            {
                                if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) { contentType = h.Value; continue; }
                                request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                            if (body != null && method != "GET" && method != "HEAD")
                            {
                                request.Content = new ByteArrayContent(body);
                                request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
                            }
                            using (var response = s_Client.SendAsync(request, cts.Token).GetAwaiter().GetResult())
                            {
                                int code = (int)response.StatusCode;
                                if (code >= 300 && code < 400 && response.Headers.Location != null && hop < MaxRedirects)
                                {
                                    Uri loc = response.Headers.Location;
                                    string next = loc.IsAbsoluteUri ? Rewrite(loc.ToString()) : new Uri(new Uri(target), loc).ToString();
                                    if (next == null) return new WebResult { networkError = NoHostError };
                                    target = next;
                                    if (code == 303) { method = "GET"; body = null; }
                                    continue;
                                }
                                var r = new WebResult();
                                r.status = code;
                                r.reason = response.ReasonPhrase ?? response.StatusCode.ToString();
                                r.statusLine = "HTTP/" + response.Version.Major + "." + response.Version.Minor + " " + code + " " + r.reason;
                                r.data = response.Content.ReadAsByteArrayAsync(cts.Token).GetAwaiter().GetResult();
                                foreach (var h in response.Headers) r.headers[h.Key] = string.Join(", ", h.Value);
                                foreach (var h in response.Content.Headers) r.headers[h.Key] = string.Join(", ", h.Value);
                                return r;
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    return new WebResult { networkError = "Request timeout" };
                }
                catch (HttpRequestException e)
                {
                    bool dns = e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound;
                    return new WebResult { networkError = dns ? NoHostError : "Cannot connect to destination host" };
                }
                catch (Exception)
                {
                    return new WebResult { networkError = "Cannot connect to destination host" };
                }
            }
        }

        public static string DecodeText(byte[] data)
        {
            if (data == null || data.Length == 0) return "";
            int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
            return System.Text.Encoding.UTF8.GetString(data, skip, data.Length - skip);
        }
    }
}
