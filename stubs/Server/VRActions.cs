// Stand-in for the app's backend (app.tileplanner.example): VR viewer accounts of each owner in state/vrviewers.xml (vrlist, vronline,
// vr_reg, vr_resend; invitations are "sent" by writing them to the log), designs pushed to a viewer (saveplanvr) under <data>/vrpush/
// with state/vrpushes.xml, and VR pages (uploadvr) under files/vr/<id>/ with state/vrpages.xml, served as /vr/<id>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using SixLabors.ImageSharp;

namespace Server
{
    static partial class Actions
    {
        const string VRViewersFile = "vrviewers.xml";
        const string VRPushesFile = "vrpushes.xml";
        const string VRPagesFile = "vrpages.xml";
        const string VRPushFolder = "vrpush";             // <data>/vrpush/<viewer id>/<push id>/: the files of one push, as named
        const string VRPageFolder = "vr";                 // files/vr/<page id>/: the six faces and paving.xml
        const string VRPagePath = "/vr/";                 // the page: <public>/vr/<page id>
        const string VRPaving = "paving.xml";
        static readonly string[] VRFaces = { "up", "down", "front", "back", "left", "right" };   // uploadvr's parts, kept as <name>.jpg

        static XmlDocument LoadVRViewers(ApiRequest r) => r.State.Load(VRViewersFile, "vrviewers");

        static bool VRAllowed(XmlElement account)
        {
            string permissions = account.GetAttribute("permissions");
            return permissions.Length > 3 && permissions[3] == '1';
        }

        // The viewer's invitation as the SMS would carry it; "sent" by a log line VRSMS <viewer id> <country code> <tel> <code>.
        static void SendVRInvite(ApiRequest r, XmlElement viewer) =>
            r.Log("VRSMS " + viewer.GetAttribute("id") + " " + viewer.GetAttribute("countrycode") + " " + viewer.GetAttribute("tel") + " " +
                  viewer.GetAttribute("code"));

        /// <summary>
        /// vrlist(username): the owner's viewers in the order added: &lt;note&gt;&lt;xml id name tel password online/&gt;…&lt;/note&gt;
        /// (password = the invitation code, online "0"/"1"). An unknown user has none (the app reads only XML here).
        /// </summary>
        static string VRList(ApiRequest r)
        {
            var note = new Note();
            var acc = FindAccount(r.State.Load(AccountsFile, "accounts"), r.Field("username"));
            if (acc == null) return note.ToString();
            foreach (var v in StateStore.Elements(LoadVRViewers(r).DocumentElement))
                if (v.GetAttribute("owner") == acc.GetAttribute("name"))
                    note.Add("id", v.GetAttribute("id"), "name", v.GetAttribute("name"), "tel", v.GetAttribute("tel"),
                             "password", v.GetAttribute("code"), "online", VROnline(v));
            return note.ToString();
        }

        /// <summary>vronline(username): &lt;note&gt;&lt;xml id online/&gt;…&lt;/note&gt; for the owner's viewers; an unknown user has none.</summary>
        static string VROnlineList(ApiRequest r)
        {
            var note = new Note();
            var acc = FindAccount(r.State.Load(AccountsFile, "accounts"), r.Field("username"));
            if (acc == null) return note.ToString();
            foreach (var v in StateStore.Elements(LoadVRViewers(r).DocumentElement))
                if (v.GetAttribute("owner") == acc.GetAttribute("name"))
                    note.Add("id", v.GetAttribute("id"), "online", VROnline(v));
            return note.ToString();
        }

        // A viewer is online while its record says online="1". Nothing in the app's API logs a viewer in (that is the VR viewer
        // app's side, which api.md does not name), so a new viewer stays offline.
        static string VROnline(XmlElement viewer) => viewer.GetAttribute("online") == "1" ? "1" : "0";

