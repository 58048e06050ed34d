// Stand-in for the app's backend (app.tileplanner.example): account actions over state/accounts.xml: nlogin, m_reg, modify, modifypassword, heartbeat.
using System;
using System.Xml;

namespace Server
{
    static partial class Actions
    {
        const string AccountsFile = "accounts.xml";
        const string DefaultBrand = "1001";

        static XmlElement FindAccount(XmlDocument accounts, string name) =>
            StateStore.Find(accounts, "name", (name ?? "").Trim(), ignoreCase: true);

        /// <summary>nlogin(name, type, password = md5, advid): checks the account and binds it to the device.</summary>
        static string Nlogin(ApiRequest r)
        {
            var doc = r.State.Load(AccountsFile, "accounts");
            var acc = FindAccount(doc, r.Field("name"));
            if (acc == null) return Reply.Error("账号不存在");
            if (!string.Equals(acc.GetAttribute("password"), r.Field("password").Trim(), StringComparison.OrdinalIgnoreCase))
                return Reply.Error("密码错误");
            string expiry = acc.GetAttribute("expiry");
            if (StateStore.TryDay(expiry, out var day) && day.Date < DateTime.Today)
                return Reply.Error("该账号已过期");

            string advid = r.Field("advid");
            acc.SetAttribute("device", advid);
            r.State.Save(AccountsFile, doc);

            string brand = acc.GetAttribute("brand");
            var brandNode = StateStore.Find(r.State.Load("brands.xml", "brands"), "id", brand);
            string brandName = brandNode?.GetAttribute("name") ?? "";
            string fileList = r.PublicBase + "/front/?m=interface&a=filelist&brandid=" + Uri.EscapeDataString(brand) +
                              "&username=" + Uri.EscapeDataString(acc.GetAttribute("name"));
            return Reply.Ok(brand, acc.GetAttribute("realname"), acc.GetAttribute("phone"), acc.GetAttribute("sex"),
                            brandName, expiry, acc.GetAttribute("permissions"), acc.GetAttribute("role"), fileList, advid);
        }

        /// <summary>m_reg: registers a trial (1), business (4, invite code) or free (5) account after the SMS check.</summary>
        static string Register(ApiRequest r)
        {
            string name = r.Field("name").Trim().ToLowerInvariant();
            string password = r.Field("password");
            string type = r.Field("type").Trim();
            string tel = r.Field("tel").Trim();
            if (name.Length == 0 || password.Length == 0) return Reply.Error("请填写完整信息");

            var doc = r.State.Load(AccountsFile, "accounts");
            if (FindAccount(doc, name) != null) return Reply.Error("账号已存在");

            string permissions;
            DateTime expiry;
            switch (type)
            {
                case "1": permissions = "111103"; expiry = DateTime.Today.AddDays(30); break;
                case "4": permissions = "111105"; expiry = DateTime.Today.AddDays(365); break;
                case "5": permissions = "110000"; expiry = new DateTime(2099, 12, 31); break;
                default: return Reply.Error("用户类型错误");
            }

            var smsDoc = r.State.Load(SmsFile, "messages");
            var sms = StateStore.Find(smsDoc, "id", r.Field("VerificationId").Trim());
            if (sms == null || sms.GetAttribute("tel") != tel || sms.GetAttribute("code") != r.Field("VerificationCode").Trim())
                return Reply.Error("验证码错误");

            if (type == "4" && !InviteCodeValid(r, r.Field("InviteCode").Trim()))
                return Reply.Error("邀请码无效");

            StateStore.Add(doc, "account",
                "name", name,
                "password", StateStore.Md5(password),
                "realname", r.Field("nickname"),
                "phone", tel,
                "countrycode", r.Field("coutrycode"),
                "sex", r.Field("xingbie"),
                "brand", DefaultBrand,
                "role", type,
                "permissions", permissions,
                "expiry", StateStore.Day(expiry),
                "device", "");
            r.State.Save(AccountsFile, doc);
            sms.ParentNode.RemoveChild(sms);
            r.State.Save(SmsFile, smsDoc);
            return Reply.Ok("注册成功");
        }

        static bool InviteCodeValid(ApiRequest r, string code)
        {
            if (code.Length == 0) return false;
            foreach (string line in r.State.ReadText("invitecodes.txt").Split('\n'))
                if (line.Trim() == code) return true;
            return false;
        }

        /// <summary>modify(name, oldpassword, newpassword; plain): changes the password with the old one.</summary>
        static string Modify(ApiRequest r)
        {
            var doc = r.State.Load(AccountsFile, "accounts");
            var acc = FindAccount(doc, r.Field("name"));
            if (acc == null) return Reply.Error("账号不存在");
            if (!string.Equals(acc.GetAttribute("password"), StateStore.Md5(r.Field("oldpassword")), StringComparison.OrdinalIgnoreCase))
                return Reply.Error("原密码错误");
            string newPassword = r.Field("newpassword");
            if (newPassword.Length == 0) return Reply.Error("请填写完整信息");
            acc.SetAttribute("password", StateStore.Md5(newPassword));
            r.State.Save(AccountsFile, doc);
            return Reply.Ok("密码修改成功");
        }

        /// <summary>modifypassword(name, VerificationCode, VerificationId, newpassword): resets the password by SMS code.</summary>
        static string ModifyPassword(ApiRequest r)
        {
            string name = r.Field("name").Trim();
            var doc = r.State.Load(AccountsFile, "accounts");
            var acc = FindAccount(doc, name);

            var smsDoc = r.State.Load(SmsFile, "messages");
            var sms = StateStore.Find(smsDoc, "id", r.Field("VerificationId").Trim());
            bool forThem = sms != null &&
                ((name.Length > 0 && string.Equals(sms.GetAttribute("name"), name, StringComparison.OrdinalIgnoreCase)) ||
                 (acc != null && acc.GetAttribute("phone").Length > 0 && sms.GetAttribute("tel") == acc.GetAttribute("phone")));
            if (!forThem || sms.GetAttribute("code") != r.Field("VerificationCode").Trim())
                return Reply.Error("验证码错误");
            if (acc == null) return Reply.Error("账号不存在");
            string newPassword = r.Field("newpassword");
            if (newPassword.Length == 0) return Reply.Error("请填写完整信息");

            acc.SetAttribute("password", StateStore.Md5(newPassword));
            r.State.Save(AccountsFile, doc);
            sms.ParentNode.RemoveChild(sms);
            r.State.Save(SmsFile, smsDoc);
            return Reply.Ok("密码修改成功");
        }

        /// <summary>heartbeat(name, deviceid): single-device check; records the time in state/heartbeats.xml.</summary>
        static string Heartbeat(ApiRequest r)
        {
            var acc = FindAccount(r.State.Load(AccountsFile, "accounts"), r.Field("name"));
            if (acc == null) return Reply.Error("账号不存在");
            string device = r.Field("deviceid");
            if (acc.GetAttribute("device") != device) return Reply.Error("该账号已在其他设备登录");

            string name = acc.GetAttribute("name");
            var doc = r.State.Load("heartbeats.xml", "heartbeats");
            var hb = StateStore.Find(doc, "name", name) ?? StateStore.Add(doc, "heartbeat", "name", name);
            hb.SetAttribute("deviceid", device);
            hb.SetAttribute("time", StateStore.Now());
            r.State.Save("heartbeats.xml", doc);
            return "1";
        }
    }
}
