// Stand-in for the app's backend (app.tileplanner.example): imagesearch, the catalogue's search by picture (ImageSearchController).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Server
{
    static partial class Actions
    {
        const int SearchThumb = 16;         // both pictures are compared as 16x16 colour thumbnails
        const int SearchMinScore = 85;      // least similarity (0-100) of a match
        const int SearchMaxResults = 10;

        /// <summary>
        /// imagesearch(brandid, image file): the brand's products whose tile picture (puthumb) looks like the upload,
        /// best first: `1*cid-score$cid-score…` (score = 100 - mean channel difference of the thumbnails; `1*` alone when none
        /// reaches SearchMinScore), or `-1*message`.
        /// </summary>
        static string ImageSearch(ApiRequest r)
        {
            string brand = r.Field("brandid");
            if (StateStore.Find(r.State.Load("brands.xml", "brands"), "id", brand) == null)
                return Reply.Error("品牌不存在");
            var upload = r.File("image");
            if (upload == null || upload.Data.Length == 0) return Reply.Error("请上传图片");
            Rgba32[] wanted = SearchThumbnail(upload.Data);
            if (wanted == null) return Reply.Error("图片格式错误");

            var products = r.State.LoadFile(brand + "/xml/products_content.xml");
            var found = new List<KeyValuePair<string, int>>();
            if (products != null)
                foreach (var e in StateStore.Elements(products.DocumentElement))
                {
                    string file = Path.Combine(r.State.FilesDir, brand, "uploadfile", e.GetAttribute("puthumb"));
                    if (e.GetAttribute("puthumb") == "" || !File.Exists(file)) continue;
                    Rgba32[] thumb = SearchThumbnail(File.ReadAllBytes(file));
                    if (thumb == null) continue;
                    double diff = 0;
                    for (int i = 0; i < thumb.Length; i++)
                        diff += Math.Abs(thumb[i].R - wanted[i].R) + Math.Abs(thumb[i].G - wanted[i].G) + Math.Abs(thumb[i].B - wanted[i].B);
                    int score = (int)Math.Round(100 - diff / (thumb.Length * 3));
                    if (score >= SearchMinScore) found.Add(new KeyValuePair<string, int>(e.GetAttribute("cid"), score));
                }
            var best = found.OrderByDescending(p => p.Value).Take(SearchMaxResults).Select(p => p.Key + "-" + p.Value).ToList();
            r.Log("imagesearch " + brand + ": " + (best.Count == 0 ? "no match" : string.Join(" ", best)));
            return Reply.Ok(string.Join("$", best));
        }

        /// <summary>The picture scaled to SearchThumb x SearchThumb, or null when it cannot be decoded.</summary>
        static Rgba32[] SearchThumbnail(byte[] data)
        {
            try
            {
                using (var image = Image.Load<Rgba32>(data))
                {
                    image.Mutate(x => x.Resize(SearchThumb, SearchThumb));
                    var pixels = new Rgba32[SearchThumb * SearchThumb];
                    image.CopyPixelDataTo(pixels);
                    return pixels;
                }
            }
            catch (Exception e) when (e is UnknownImageFormatException || e is InvalidImageContentException)
            {
                return null;
            }
        }
    }
}