        /// <summary>
        /// vr_reg(name, coutrycode, tel, username): a new viewer of the owner (permission [3]) with a fresh 6-digit invitation code, which
        /// is "sent" to the phone: "1", or `-1*message` (unknown owner, no permission, missing or malformed field, phone already added).
        /// </summary>
        static string VRRegister(ApiRequest r)
        {
            var acc = FindAccount(r.State.Load(AccountsFile, "accounts"), r.Field("username"));
            if (acc == null) return Reply.Error("账号不存在");
            if (!VRAllowed(acc)) return Reply.Error("您的账号没有该功能权限");
            string name = r.Field("name").Trim(), country = r.Field("coutrycode").Trim(), tel = r.Field("tel").Trim();
            if (name.Length == 0) return Reply.Error("请输入姓名");
            if (country.Length == 0) return Reply.Error("请选择国家码");
            if (tel.Length == 0) return Reply.Error("请输入手机号码");
            if (!Regex.IsMatch(country, @"^\+[0-9]{1,4}$")) return Reply.Error("国家码错误");
            if (!Regex.IsMatch(tel, @"^[0-9]{5,15}$")) return Reply.Error("手机号码格式错误");

            string owner = acc.GetAttribute("name");
            var doc = LoadVRViewers(r);
            var codes = new HashSet<string>(StringComparer.Ordinal);
            foreach (var v in StateStore.Elements(doc.DocumentElement))
            {
                if (v.GetAttribute("owner") == owner && v.GetAttribute("countrycode") == country && v.GetAttribute("tel") == tel)
                    return Reply.Error("该手机号已添加");
                codes.Add(v.GetAttribute("code"));
            }
            string code;
            do code = StateStore.RandomDigits(6); while (codes.Contains(code));   // a code names one viewer

            int.TryParse(doc.DocumentElement.GetAttribute("next"), out int id);
            if (id < 1) id = 1;
            doc.DocumentElement.SetAttribute("next", (id + 1).ToString());
            var viewer = StateStore.Add(doc, "viewer", "id", id.ToString(), "owner", owner, "name", name, "countrycode", country, "tel", tel,
                                        "code", code, "online", "0", "time", StateStore.Now(), "resends", "0");
            r.State.Save(VRViewersFile, doc);
            SendVRInvite(r, viewer);
            return "1";
        }

        /// <summary>vr_resend(userid = viewer id): "sends" the viewer's invitation again (same code), counting resends: `1*message` or `-1*message`.</summary>
        static string VRResend(ApiRequest r)
        {
            var doc = LoadVRViewers(r);
            var viewer = StateStore.Find(doc, "id", r.Field("userid").Trim());
            if (viewer == null) return Reply.Error("该用户不存在");
            int.TryParse(viewer.GetAttribute("resends"), out int n);
            viewer.SetAttribute("resends", (n + 1).ToString());
            viewer.SetAttribute("resent", StateStore.Now());
            r.State.Save(VRViewersFile, doc);
            SendVRInvite(r, viewer);
            return Reply.Ok("邀请短信已重新发送至" + viewer.GetAttribute("countrycode") + " " + viewer.GetAttribute("tel"));
        }

