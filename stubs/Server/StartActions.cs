// Stand-in for the app's backend (app.tileplanner.example): start-up actions: version_ncheck, xieyi, sceneuse, filelist (with the user's custom products).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Server
{
    static partial class Actions
    {
        /// <summary>version_ncheck(type): the newest release of that platform from state/releases.xml.</summary>
        static string VersionNcheck(ApiRequest r)
        {
            string type = r.Field("type");
            var doc = r.State.Load("releases.xml", "releases");
            XmlElement best = null;
            foreach (var e in StateStore.Elements(doc.DocumentElement))
            {
                if (!string.Equals(e.GetAttribute("type"), type, StringComparison.OrdinalIgnoreCase)) continue;
                if (best == null || CompareVersions(e.GetAttribute("version"), best.GetAttribute("version")) > 0) best = e;
            }
            var note = new Note();
            if (best != null)
            {
                var x = note.Add("version", best.GetAttribute("version"), "link", best.GetAttribute("link"));
                foreach (string optional in new[] { "content", "force" })     // absent stays absent ("force" absent = mandatory)
                    if (best.HasAttribute(optional)) x.SetAttribute(optional, best.GetAttribute(optional));
            }
            return note.ToString();
        }

        // Dotted numeric versions part by part; a missing or non-numeric part counts as 0.
        static int CompareVersions(string a, string b)
        {
            string[] pa = (a ?? "").Split('.'), pb = (b ?? "").Split('.');
            for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
            {
                int x = 0, y = 0;
                if (i < pa.Length) int.TryParse(pa[i].Trim(), out x);
                if (i < pb.Length) int.TryParse(pb[i].Trim(), out y);
                if (x != y) return x.CompareTo(y);
            }
            return 0;
        }

        /// <summary>xieyi: the user agreement text of state/xieyi.txt.</summary>
        static string Xieyi(ApiRequest r) => r.State.ReadText("xieyi.txt").TrimEnd('\r', '\n');

        /// <summary>sceneuse: every brand's scenes with their use counts (state/sceneuse.xml).</summary>
        static string SceneUse(ApiRequest r)
        {
            var counts = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var e in StateStore.Elements(r.State.Load("sceneuse.xml", "note").DocumentElement))
                if (e.HasAttribute("id")) counts[e.GetAttribute("id")] = e.GetAttribute("usenum");

            var note = new Note();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var s in Scenes(r))
            {
                string id = s.GetAttribute("id");
                if (id.Length == 0 || !seen.Add(id)) continue;
                string n = counts.TryGetValue(id, out var c) && c.Length > 0 ? c : "0";
                note.Add("id", id, "usenum", n);
            }
            return note.ToString();
        }

        /// <summary>Every brand's scene rows (files/&lt;brand&gt;/xml/scene.xml), brands in name order.</summary>
        static IEnumerable<XmlElement> Scenes(ApiRequest r)
        {
            if (!Directory.Exists(r.State.FilesDir)) yield break;
            var brands = new List<string>(Directory.GetDirectories(r.State.FilesDir));
            brands.Sort(StringComparer.Ordinal);
            foreach (string dir in brands)
            {
                var scenes = r.State.LoadFile(Path.GetFileName(dir) + "/xml/scene.xml");
                if (scenes?.DocumentElement == null) continue;
                foreach (var s in StateStore.Elements(scenes.DocumentElement)) yield return s;
            }
        }

        static readonly string[] SharedFolders = { "help", "BackGround" };

        /// <summary>filelist(brandid, username): every file of the brand (a bundle folder as its one file), the help pages, the login background
        /// and the user's custom products (files/user/&lt;name&gt;, when username is given), with a content version.</summary>
        static string FileList(ApiRequest r)
        {
            string brand = r.Field("brandid");
            if (StateStore.Find(r.State.Load("brands.xml", "brands"), "id", brand) == null)
                return Reply.Error("品牌不存在");

            var paths = new List<string>();
            var roots = new List<string> { brand };
            roots.AddRange(SharedFolders);
            if (r.Field("username").Length > 0)
            {
                var acc = FindAccount(r.State.Load(AccountsFile, "accounts"), r.Field("username"));
                string folder = acc == null ? null : UserFolder(acc);
                if (folder == null) return Reply.Error("账号不存在");
                roots.Add(folder);
            }
            foreach (string root in roots)
            {
                string dir = Path.Combine(r.State.FilesDir, root);
                if (!Directory.Exists(dir)) continue;
                foreach (string f in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories))
                {
                    string p = Path.GetRelativePath(r.State.FilesDir, f).Replace(Path.DirectorySeparatorChar, '/');
                    int b = p.IndexOf(StateStore.BundleFolder + "/", StringComparison.Ordinal);
                    if (b >= 0) p = p.Substring(0, b);      // a bundle folder's files are one file
                    if (!paths.Contains(p)) paths.Add(p);
                }
            }
            paths.Sort(StringComparer.Ordinal);

            var note = new Note();
            foreach (string p in paths)
            {
                string full = Path.Combine(r.State.FilesDir, p);
                string version = (File.Exists(full) ? StateStore.Sha1File(full)
                    : Convert.ToHexStringLower(System.Security.Cryptography.SHA1.HashData(StateStore.Bundle(full + StateStore.BundleFolder)))).Substring(0, 12);
                note.Add("title", p, "url", FileUrl(r, p), "version", version);
            }
            return note.ToString();
        }

        /// <summary>The public address of files/&lt;rel&gt;, each segment escaped.</summary>
        internal static string FileUrl(ApiRequest r, string rel)
        {
            string[] segs = rel.Split('/');
            for (int i = 0; i < segs.Length; i++) segs[i] = Uri.EscapeDataString(segs[i]);
            return r.PublicBase + "/files/" + string.Join("/", segs);
        }
    }
}
