// Stand-in for the app's backend (app.tileplanner.example): HttpListener host, seed copy, routing (/front/, the product page, the VR page, /files/ with bundles, the shop page, the speech service's /recognize), one-at-a-time handling and the request log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Server
{
    public static class StubServer
    {
        public const string DefaultPublicBase = "http://app.tileplanner.example";

        /// <summary>Starts serving http://127.0.0.1:&lt;port&gt;/ over the state in dataDir; Dispose stops it.</summary>
        public static IDisposable Start(int port, string dataDir, string publicBase = DefaultPublicBase)
        {
            var host = new Host(port, dataDir, publicBase);
            host.Start();
            return host;
        }
    }

    sealed class Host : IDisposable
    {
        static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

        readonly int port;
        readonly string publicBase;
        readonly StateStore state;
        readonly string logPath;
        readonly object requestLock = new object();
        readonly object logLock = new object();
        HttpListener listener;
        Thread loop;
        volatile bool running;

        public Host(int port, string dataDir, string publicBase)
        {
            this.port = port;
            this.publicBase = string.IsNullOrEmpty(publicBase) ? StubServer.DefaultPublicBase : publicBase.TrimEnd('/');
            string dir = Path.GetFullPath(dataDir);
            state = new StateStore(dir);
            logPath = Path.Combine(dir, "server.log");
        }

        public void Start()
        {
            Directory.CreateDirectory(state.DataDir);
            if (!Directory.Exists(state.StateDir)) CopySeed();

            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            running = true;
            loop = new Thread(Accept) { IsBackground = true, Name = "StubServer:" + port };
            loop.Start();
            Log("START http://127.0.0.1:" + port + "/ " + state.DataDir);
        }

        public void Dispose()
        {
            if (!running) return;
            running = false;
            try { listener.Stop(); } catch (Exception) { }
            try { listener.Close(); } catch (Exception) { }
            loop?.Join(2000);
        }

        void CopySeed()
        {
            string seed = Path.Combine(AppContext.BaseDirectory, "seed");
            if (!Directory.Exists(seed))
                seed = Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location) ?? "", "seed");
            if (!Directory.Exists(seed))
                throw new DirectoryNotFoundException("seed folder not found beside the server: " + seed);
            foreach (string file in Directory.EnumerateFiles(seed, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(state.DataDir, Path.GetRelativePath(seed, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (!File.Exists(target)) File.Copy(file, target);
            }
            Directory.CreateDirectory(state.StateDir);
        }

        void Accept()
        {
            while (running)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { if (!running) return; continue; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            try
            {
                // the speech service keeps no state: it runs beside the other requests rather than holding them up
                if ((ctx.Request.RawUrl ?? "").Split('?')[0] == "/recognize") Route(ctx);
                else lock (requestLock) Route(ctx);
            }
            catch (Exception e)
            {
                Log("ERROR " + ctx.Request.HttpMethod + " " + ctx.Request.RawUrl + " " + e.GetType().Name + ": " + OneLine(e.Message));
                try { Send(ctx, 500, "text/plain; charset=utf-8", Utf8.GetBytes("-1*服务器错误")); } catch (Exception) { }
            }
        }

        void Route(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string raw = req.RawUrl ?? "/";
            int q = raw.IndexOf('?');
            string path = q < 0 ? raw : raw.Substring(0, q);
            string query = q < 0 ? "" : raw.Substring(q + 1);

            if ((path == "/front/" || path == "/front") && (req.HttpMethod == "GET" || req.HttpMethod == "POST"))
            {
                var api = ApiRequest.Read(req, query, state, publicBase);
                string m = api.Field("m");
                if (m == "interface")
                {
                    Front(ctx, api);
                    return;
                }
                if (m.Length == 0 && api.Field("a") == "product" && req.HttpMethod == "GET")
                {
                    // the product page of QR codes, shares and labels; with &type=peizhuanbao the address of its paving image
                    string page = Actions.ProductPage(api, out string type);
                    Log("GET /front/?a=product id=" + OneLine(api.Field("id")) + " brandid=" + OneLine(api.Field("brandid")) +
                        " type=" + OneLine(api.Field("type")) + " -> " + (page == null ? "404" : "200"));
                    if (page == null) Send(ctx, 404, "text/plain; charset=utf-8", Utf8.GetBytes("not found"));
                    else Send(ctx, 200, type, Utf8.GetBytes(page));
                    return;
                }
            }
            else if (path == "/jiajushop.php" && req.HttpMethod == "GET")
            {
                // the shop's product page (app.tileshop.example), opened from a product hotspot in a room
                var api = ApiRequest.Read(req, query, state, publicBase);
                string page = Actions.ShopPage(api);
                Log("GET /jiajushop.php product_id=" + OneLine(api.Field("product_id")) + " -> " + (page == null ? "404" : "200"));
                if (page == null) Send(ctx, 404, "text/plain; charset=utf-8", Utf8.GetBytes("not found"));
                else Send(ctx, 200, "text/html; charset=utf-8", Utf8.GetBytes(page));
                return;
            }
            else if (path.StartsWith("/vr/", StringComparison.Ordinal) && req.HttpMethod == "GET")
            {
                // the VR page that uploadvr answers (shared, shown as a QR code, printed on labels): /vr/<id>
                string id = Uri.UnescapeDataString(path.Substring("/vr/".Length));
                var api = ApiRequest.Read(req, query, state, publicBase);
                string page = id.Length == 0 || id.Contains('/') ? null : Actions.VRPage(api, id);
                Log("GET /vr/" + OneLine(id) + " -> " + (page == null ? "404" : "200"));
                if (page == null) Send(ctx, 404, "text/plain; charset=utf-8", Utf8.GetBytes("not found"));
                else Send(ctx, 200, "text/html; charset=utf-8", Utf8.GetBytes(page));
                return;
            }
            else if (path == "/recognize" && req.HttpMethod == "POST")
            {
                // the speech service (nlsapi.aliyun.com) that ASRController posts its recording to: JSON with the digits heard
                byte[] body;
                using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
                int status = SpeechService.Recognize(body, req.ContentType, out string reply, out string said);
                Log("ASR -> " + OneLine(said));
                Send(ctx, status, "application/json; charset=utf-8", Utf8.GetBytes(reply));
                return;
            }
            else if (path.StartsWith("/files/", StringComparison.Ordinal) && req.HttpMethod == "GET")
            {
                ServeFile(ctx, Uri.UnescapeDataString(path.Substring("/files/".Length)));
                return;
            }
            Log(req.HttpMethod + " " + raw + " -> 404");
            Send(ctx, 404, "text/plain; charset=utf-8", Utf8.GetBytes("not found"));
        }

        void Front(HttpListenerContext ctx, ApiRequest api)
        {
            string a = api.Field("a");
            string reply;
            string[] logFields;
            if (Actions.Table.TryGetValue(a, out var entry))
            {
                reply = entry.Handler(api);
                logFields = entry.LogFields;
            }
            else
            {
                reply = Reply.Error("未知操作");
                logFields = Array.Empty<string>();
            }

            var line = new StringBuilder(a.Length == 0 ? "(none)" : OneLine(a));
            foreach (string f in logFields) line.Append(' ').Append(f).Append('=').Append(OneLine(api.Field(f)));
            line.Append(" -> ").Append(Summary(reply));
            Log(line.ToString());
            foreach (string special in api.LogLines) Log(special);

            Send(ctx, 200, "text/plain; charset=utf-8", Utf8.GetBytes(reply));
        }

        void ServeFile(HttpListenerContext ctx, string rel)
        {
            string full = null;
            bool bad = rel.Length == 0 || rel.Contains('\\') || rel.Contains('\0');
            if (!bad)
            {
                foreach (string seg in rel.Split('/'))
                    if (seg == ".." || seg == ".") bad = true;
            }
            if (!bad)
            {
                full = Path.GetFullPath(Path.Combine(state.FilesDir, rel));
                if (!full.StartsWith(state.FilesDir + Path.DirectorySeparatorChar, StringComparison.Ordinal)) bad = true;
            }
            bool bundle = !bad && !File.Exists(full) && Directory.Exists(full + StateStore.BundleFolder);
            if (!bundle && (bad || !File.Exists(full)))
            {
                Log("GET /files/" + OneLine(rel) + " -> 404");
                Send(ctx, 404, "text/plain; charset=utf-8", Utf8.GetBytes("not found"));
                return;
            }
            byte[] bytes = bundle ? StateStore.Bundle(full + StateStore.BundleFolder) : File.ReadAllBytes(full);
            Log("GET /files/" + OneLine(rel) + " -> 200 " + bytes.Length);
            Send(ctx, 200, ContentType(full), bytes);
        }

        static string ContentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".xml": return "text/xml; charset=utf-8";
                case ".txt": return "text/plain; charset=utf-8";
                case ".html":
                case ".htm": return "text/html; charset=utf-8";
                case ".json": return "application/json";
                case ".wav": return "audio/wav";
                case ".zip": return "application/zip";
                default: return "application/octet-stream";
            }
        }

        static void Send(HttpListenerContext ctx, int status, string type, byte[] body)
        {
            var resp = ctx.Response;
            resp.StatusCode = status;
            resp.ContentType = type;
            resp.ContentLength64 = body.Length;
            resp.OutputStream.Write(body, 0, body.Length);
            resp.OutputStream.Close();
            resp.Close();
        }

        // What the log says about a reply: the status field of a `*`-text, "xml" or "text".
        static string Summary(string reply)
        {
            if (reply.StartsWith("<note", StringComparison.Ordinal)) return "xml";
            if (reply == "1" || reply == "-1") return reply;
            if (reply.StartsWith("1*", StringComparison.Ordinal) || reply.StartsWith("-1*", StringComparison.Ordinal))
                return reply.Substring(0, reply.IndexOf('*'));
            return "text";
        }

        static string OneLine(string s) => (s ?? "").Replace('\r', ' ').Replace('\n', ' ');

        void Log(string line)
        {
            lock (logLock)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
                using (var fs = new FileStream(logPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                {
                    byte[] b = Utf8.GetBytes(line + "\n");
                    fs.Write(b, 0, b.Length);
                    fs.Flush();
                }
            }
        }
    }
}
