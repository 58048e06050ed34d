// Stand-in for the app's backend (app.tileplanner.example): custom products (saveuserproduct, delproduct) as each user's catalogue
// files/user/<name>/products_content.xml with its images, favourites (Get_Userfavorite, Add_Userfavorite, Del_Userfavorite) in
// state/favorites.xml, and the product page /front/?a=product&id=<cid>&brandid=<brand>[&type=peizhuanbao].
using System;
using System.IO;
using System.Net;
using System.Xml;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Jpeg;

namespace Server
{
    static partial class Actions
    {
        const string UserProductsFile = "userproducts.xml";     // the next custom product number: cids are unique over all users
        const string FavoritesFile = "favorites.xml";
        const string UserProductPid = "ulanredex";               // GlobalClass.UserProductPid, the series of custom products
        const string UserProductSeries = "自定义产品";
        const string UserCatalogue = "products_content.xml";

        // ---- custom products ----

        /// <summary>files/user/&lt;name&gt; of an account, relative to files/; null when the name cannot be a folder.</summary>
        static string UserFolder(XmlElement account)
        {
            string name = account.GetAttribute("name");
            if (!PlainFileName(name)) return null;
            return "user/" + name;
        }

        /// <summary>The user's catalogue (&lt;note version&gt;&lt;xml src puthumb parentid cid title ptitle size/&gt;…), empty when there is none yet.</summary>
        static XmlDocument LoadUserCatalogue(ApiRequest r, string folder)
        {
            var doc = r.State.LoadFile(folder + "/" + UserCatalogue);
            if (doc?.DocumentElement != null) return doc;
            doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
            doc.AppendChild(doc.CreateElement("note"));
            return doc;
        }

        /// <summary>Raises the catalogue's note@version by one and saves it; the new version.</summary>
        static string SaveUserCatalogue(ApiRequest r, string folder, XmlDocument doc)
        {
            int.TryParse(doc.DocumentElement.GetAttribute("version"), out int version);
            string next = (version + 1).ToString();
            doc.DocumentElement.SetAttribute("version", next);
            r.State.SaveFile(folder + "/" + UserCatalogue, doc);
            return next;
        }

        // The app's list version differs from the server's when another device changed the list; the next login's file sync brings it.
        static void LogStaleVersion(ApiRequest r, string action, string user, XmlDocument catalogue)
        {
            string theirs = r.Field("version").Trim(), ours = catalogue.DocumentElement.GetAttribute("version");
            if (theirs != ours) r.Log(action + " " + user + ": the app's list version is '" + theirs + "', the server's '" + ours + "'");
        }

        /// <summary>
        /// saveuserproduct(name, version, size, thumb = the picture, minthumb = its thumbnail; multipart): a new custom product of the
        /// user (not role 5, permission [1]): `1*cid*title*bigFile*smallFile*newVersion` (both files in the user's folder), or `-1*message`.
        /// </summary>
        static string SaveUserProduct(ApiRequest r)
        {
            var acc = FindAccount(r.State.Load(AccountsFile, "accounts"), r.Field("name"));
            string folder = acc == null ? null : UserFolder(acc);
            if (folder == null) return Reply.Error("账号不存在");
            if (acc.GetAttribute("role") == "5") return Reply.Error("免费用户不能上传自定义产品");
            string permissions = acc.GetAttribute("permissions");
            if (permissions.Length < 2 || permissions[1] != '1') return Reply.Error("您的账号没有该功能权限");

            var big = r.File("thumb");
            var small = r.File("minthumb");
            if (big == null || small == null || big.Data.Length == 0 || small.Data.Length == 0) return Reply.Error("请上传图片");
            byte[] bigJpeg = AsJpeg(big.Data, out int width, out int height);
            byte[] smallJpeg = AsJpeg(small.Data, out _, out _);
            if (bigJpeg == null || smallJpeg == null) return Reply.Error("图片格式错误");
            string size = r.Field("size").Trim();
            if (size.Length == 0) size = width + "X" + height + "mm";

            var counter = r.State.Load(UserProductsFile, "userproducts");
            int.TryParse(counter.DocumentElement.GetAttribute("next"), out int n);
            if (n < 1) n = 1;
            string cid = "u" + n, title = "自定义" + n, bigFile = "b" + n + ".jpg", smallFile = "m" + n + ".jpg";

            var catalogue = LoadUserCatalogue(r, folder);
            LogStaleVersion(r, "saveuserproduct", acc.GetAttribute("name"), catalogue);
            string dir = Path.Combine(r.State.FilesDir, folder);
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, bigFile), bigJpeg);
            File.WriteAllBytes(Path.Combine(dir, smallFile), smallJpeg);
            var e = catalogue.CreateElement("xml");
            foreach (var (key, value) in new[] { ("src", smallFile), ("puthumb", bigFile), ("parentid", UserProductPid), ("cid", cid),
                                                 ("title", title), ("ptitle", UserProductSeries), ("size", size) })
                e.SetAttribute(key, value);
            catalogue.DocumentElement.AppendChild(e);
            string version = SaveUserCatalogue(r, folder, catalogue);

