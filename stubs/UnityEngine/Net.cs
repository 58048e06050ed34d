// Stand-in for the Unity engine: WWW, WWWForm and UnityWebRequest over HttpClient and file:// reads; UNITY_HOSTS (read at each request) sends outside hosts to this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    // One request in flight. Started at once on the thread pool; reported done one frame after creation.
    internal sealed class NetRequest
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false });

        public byte[] body = new byte[0];
        public long status;
        public string error;
        readonly int frame;
        readonly Task task;
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        int released;
        internal static readonly List<NetRequest> live = new List<NetRequest>();

        public NetRequest(string url, string method, byte[] data, IDictionary<string, string> headers)
        {
            frame = Time.frameCount;
            lock (live) live.Add(this);
            task = Task.Run(() => Run(url, method, data, headers));
        }

        public bool IsDone
        {
            get
            {
                if (Time.frameCount == frame) return false;
                // Blocks the calling thread until the transfer ends, unlike Unity, whose isDone
                // just reports false while the download runs; only the creation frame answers
                // false without waiting.
                Finish();
                return true;
            }
        }

        // Waits for the transfer; past the creation frame this counts as reporting done.
        public void Finish()
        {
            task.Wait();
            if (Time.frameCount != frame) Release();
        }

        public void Release()
        {
            if (Interlocked.Exchange(ref released, 1) == 0) lock (live) live.Remove(this);
        }

        public void Abort()
        {
            cts.Cancel();
            Release();
        }

        async Task Run(string url, string method, byte[] data, IDictionary<string, string> headers)
        {
            try
            {
                string path = LocalPath(url);
                if (path != null)
                {
                    body = await File.ReadAllBytesAsync(path, cts.Token).ConfigureAwait(false);
                    status = 200;
                    return;
                }
                using var req = new HttpRequestMessage(new HttpMethod(method), MapHost(url));
                if (data != null)
                {
                    req.Content = new ByteArrayContent(data);
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                {
                    foreach (var h in headers)
                    {
                        if (string.Equals(h.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                        if (req.Headers.TryAddWithoutValidation(h.Key, h.Value) || req.Content == null) continue;
                        req.Content.Headers.Remove(h.Key);
                        req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                using var resp = await client.SendAsync(req, cts.Token).ConfigureAwait(false);
                status = (long)resp.StatusCode;
                body = await resp.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                if (status >= 400)
                    error = status + " " + (string.IsNullOrEmpty(resp.ReasonPhrase) ? Spaced(resp.StatusCode.ToString()) : resp.ReasonPhrase);
            }
            catch (Exception e)
            {
                error = cts.IsCancellationRequested ? "Request aborted" : e.Message;
            }
        }

        // file:// URLs and plain paths are read from disk; null means "go over HTTP".
        static string LocalPath(string url)
        {
            if (!url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                return url.Contains("://") ? null : url;
            string p = url.Substring(7);
            if (p.StartsWith("localhost/", StringComparison.OrdinalIgnoreCase)) p = p.Substring(9);
            if (p.Length > 2 && p[0] == '/' && p[2] == ':') p = p.Substring(1);
            if (!File.Exists(p) && p.Contains('%'))
            {
                string u = Uri.UnescapeDataString(p);
                if (File.Exists(u)) p = u;
            }
            return p;
        }

        static string MapHost(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var u)) return url;
            var hosts = ReadHosts();
            // Unity sends the request to the named host unchanged, while this stub looks the host
            // (or host:port) up, ignoring case, in UNITY_HOSTS and sends a match over plain http
            // to the mapped target, keeping the path and query.
            if (hosts.TryGetValue(u.Host, out var target) || hosts.TryGetValue(u.Authority, out target))
                return "http://" + target + u.PathAndQuery;
            return url;
        }

        static Dictionary<string, string> ReadHosts()
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string env = Environment.GetEnvironmentVariable("UNITY_HOSTS") ?? "";
            // Each whitespace-separated name=target pair is read again on every request; a pair
            // with no '=' or with '=' first is skipped, and a later duplicate name wins.
            foreach (string pair in env.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) map[pair.Substring(0, eq)] = pair.Substring(eq + 1);
            }
            return map;
        }

        static string Spaced(string name)
        {
            var sb = new StringBuilder();
            foreach (char c in name)
            {
                if (char.IsUpper(c) && sb.Length > 0) sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString();
        }

        public static string Utf8(byte[] b)
        {
            if (b == null) return null;
            int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(b, skip, b.Length - skip);
        }

        public static Texture2D Image(byte[] b)
        {
            bool png = b.Length > 8 && b[0] == 0x89 && b[1] == 0x50 && b[2] == 0x4E && b[3] == 0x47;
            bool jpg = b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8;
            if (!png && !jpg) return new Texture2D(8, 8);
            var t = new Texture2D(2, 2);
            t.LoadImage(b);
            return t;
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly NetRequest req;

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            req = new NetRequest(url, postData == null ? "GET" : "POST", postData, headers);
        }

        public string url { get; }
        public bool isDone => req.IsDone;
        public override bool keepWaiting => !isDone;
        /// <summary>
        /// Only 0 or 1, never the fraction Unity reports while data arrives.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public string error { get { req.Finish(); return req.error; } }
        public byte[] bytes { get { req.Finish(); return req.body; } }
        public string text => NetRequest.Utf8(bytes);
        public Texture2D texture => NetRequest.Image(bytes);
        public Texture2D textureNonReadable => texture;
        AssetBundle bundle;
        /// <summary>The bundle in the downloaded bytes, loaded once.</summary>
        public AssetBundle assetBundle => bundle ?? (bundle = AssetBundle.LoadFromMemory(bytes));
        public void Dispose() => req.Release();
    }

    public class WWWForm
    {
        readonly List<(string name, string value, byte[] data, string file, string mime)> fields = new List<(string, string, byte[], string, string)>();
        bool binary;

        public void AddField(string fieldName, string value) => fields.Add((fieldName, value ?? "", Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            binary = true;
            fields.Add((fieldName, null, contents ?? new byte[0], fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = binary ? "multipart/form-data; boundary=" + Boundary() : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                if (!binary)
                {
                    var parts = new List<string>();
                    foreach (var f in fields) parts.Add(Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(f.value));
                    return Encoding.UTF8.GetBytes(string.Join("&", parts));
                }
                string b = Boundary();
                var ms = new MemoryStream();
                void Put(string s) { byte[] x = Encoding.UTF8.GetBytes(s); ms.Write(x, 0, x.Length); }
                foreach (var f in fields)
                {
                    Put("--" + b + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
                    if (f.file != null) Put("; filename=\"" + f.file + "\"\r\nContent-Type: " + f.mime);
                    Put("\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    Put("\r\n");
                }
                Put("--" + b + "--\r\n");
                return ms.ToArray();
            }
        }

        // Fixed, so a form always encodes the same way; numbered on only if a part happens to contain it.
        string Boundary()
        {
            for (int n = 0; ; n++)
            {
                string b = "UnityStandInFormBoundary" + n;
                byte[] bb = Encoding.ASCII.GetBytes(b);
                if (!fields.Exists(f => f.data.AsSpan().IndexOf(bb) >= 0)) return b;
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        readonly string url, method;
        NetRequest req;
        bool aborted;

        UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
            downloadHandler = new DownloadHandler(this);
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        public DownloadHandler downloadHandler { get; }

        public UnityWebRequestAsyncOperation Send()
        {
            // A second Send starts no new transfer and returns a fresh operation over the same
            // one, where Unity throws InvalidOperationException for a request already sent.
            if (req == null && !aborted) req = new NetRequest(url, method, null, null);
            return new UnityWebRequestAsyncOperation(this);
        }

        public bool isDone => aborted || (req != null && req.IsDone);
        /// <summary>
        /// Jumps from 0 to 1, with no fraction in between as in Unity.
        /// </summary>
        public float downloadProgress => req != null && isDone ? 1f : 0f;
        /// <summary>
        /// Waits for the transfer to end before answering, where Unity reads the current code
        /// without blocking.
        /// </summary>
        public long responseCode { get { if (req == null || aborted) return 0; req.Finish(); return req.status; } }
        public string error { get { if (aborted) return "Request aborted"; if (req == null) return null; req.Finish(); return req.error; } }

        public void Abort()
        {
            aborted = true;
            req?.Abort();
        }

        internal byte[] Body() { if (req == null || aborted) return null; req.Finish(); return req.body; }
    }

    public class UnityWebRequestAsyncOperation : CustomYieldInstruction
    {
        readonly UnityWebRequest request;
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { this.request = request; }
        public override bool keepWaiting => !request.isDone;
    }

    public class DownloadHandler
    {
        readonly UnityWebRequest owner;
        internal DownloadHandler(UnityWebRequest owner) { this.owner = owner; }
        public byte[] data => owner.Body();
    }
}
