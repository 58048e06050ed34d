// Stand-in for the app's backend (app.tileplanner.example): image captcha and SMS codes (imagecode, sendcode); codes are "sent" by writing them to the server log.
namespace Server
{
    static partial class Actions
    {
        const string CaptchaFile = "captcha.xml";
        const string SmsFile = "sms.xml";

        /// <summary>imagecode: a new captcha id and 4-digit code (logged as CAPTCHA &lt;codeid&gt; &lt;code&gt;).</summary>
        static string ImageCode(ApiRequest r)
        {
            string id = StateStore.RandomHex(8);
            string code = StateStore.RandomDigits(4);
            var doc = r.State.Load(CaptchaFile, "captchas");
            StateStore.Add(doc, "captcha", "id", id, "code", code, "time", StateStore.Now());
            r.State.Save(CaptchaFile, doc);
            r.Log("CAPTCHA " + id + " " + code);
            return Reply.Ok(id, r.PublicBase + "/files/captcha.png");
        }

        /// <summary>sendcode(codeid, imagecode, coutrycode+tel | name): checks and uses up the captcha, then "sends" an SMS code.</summary>
        static string SendCode(ApiRequest r)
        {
            var capDoc = r.State.Load(CaptchaFile, "captchas");
            var cap = StateStore.Find(capDoc, "id", r.Field("codeid").Trim());
            if (cap == null) return Reply.Error("图形验证码错误");
            cap.ParentNode.RemoveChild(cap);                       // a captcha is good for one try
            r.State.Save(CaptchaFile, capDoc);
            if (cap.GetAttribute("code") != r.Field("imagecode").Trim()) return Reply.Error("图形验证码错误");

            string name = r.Field("name").Trim();
            string tel = r.Field("tel").Trim();
            string country = r.Field("coutrycode").Trim();
            if (name.Length > 0)
            {
                var acc = FindAccount(r.State.Load(AccountsFile, "accounts"), name);
                if (acc == null) return Reply.Error("账号不存在");
                name = acc.GetAttribute("name");
                tel = acc.GetAttribute("phone");
                country = acc.GetAttribute("countrycode");
            }
            if (tel.Length == 0) return Reply.Error("请填写手机号");

            string code = StateStore.RandomDigits(6);
            string verificationId = StateStore.RandomHex(16);
            var doc = r.State.Load(SmsFile, "messages");
            StateStore.Add(doc, "sms", "id", verificationId, "countrycode", country, "tel", tel, "code", code,
                           "name", name, "time", StateStore.Now());
            r.State.Save(SmsFile, doc);
            r.Log("SMS " + tel + " " + code + " " + verificationId);
            return Reply.Ok(verificationId);
        }
    }
}
