// Stand-in for the app's backend (app.tileplanner.example): one /front/ request as the handlers see it: query, urlencoded or multipart form fields, uploaded parts, state and special log lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Server
{
    /// <summary>An uploaded part of a multipart form.</summary>
    sealed class FilePart
    {
        public string Name;
        public string FileName;
        public string ContentType;
        public byte[] Data;
    }

    sealed class ApiRequest
    {
        public readonly Dictionary<string, string> Query = new Dictionary<string, string>(StringComparer.Ordinal);
        public readonly Dictionary<string, string> Form = new Dictionary<string, string>(StringComparer.Ordinal);
        public readonly Dictionary<string, FilePart> Files = new Dictionary<string, FilePart>(StringComparer.Ordinal);
        public readonly List<string> LogLines = new List<string>();
        public StateStore State { get; private set; }
        public string PublicBase { get; private set; }

        /// <summary>A form field, else the query field of that name, else "".</summary>
        public string Field(string name)
        {
            if (Form.TryGetValue(name, out var v)) return v;
            if (Query.TryGetValue(name, out v)) return v;
            return "";
        }

        /// <summary>An uploaded part by its field name, or null.</summary>
        public FilePart File(string name) => Files.TryGetValue(name, out var f) ? f : null;

        /// <summary>A special line for the server log (written after the request line).</summary>
        public void Log(string line) => LogLines.Add(line);

        public static ApiRequest Read(HttpListenerRequest req, string query, StateStore state, string publicBase)
        {
            var r = new ApiRequest { State = state, PublicBase = publicBase };
            ParseUrlEncoded(query, r.Query);
            if (req.HttpMethod != "POST" || !req.HasEntityBody) return r;

            byte[] body;
            using (var ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            string type = req.ContentType ?? "";
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                ParseMultipart(body, Boundary(type), r);
            else
                ParseUrlEncoded(Encoding.UTF8.GetString(body), r.Form);
            return r;
        }

        static void ParseUrlEncoded(string text, Dictionary<string, string> into)
        {
            if (string.IsNullOrEmpty(text)) return;
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                into[WebUtility.UrlDecode(key)] = WebUtility.UrlDecode(value);
            }
        }

        static string Boundary(string contentType)
        {
            foreach (string part in contentType.Split(';'))
            {
                string p = part.Trim();
                if (p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                    return p.Substring("boundary=".Length).Trim('"');
            }
            return null;
        }

        static void ParseMultipart(byte[] body, string boundary, ApiRequest r)
        {
            if (string.IsNullOrEmpty(boundary)) return;
            byte[] delim = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] nextDelim = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");

            int pos = IndexOf(body, delim, 0);
            if (pos < 0) return;
            pos += delim.Length;
            while (pos + 1 < body.Length)
            {
                if (body[pos] == '-' && body[pos + 1] == '-') break;          // closing delimiter
                if (body[pos] == '\r' && body[pos + 1] == '\n') pos += 2;
                int hEnd = IndexOf(body, headerEnd, pos);
                if (hEnd < 0) break;
                string headers = Encoding.UTF8.GetString(body, pos, hEnd - pos);
                int start = hEnd + headerEnd.Length;
                int end = IndexOf(body, nextDelim, start);
                if (end < 0) end = body.Length;
                byte[] data = new byte[end - start];
                Buffer.BlockCopy(body, start, data, 0, data.Length);
                AddPart(headers, data, r);
                pos = end + nextDelim.Length;
            }
        }

        static void AddPart(string headers, byte[] data, ApiRequest r)
        {
            string name = null, fileName = null, type = null;
            foreach (string line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon < 0) continue;
                string key = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                if (key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) type = value;
                else if (key.Equals("Content-Disposition", StringComparison.OrdinalIgnoreCase))
                {
                    name = Param(value, "name");
                    fileName = Param(value, "filename");
                }
            }
            if (name == null) return;
            if (fileName == null && (type == null || type.StartsWith("text/", StringComparison.OrdinalIgnoreCase)))
                r.Form[name] = Encoding.UTF8.GetString(data);
            else
                r.Files[name] = new FilePart { Name = name, FileName = fileName ?? "", ContentType = type ?? "application/octet-stream", Data = data };
        }

        // A parameter of a Content-Disposition value: name="x" or name=x.
        static string Param(string header, string key)
        {
            foreach (string part in header.Split(';'))
            {
                string p = part.Trim();
                int eq = p.IndexOf('=');
                if (eq < 0) continue;
                if (!p.Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase)) continue;
                string v = p.Substring(eq + 1).Trim();
                if (v.Length >= 2 && v[0] == '"' && v[v.Length - 1] == '"') v = v.Substring(1, v.Length - 2);
                return v;
            }
            return null;
        }

        static int IndexOf(byte[] hay, byte[] needle, int from)
        {
            for (int i = Math.Max(from, 0); i <= hay.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && hay[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }
    }
}
