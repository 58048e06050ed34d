// Stand-in for the app's backend (app.tileplanner.example): orders in state/orders.xml (orderadd, orderlist, orderinfo, orderdel),
// each order's scene image, its thumbnail and paving.xml under files/orders/<order number>/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Processing;

namespace Server
{
    static partial class Actions
    {
        const string OrdersFile = "orders.xml";
        const string OrderFolder = "orders";                // files/orders/<number>/
        const string OrderImage = "SceneImage.jpg";         // the plan's screenshot as uploaded: orderlist@thumb
        const string OrderThumb = "SceneImage_min.jpg";     // its thumbnail: orderlist@minthumb
        const string OrderPaving = "paving.xml";            // the plan's product list: orderinfo/xml@paving
        const int OrderThumbWidth = 200;
        const string OrderNumberPrefix = "PZB";             // PZB<yyyyMMdd><5 digits>

        static XmlDocument LoadOrders(ApiRequest r) => r.State.Load(OrdersFile, "orders");

        static string OrderFiles(XmlElement order) => OrderFolder + "/" + order.GetAttribute("number");

        static bool TryMoney(string text, out double value) =>
            double.TryParse((text ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value >= 0 && !double.IsInfinity(value);

        static string Money(double value) => value.ToString("0.00", CultureInfo.InvariantCulture);

        /// <summary>
        /// orderadd(post = SceneImage.jpg, paving = paving.xml; pro = `cid*price*qty*note` joined by `$`, shipping, other, remaks,
        /// sname, saddress, stel, total, username; multipart): a new order of the user (not role 5) in state 0: `1*<order number>`,
        /// or `-1*message`. The total kept is Σ price×qty + other as the server counts it.
        /// </summary>
        static string OrderAdd(ApiRequest r)
        {
            var acc = FindAccount(r.State.Load(AccountsFile, "accounts"), r.Field("username"));
            if (acc == null) return Reply.Error("账号不存在");
            if (acc.GetAttribute("role") == "5") return Reply.Error("免费用户不能下单");
            string sname = r.Field("sname").Trim(), stel = r.Field("stel").Trim(), saddress = r.Field("saddress").Trim();
            if (sname.Length == 0 || stel.Length == 0 || saddress.Length == 0) return Reply.Error("请确定收货信息");

            // the lines: the brand's catalogue products (the cart leaves custom products out), price ≥ 0, quantity ≥ 1
            string brand = acc.GetAttribute("brand");
            var lines = new List<string[]>();
            double sum = 0;
            foreach (string line in r.Field("pro").Split('$'))
            {
                if (line.Trim().Length == 0) continue;
                string[] f = line.Split('*');
                if (f.Length != 4) return Reply.Error("产品信息格式错误，备注中不能含有$");
                string cid = f[0].Trim();
                if (BrandProduct(r, brand, cid) == null) return Reply.Error("产品不存在：" + cid);
                if (!TryMoney(f[1], out double price)) return Reply.Error("产品单价错误");
                if (!int.TryParse(f[2].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out int qty) || qty < 1)
                    return Reply.Error("产品数量错误");
                sum += price * qty;
                lines.Add(new[] { cid, price.ToString(CultureInfo.InvariantCulture), qty.ToString(CultureInfo.InvariantCulture), f[3] });
            }
            if (lines.Count == 0) return Reply.Error("请至少选择一个产品");

            double other = 0;
            if (r.Field("other").Trim().Length > 0 && !TryMoney(r.Field("other"), out other)) return Reply.Error("其他费用错误");
            string total = Money(sum + other);

            var image = r.File("post");
            if (image == null || image.Data.Length == 0) return Reply.Error("请上传效果图");
            byte[] imageJpeg = AsJpeg(image.Data, out _, out _);
            if (imageJpeg == null) return Reply.Error("效果图格式错误");
            var paving = r.File("paving");
            if (paving == null || paving.Data.Length == 0) return Reply.Error("请上传方案文件");
            if (!PavingValid(paving.Data)) return Reply.Error("方案文件格式错误");

            var doc = LoadOrders(r);
            var root = doc.DocumentElement;
            string today = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            int.TryParse(root.GetAttribute("daynext"), out int n);
            if (root.GetAttribute("day") != today || n < 1) n = 1;
            string number = OrderNumberPrefix + today + n.ToString("00000", CultureInfo.InvariantCulture);
            root.SetAttribute("day", today);
            root.SetAttribute("daynext", (n + 1).ToString(CultureInfo.InvariantCulture));
            string id;
            do id = StateStore.RandomHex(12); while (StateStore.Find(doc, "id", id) != null);   // orderinfo sends nothing else

            string sentTotal = r.Field("total").Trim();
            if (sentTotal != total) r.Log("orderadd " + acc.GetAttribute("name") + ": the app's total is '" + sentTotal + "', the server's " + total);

            var order = StateStore.Add(doc, "order",
                "id", id,
                "number", number,
                "username", acc.GetAttribute("name"),
                "time", DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                "state", "0",
                "shipping", r.Field("shipping").Trim() == "0" ? "0" : "1",
                "other", other.ToString(CultureInfo.InvariantCulture),
                "total", total,
                "paid", Money(0),
                "remaks", r.Field("remaks"),
                "sname", sname,
                "stel", stel,
                "saddress", saddress);
            foreach (string[] l in lines)
            {
                var pro = doc.CreateElement("pro");
                pro.SetAttribute("proid", l[0]);
                pro.SetAttribute("price", l[1]);
                pro.SetAttribute("number", l[2]);
                pro.SetAttribute("remaks", l[3]);
                order.AppendChild(pro);
            }

            string dir = Path.Combine(r.State.FilesDir, OrderFolder, number);
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, OrderImage), imageJpeg);
            File.WriteAllBytes(Path.Combine(dir, OrderThumb), Thumbnail(imageJpeg));
            File.WriteAllBytes(Path.Combine(dir, OrderPaving), paving.Data);
            r.State.Save(OrdersFile, doc);
            return Reply.Ok(number);
        }