            counter.DocumentElement.SetAttribute("next", (n + 1).ToString());
            r.State.Save(UserProductsFile, counter);
            return Reply.Ok(cid, title, bigFile, smallFile, version);
        }

        /// <summary>A name that stays one file in its folder: not empty, not . or .., no separator or other invalid character.</summary>
        static bool PlainFileName(string name)
        {
            return name.Length > 0 && name != "." && name != ".." && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>The upload as JPEG bytes (a JPEG as sent, another image format re-encoded) with its size, or null when it is no image.</summary>
        static byte[] AsJpeg(byte[] data, out int width, out int height)
        {
            width = height = 0;
            try
            {
                using (var image = Image.Load(data, out IImageFormat format))
                {
                    width = image.Width;
                    height = image.Height;
                    if (format is JpegFormat) return data;
                    using (var ms = new MemoryStream())
                    {
                        image.SaveAsJpeg(ms, new JpegEncoder { Quality = 100 });
                        return ms.ToArray();
                    }
                }
            }
            catch (Exception e) when (e is UnknownImageFormatException || e is InvalidImageContentException)
            {
                return null;
            }
        }

        /// <summary>delproduct(id = cid, name, version): removes the user's custom product and its two images: `1*newVersion`, or `-1*message`.</summary>
        static string DelProduct(ApiRequest r)
        {
            var acc = FindAccount(r.State.Load(AccountsFile, "accounts"), r.Field("name"));
            string folder = acc == null ? null : UserFolder(acc);
            if (folder == null) return Reply.Error("账号不存在");
            var catalogue = LoadUserCatalogue(r, folder);
            string cid = r.Field("id").Trim();
            var e = StateStore.Find(catalogue, "cid", cid);
            if (e == null) return Reply.Error("只能删除自定义产品");     // also a catalogue product sent from a search (mismatches C4)

            LogStaleVersion(r, "delproduct", acc.GetAttribute("name"), catalogue);
            foreach (string attribute in new[] { "src", "puthumb" })
            {
                string file = e.GetAttribute(attribute);
                if (PlainFileName(file))
                    File.Delete(Path.Combine(r.State.FilesDir, folder, file));
            }
            catalogue.DocumentElement.RemoveChild(e);
            return Reply.Ok(SaveUserCatalogue(r, folder, catalogue));
        }

        // ---- favourites ----

        /// <summary>The product of a known brand's catalogue (files/&lt;brand&gt;/xml/products_content.xml) with that cid, or null.</summary>
        static XmlElement BrandProduct(ApiRequest r, string brand, string cid)
        {
            var products = r.State.LoadFile(brand + "/xml/products_content.xml");
            return products?.DocumentElement == null ? null : StateStore.Find(products, "cid", cid);
        }

        /// <summary>Get_Userfavorite(username, brandid): &lt;note&gt;&lt;xml id proid/&gt;…&lt;/note&gt; in the order added; an unknown user has none
        /// (the app reads only XML here).</summary>
        static string GetUserFavorite(ApiRequest r)
        {
            var acc = FindAccount(r.State.Load(AccountsFile, "accounts"), r.Field("username"));
            var note = new Note();
            if (acc == null) return note.ToString();
            string user = acc.GetAttribute("name"), brand = r.Field("brandid").Trim();
            foreach (var f in StateStore.Elements(r.State.Load(FavoritesFile, "favorites").DocumentElement))
                if (f.GetAttribute("username") == user && f.GetAttribute("brandid") == brand)
                    note.Add("id", f.GetAttribute("id"), "proid", f.GetAttribute("proid"));
            return note.ToString();
        }

        /// <summary>Add_Userfavorite(proid, username, brandid): a favourite of the user (not role 5) for a product of that brand's catalogue: "1", or `-1*message`.
        /// Its id is random: Del_Userfavorite sends nothing else, so knowing the id is what shows that the favourite is the caller's.</summary>
        static string AddUserFavorite(ApiRequest r)
        {
            var acc = FindAccount(r.State.Load(AccountsFile, "accounts"), r.Field("username"));
            if (acc == null) return Reply.Error("账号不存在");
            if (acc.GetAttribute("role") == "5") return Reply.Error("免费用户不能收藏产品");
            string brand = r.Field("brandid").Trim(), cid = r.Field("proid").Trim();
            if (StateStore.Find(r.State.Load("brands.xml", "brands"), "id", brand) == null) return Reply.Error("品牌不存在");
            if (BrandProduct(r, brand, cid) == null)
            {
                // the favourites window shows and opens the brand's images (GetProduct_Path, bigthumb), which a custom product lacks
                string folder = UserFolder(acc);
                bool custom = folder != null && StateStore.Find(LoadUserCatalogue(r, folder), "cid", cid) != null;
                return Reply.Error(custom ? "自定义产品不能收藏" : "产品不存在");
            }

            string user = acc.GetAttribute("name");
            var doc = r.State.Load(FavoritesFile, "favorites");
            foreach (var f in StateStore.Elements(doc.DocumentElement))
                if (f.GetAttribute("username") == user && f.GetAttribute("brandid") == brand && f.GetAttribute("proid") == cid)
                    return Reply.Error("该产品已在收藏中");
            string id;
            do id = StateStore.RandomHex(12); while (StateStore.Find(doc, "id", id) != null);
            StateStore.Add(doc, "favorite", "id", id, "username", user, "brandid", brand, "proid", cid, "time", StateStore.Now());
            r.State.Save(FavoritesFile, doc);
            return "1";
        }

        /// <summary>Del_Userfavorite(id): removes that favourite: "1", or `-1*message` (the app shows "删除失败").</summary>
        static string DelUserFavorite(ApiRequest r)
        {
            var doc = r.State.Load(FavoritesFile, "favorites");
            var f = StateStore.Find(doc, "id", r.Field("id").Trim());
            if (f == null) return Reply.Error("收藏不存在");
            doc.DocumentElement.RemoveChild(f);
            r.State.Save(FavoritesFile, doc);
            return "1";
        }

        // ---- the product page ----

        /// <summary>
        /// GET /front/?a=product&amp;id=&lt;cid&gt;&amp;brandid=&lt;brand&gt;: the brand's product (or a custom product of one of the brand's users)
        /// as an HTML page; with &amp;type=peizhuanbao the bare address of its paving image (puthumb) as text. Null when there is no such product.
        /// </summary>
        internal static string ProductPage(ApiRequest r, out string contentType)
        {
            contentType = "text/html; charset=utf-8";
            string brand = r.Field("brandid").Trim(), cid = r.Field("id").Trim();
            var brandNode = StateStore.Find(r.State.Load("brands.xml", "brands"), "id", brand);
            if (brandNode == null) return null;

            var e = BrandProduct(r, brand, cid);
            string folder = brand + "/uploadfile";
            if (e == null)
            {
                foreach (var acc in StateStore.Elements(r.State.Load(AccountsFile, "accounts").DocumentElement))
                {
                    string userFolder = acc.GetAttribute("brand") == brand ? UserFolder(acc) : null;
                    if (userFolder == null || !File.Exists(Path.Combine(r.State.FilesDir, userFolder, UserCatalogue))) continue;
                    e = StateStore.Find(LoadUserCatalogue(r, userFolder), "cid", cid);
                    if (e != null) { folder = userFolder; break; }
                }
            }
            if (e == null) return null;

            if (r.Field("type") == "peizhuanbao")
            {
                contentType = "text/plain; charset=utf-8";
                return FileUrl(r, folder + "/" + e.GetAttribute("puthumb"));
            }
            string Html(string s) => WebUtility.HtmlEncode(s);
            string image = e.GetAttribute("bigthumb").Length > 0 ? e.GetAttribute("bigthumb") : e.GetAttribute("puthumb");
            return "<html><head><meta charset=\"utf-8\"><title>" + Html(e.GetAttribute("title")) + "</title></head><body>" +
                   "<p>" + Html(brandNode.GetAttribute("name")) + "</p><h1>" + Html(e.GetAttribute("title")) + "</h1>" +
                   "<p>" + Html(e.GetAttribute("ptitle")) + "</p><p>" + Html(e.GetAttribute("size")) + "</p>" +
                   "<img src=\"" + Html(FileUrl(r, folder + "/" + image)) + "\"></body></html>";
        }
    }
}