        /// <summary>
        /// saveplanvr(userid = viewer id, scenename, post[0], post[1]… = the surface textures and paving.xml, each by its file name;
        /// multipart): keeps the design for the viewer under &lt;data&gt;/vrpush/&lt;viewer&gt;/&lt;push&gt;/: `1*message` or `-1*message`
        /// (unknown viewer, owner without permission [3], no or unreadable paving.xml, a bad file name, a texture that is no image or
        /// that paving.xml names but was not sent).
        /// </summary>
        static string SavePlanVR(ApiRequest r)
        {
            var viewers = LoadVRViewers(r);
            var viewer = StateStore.Find(viewers, "id", r.Field("userid").Trim());
            if (viewer == null) return Reply.Error("推送对象不存在");
            var owner = FindAccount(r.State.Load(AccountsFile, "accounts"), viewer.GetAttribute("owner"));
            if (owner == null) return Reply.Error("账号不存在");
            if (!VRAllowed(owner)) return Reply.Error("您的账号没有该功能权限");
            string scene = r.Field("scenename").Trim();
            if (scene.Length == 0) return Reply.Error("场景信息错误");

            var files = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
            foreach (var part in r.Files.Values)
            {
                if (!part.Name.StartsWith("post[", StringComparison.Ordinal)) continue;
                string file = part.FileName;
                if (!PlainFileName(file) || file.Contains('\\'))
                    return Reply.Error("文件名错误：" + file);
                files[file] = part.Data;
            }
            if (!files.TryGetValue(VRPaving, out byte[] paving) || paving.Length == 0) return Reply.Error("请上传方案文件");
            var plan = ReadXml(paving);
            if (plan?.DocumentElement?.Name != "note") return Reply.Error("方案文件格式错误");
            string planScene = plan.DocumentElement.SelectSingleNode("scenenumber")?.InnerText ?? "";
            if (planScene != scene) r.Log("saveplanvr " + viewer.GetAttribute("id") + ": scenename '" + scene + "', paving.xml's scenenumber '" + planScene + "'");

            foreach (var f in files)
                if (f.Key != VRPaving && !IsImage(f.Value)) return Reply.Error("贴图格式错误：" + f.Key);
            foreach (XmlNode n in plan.DocumentElement.ChildNodes)
            {
                if (!(n is XmlElement e) || e.Name != "xml") continue;
                foreach (XmlAttribute a in e.Attributes)
                {
                    bool texture = a.Name == "texturename" || a.Name == "zhuanjiao" || a.Name == "bodaxian" || a.Name == "bodaxian2" ||
                                   a.Name == "huapian" || a.Name.StartsWith("texture-", StringComparison.Ordinal);
                    if (texture && a.Value.Length > 0 && !files.ContainsKey(a.Value)) return Reply.Error("缺少贴图文件：" + a.Value);
                }
            }

            var pushes = r.State.Load(VRPushesFile, "vrpushes");
            int.TryParse(pushes.DocumentElement.GetAttribute("next"), out int id);
            if (id < 1) id = 1;
            pushes.DocumentElement.SetAttribute("next", (id + 1).ToString());
            string dir = Path.Combine(r.State.DataDir, VRPushFolder, viewer.GetAttribute("id"), id.ToString());
            Directory.CreateDirectory(dir);
            foreach (var f in files) File.WriteAllBytes(Path.Combine(dir, f.Key), f.Value);
            StateStore.Add(pushes, "push", "id", id.ToString(), "viewer", viewer.GetAttribute("id"), "owner", owner.GetAttribute("name"),
                           "scenename", scene, "time", StateStore.Now(),
                           "folder", VRPushFolder + "/" + viewer.GetAttribute("id") + "/" + id, "files", string.Join("$", files.Keys));
            r.State.Save(VRPushesFile, pushes);
            return Reply.Ok("已推送给" + viewer.GetAttribute("name"));
        }

