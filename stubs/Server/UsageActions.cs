// Stand-in for the app's backend (app.tileplanner.example): usage counts: sceneclick (a scene was opened), productclick (a product was chosen); the shop's product page.
using System.Linq;
using System.Xml;

namespace Server
{
    static partial class Actions
    {
        /// <summary>sceneclick(id, name): a scene was opened; its use count (state/sceneuse.xml) that sceneuse reports goes up by one.</summary>
        static string SceneClick(ApiRequest r)
        {
            string id = r.Field("id");
            if (!Scenes(r).Any(s => s.GetAttribute("id") == id)) return Reply.Error("场景不存在");
            return Count(r, "sceneuse.xml", id);
        }

        /// <summary>productclick(id, name): a product of a brand's catalogue was chosen; its count in state/productuse.xml goes up by one.</summary>
        static string ProductClick(ApiRequest r)
        {
            string id = r.Field("id");
            if (Product(r, id) == null) return Reply.Error("产品不存在");
            return Count(r, "productuse.xml", id);
        }

        /// <summary>The product of a brand's catalogue (products_content.xml) with that cid, or null.</summary>
        static XmlElement Product(ApiRequest r, string id)
        {
            foreach (string dir in System.IO.Directory.GetDirectories(r.State.FilesDir))
            {
                var e = BrandProduct(r, System.IO.Path.GetFileName(dir), id);
                if (e != null) return e;
            }
            return null;
        }

        /// <summary>jiajushop.php?scene_id&amp;product_id: the shop's page of the product, null when there is no such product.</summary>
        internal static string ShopPage(ApiRequest r)
        {
            var e = Product(r, r.Field("product_id"));
            if (e == null) return null;
            string Html(string s) => System.Net.WebUtility.HtmlEncode(s);
            return "<html><body><h1>" + Html(e.GetAttribute("title")) + "</h1><p>" + Html(e.GetAttribute("size")) + "</p><p>" + Html(r.Field("scene_id")) + "</p></body></html>";
        }

        /// <summary>One more use of id in the state file (xml id usenum).</summary>
        static string Count(ApiRequest r, string file, string id)
        {
            var doc = r.State.Load(file, "note");
            var e = StateStore.Find(doc, "id", id) ?? StateStore.Add(doc, "xml", "id", id, "usenum", "0");
            int.TryParse(e.GetAttribute("usenum"), out int n);
            e.SetAttribute("usenum", (n + 1).ToString());
            r.State.Save(file, doc);
            return "1";
        }
    }
}