        /// <summary>A product list as ManageOrderPaving reads it: &lt;note&gt; of elements, each with objectname, pavingname, pavingnum, productnames.</summary>
        static bool PavingValid(byte[] data)
        {
            var doc = ReadXml(data);
            if (doc?.DocumentElement?.Name != "note") return false;
            foreach (XmlNode n in doc.DocumentElement.ChildNodes)
            {
                if (!(n is XmlElement e)) return false;
                foreach (string a in new[] { "objectname", "pavingname", "pavingnum", "productnames" })
                    if (!e.HasAttribute(a)) return false;
            }
            return true;
        }

        /// <summary>The image scaled to OrderThumbWidth wide (never up), as JPEG.</summary>
        static byte[] Thumbnail(byte[] jpeg)
        {
            using (var image = Image.Load(jpeg))
            {
                if (image.Width > OrderThumbWidth)
                    image.Mutate(x => x.Resize(OrderThumbWidth, Math.Max(1, (int)Math.Round(image.Height * (double)OrderThumbWidth / image.Width))));
                using (var ms = new MemoryStream())
                {
                    image.SaveAsJpeg(ms, new JpegEncoder { Quality = 90 });
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// orderlist(username, state = all | 0…8, select = search text): the user's orders in that state whose number, consignee or note
        /// holds the text, newest first: &lt;note&gt;&lt;xml id orderid time total paid state shipping remaks minthumb thumb username phone address/&gt;…
        /// (username, phone, address are the consignee's). An unknown user has none (the app reads only XML here).
        /// </summary>
        static string OrderList(ApiRequest r)
        {
            var note = new Note();
            var acc = FindAccount(r.State.Load(AccountsFile, "accounts"), r.Field("username"));
            if (acc == null) return note.ToString();
            string user = acc.GetAttribute("name"), state = r.Field("state").Trim(), select = r.Field("select").Trim();
            var all = new List<XmlElement>(StateStore.Elements(LoadOrders(r).DocumentElement));
            for (int i = all.Count - 1; i >= 0; i--)
            {
                var o = all[i];
                if (o.GetAttribute("username") != user) continue;
                if (state != "all" && o.GetAttribute("state") != state) continue;
                if (select.Length > 0 && !Array.Exists(new[] { "number", "sname", "stel", "saddress", "remaks" },
                        a => o.GetAttribute(a).Contains(select, StringComparison.OrdinalIgnoreCase))) continue;
                string files = OrderFiles(o);
                note.Add("id", o.GetAttribute("id"), "orderid", o.GetAttribute("number"), "time", o.GetAttribute("time"),
                         "total", o.GetAttribute("total"), "paid", o.GetAttribute("paid"), "state", o.GetAttribute("state"),
                         "shipping", o.GetAttribute("shipping"), "remaks", o.GetAttribute("remaks"),
                         "minthumb", FileUrl(r, files + "/" + OrderThumb), "thumb", FileUrl(r, files + "/" + OrderImage),
                         "username", o.GetAttribute("sname"), "phone", o.GetAttribute("stel"), "address", o.GetAttribute("saddress"));
            }
            return note.ToString();
        }

        /// <summary>
        /// orderinfo(id): &lt;note&gt;&lt;pro proid price number remaks/&gt;…&lt;xml other paving remaks/&gt;&lt;/note&gt; (paving = the address of the
        /// order's paving.xml). An unknown id gives an empty note (the app reads only XML here, without a check).
        /// </summary>
        static string OrderInfo(ApiRequest r)
        {
            var doc = new XmlDocument();
            var root = doc.CreateElement("note");
            root.IsEmpty = false;
            doc.AppendChild(root);
            var o = StateStore.Find(LoadOrders(r), "id", r.Field("id").Trim());
            if (o == null) return root.OuterXml;
            foreach (var line in StateStore.Elements(o))
            {
                var pro = doc.CreateElement("pro");
                foreach (string a in new[] { "proid", "price", "number", "remaks" }) pro.SetAttribute(a, line.GetAttribute(a));
                root.AppendChild(pro);
            }
            var x = doc.CreateElement("xml");
            x.SetAttribute("other", o.GetAttribute("other"));
            x.SetAttribute("paving", FileUrl(r, OrderFiles(o) + "/" + OrderPaving));
            x.SetAttribute("remaks", o.GetAttribute("remaks"));
            root.AppendChild(x);
            return root.OuterXml;
        }

        /// <summary>orderdel(id, username): removes the user's order and its files while it is in state 0, 1 or 7: "1", or `-1*message`.</summary>
        static string OrderDel(ApiRequest r)
        {
            var acc = FindAccount(r.State.Load(AccountsFile, "accounts"), r.Field("username"));
            if (acc == null) return Reply.Error("账号不存在");
            var doc = LoadOrders(r);
            var o = StateStore.Find(doc, "id", r.Field("id").Trim());
            if (o == null || o.GetAttribute("username") != acc.GetAttribute("name")) return Reply.Error("订单不存在");
            string state = o.GetAttribute("state");
            if (state != "0" && state != "1" && state != "7") return Reply.Error("该订单当前状态不能删除");
            doc.DocumentElement.RemoveChild(o);
            r.State.Save(OrdersFile, doc);
            string number = o.GetAttribute("number");
            string dir = Path.Combine(r.State.FilesDir, OrderFolder, number);
            if (number.Length > 0 && number.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && Directory.Exists(dir))
                Directory.Delete(dir, true);
            return "1";
        }
    }
}