        static XmlDocument ReadXml(byte[] data)
        {
            try
            {
                var doc = new XmlDocument { XmlResolver = null };
                using (var reader = XmlReader.Create(new MemoryStream(data), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
                    doc.Load(reader);
                return doc;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        static bool IsImage(byte[] data)
        {
            try { return data.Length > 0 && Image.Identify(data) != null; }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// uploadvr(userid = user name, up, down, front, back, left, right = the cube faces, brandid, paving = the product list (not sent by
        /// role 5), scenenumber; multipart): a new VR page under files/vr/&lt;id&gt;/: `1*&lt;public&gt;/vr/&lt;id&gt;`, or `-1*message`
        /// (unknown user, a missing face or one that is no image, a paving that is no product list).
        /// </summary>
        static string UploadVR(ApiRequest r)
        {
            var acc = FindAccount(r.State.Load(AccountsFile, "accounts"), r.Field("userid"));
            if (acc == null) return Reply.Error("账号不存在");
            var faces = new byte[VRFaces.Length][];
            for (int i = 0; i < VRFaces.Length; i++)
            {
                var part = r.File(VRFaces[i]);
                if (part == null || part.Data.Length == 0) return Reply.Error("请上传全景图片");
                faces[i] = AsJpeg(part.Data, out _, out _);
                if (faces[i] == null) return Reply.Error("全景图片格式错误");
            }
            bool hasPaving = r.Form.TryGetValue("paving", out string paving);
            if (hasPaving && !PavingValid(Encoding.UTF8.GetBytes(paving))) return Reply.Error("方案文件格式错误");

            string brand = acc.GetAttribute("brand");
            if (r.Field("brandid").Trim() != brand)
                r.Log("uploadvr " + acc.GetAttribute("name") + ": brandid '" + r.Field("brandid").Trim() + "', the account's '" + brand + "'");

            var doc = r.State.Load(VRPagesFile, "vrpages");
            string id;
            do id = StateStore.RandomHex(12); while (StateStore.Find(doc, "id", id) != null);    // public: not guessable from another page's
            string dir = Path.Combine(r.State.FilesDir, VRPageFolder, id);
            Directory.CreateDirectory(dir);
            for (int i = 0; i < VRFaces.Length; i++) File.WriteAllBytes(Path.Combine(dir, VRFaces[i] + ".jpg"), faces[i]);
            if (hasPaving) File.WriteAllBytes(Path.Combine(dir, VRPaving), Encoding.UTF8.GetBytes(paving));
            StateStore.Add(doc, "page", "id", id, "username", acc.GetAttribute("name"), "brand", brand,
                           "scenenumber", r.Field("scenenumber").Trim(), "time", StateStore.Now(), "paving", hasPaving ? "1" : "0");
            r.State.Save(VRPagesFile, doc);
            return Reply.Ok(r.PublicBase + VRPagePath + id);
        }

        // ---- the VR page ----

        /// <summary>GET /vr/&lt;id&gt;: the page's six faces as a cube cross and its product list, as HTML; null when there is no such page.</summary>
        internal static string VRPage(ApiRequest r, string id)
        {
            var page = StateStore.Find(r.State.Load(VRPagesFile, "vrpages"), "id", id);
            if (page == null) return null;
            string Html(string s) => WebUtility.HtmlEncode(s ?? "");
            string folder = VRPageFolder + "/" + id;
            string Face(string face) => "<td><img src=\"" + Html(FileUrl(r, folder + "/" + face + ".jpg")) + "\" alt=\"" + face + "\" width=\"256\" height=\"256\"></td>";
            string brand = page.GetAttribute("brand");
            string brandName = StateStore.Find(r.State.Load("brands.xml", "brands"), "id", brand)?.GetAttribute("name") ?? "";
            string scene = page.GetAttribute("scenenumber");

            var sb = new StringBuilder();
            sb.Append("<html><head><meta charset=\"utf-8\"><title>").Append(Html(scene)).Append("</title></head><body>");
            sb.Append("<p>").Append(Html(brandName)).Append("</p><h1>").Append(Html(scene)).Append("</h1><p>").Append(Html(page.GetAttribute("time"))).Append("</p>");
            sb.Append("<table cellspacing=\"0\" cellpadding=\"0\">");
            sb.Append("<tr><td></td>").Append(Face("up")).Append("<td></td><td></td></tr>");
            sb.Append("<tr>").Append(Face("left")).Append(Face("front")).Append(Face("right")).Append(Face("back")).Append("</tr>");
            sb.Append("<tr><td></td>").Append(Face("down")).Append("<td></td><td></td></tr>");
            sb.Append("</table>");

            var paving = r.State.LoadFile(folder + "/" + VRPaving);
            if (paving?.DocumentElement != null)
            {
                sb.Append("<table><tr><th>位置</th><th>铺贴方式</th><th>模板</th><th>产品</th></tr>");
                foreach (var e in StateStore.Elements(paving.DocumentElement))
                {
                    sb.Append("<tr><td>").Append(Html(e.GetAttribute("objectname"))).Append("</td><td>").Append(Html(e.GetAttribute("pavingname")))
                      .Append("</td><td>").Append(Html(e.GetAttribute("pavingnum"))).Append("</td><td>");
                    bool first = true;
                    foreach (string cid in e.GetAttribute("productnames").Split('$'))
                    {
                        if (cid.Length == 0) continue;
                        if (!first) sb.Append(", ");
                        first = false;
                        var product = BrandProduct(r, brand, cid);
                        if (product == null) sb.Append(Html(cid));
                        else sb.Append("<a href=\"").Append(Html(r.PublicBase + "/front/?a=product&id=" + Uri.EscapeDataString(cid) + "&brandid=" + Uri.EscapeDataString(brand)))
                               .Append("\">").Append(Html(product.GetAttribute("title"))).Append("</a>");
                    }
                    sb.Append("</td></tr>");
                }
                sb.Append("</table>");
            }
            sb.Append("</body></html>");
            return sb.ToString();
        }
    }
}
