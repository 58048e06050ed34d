// Stand-in for the app's backend (app.tileplanner.example): the state files under <data>/state (XML read on every request, written back on change), reply builders and hashing helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Server
{
    sealed class StateStore
    {
        public readonly string DataDir;
        public readonly string StateDir;
        public readonly string FilesDir;

        public StateStore(string dataDir)
        {
            DataDir = dataDir;
            StateDir = Path.Combine(dataDir, "state");
            FilesDir = Path.Combine(dataDir, "files");
        }

        /// <summary>state/&lt;file&gt; as a document; a missing file gives an empty root of that name.</summary>
        public XmlDocument Load(string file, string rootName)
        {
            var doc = new XmlDocument();
            string path = Path.Combine(StateDir, file);
            if (File.Exists(path)) doc.Load(path);
            if (doc.DocumentElement == null) doc.AppendChild(doc.CreateElement(rootName));
            return doc;
        }

        public void Save(string file, XmlDocument doc) => Write(Path.Combine(StateDir, file), doc);

        // UTF-8 without BOM, indented; creates the folder.
        static void Write(string path, XmlDocument doc)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
            using (var ms = new MemoryStream())
            {
                using (var w = XmlWriter.Create(ms, settings)) doc.Save(w);
                File.WriteAllBytes(path, ms.ToArray());
            }
        }

        /// <summary>state/&lt;file&gt; as text ("" when missing).</summary>
        public string ReadText(string file)
        {
            string path = Path.Combine(StateDir, file);
            return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : "";
        }

        /// <summary>A document under files/ (e.g. "1001/xml/scene.xml"), or null when missing.</summary>
        public XmlDocument LoadFile(string rel)
        {
            string path = Path.Combine(FilesDir, rel);
            if (!File.Exists(path)) return null;
            var doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }

        /// <summary>Writes a document under files/ (e.g. "user/alice/products_content.xml"), creating its folder.</summary>
        public void SaveFile(string rel, XmlDocument doc) => Write(Path.Combine(FilesDir, rel), doc);

        // ---- records ----

        /// <summary>The child element of root whose attribute has that value (ordinal, or ignoring case).</summary>
        public static XmlElement Find(XmlDocument doc, string attribute, string value, bool ignoreCase = false)
        {
            if (string.IsNullOrEmpty(value)) return null;
            var cmp = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (XmlNode n in doc.DocumentElement.ChildNodes)
                if (n is XmlElement e && string.Equals(e.GetAttribute(attribute), value, cmp)) return e;
            return null;
        }

        public static IEnumerable<XmlElement> Elements(XmlNode parent)
        {
            foreach (XmlNode n in parent.ChildNodes)
                if (n is XmlElement e) yield return e;
        }

        public static XmlElement Add(XmlDocument doc, string name, params string[] attributePairs)
        {
            var e = doc.CreateElement(name);
            for (int i = 0; i + 1 < attributePairs.Length; i += 2) e.SetAttribute(attributePairs[i], attributePairs[i + 1]);
            doc.DocumentElement.AppendChild(e);
            return e;
        }

        // ---- helpers ----

        public static string Md5(string text) =>
            Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text ?? "")));

        /// <summary>A folder "x.bundle" under files/ is published as the file x: an asset bundle in the engine stand-in's
        /// format (a zip of its views and images), built with fixed entry times so that its bytes and version stay the same.</summary>
        public const string BundleFolder = ".bundle";

        public static byte[] Bundle(string folder)
        {
            var ms = new MemoryStream();
            using (var zip = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Create, true))
            {
                var files = new List<string>(Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories));
                files.Sort(StringComparer.Ordinal);
                foreach (string f in files)
                {
                    var entry = zip.CreateEntry(Path.GetRelativePath(folder, f).Replace(Path.DirectorySeparatorChar, '/'));
                    entry.LastWriteTime = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);
                    using (var s = entry.Open()) { byte[] b = File.ReadAllBytes(f); s.Write(b, 0, b.Length); }
                }
            }
            return ms.ToArray();
        }

        public static string Sha1File(string path)
        {
            using (var fs = File.OpenRead(path)) return Convert.ToHexStringLower(SHA1.HashData(fs));
        }

        public static string RandomHex(int length) => RandomNumberGenerator.GetHexString(length, true);

        public static string RandomDigits(int length)
        {
            var sb = new StringBuilder(length);
            for (int i = 0; i < length; i++) sb.Append((char)('0' + RandomNumberGenerator.GetInt32(10)));
            return sb.ToString();
        }

        public static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        public static string Day(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        public static bool TryDay(string text, out DateTime day) =>
            DateTime.TryParseExact((text ?? "").Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day);
    }

    /// <summary>Builders of the two reply kinds: `*`-text and &lt;note&gt; XML.</summary>
    static class Reply
    {
        /// <summary>`*`-text: the fields joined by '*', with any '*' inside a field dropped.</summary>
        public static string Star(params string[] fields)
        {
            var parts = new string[fields.Length];
            for (int i = 0; i < fields.Length; i++) parts[i] = (fields[i] ?? "").Replace("*", "");
            return string.Join("*", parts);
        }

        public static string Ok(params string[] fields)
        {
            var all = new string[fields.Length + 1];
            all[0] = "1";
            Array.Copy(fields, 0, all, 1, fields.Length);
            return Star(all);
        }

        public static string Error(string message) => Star("-1", message);
    }

    /// <summary>&lt;note&gt;&lt;xml a="..."/&gt;...&lt;/note&gt; with proper escaping; an empty note is &lt;note&gt;&lt;/note&gt;.</summary>
    sealed class Note
    {
        readonly XmlDocument doc = new XmlDocument();
        readonly XmlElement root;

        public Note()
        {
            root = doc.CreateElement("note");
            root.IsEmpty = false;
            doc.AppendChild(root);
        }

        public XmlElement Add(params string[] attributePairs)
        {
            var e = doc.CreateElement("xml");
            for (int i = 0; i + 1 < attributePairs.Length; i += 2) e.SetAttribute(attributePairs[i], attributePairs[i + 1] ?? "");
            root.AppendChild(e);
            return e;
        }

        public override string ToString() => root.OuterXml;
    }
}
