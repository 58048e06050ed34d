/*
 * Decodes image files from disk into Unity textures and sprites, and resizes textures by bilinear
 * resampling into new ones. Every file loader except the overload taking a TextureFormat picks
 * RGBA32 for .png and RGB24 otherwise, and decodes into a 1x1 texture that LoadImage resizes. All
 * try blocks log the exception message and return null. The sized sprite loaders decode a readable
 * source, resample it with ZoomTextureByTexture, and destroy the source when a new texture
 * replaces it. ScreenScale, PinhuaScale and IrregularScale derive factors from the screen width
 * measured against 1024 pixels.
 */
using UnityEngine;
using System.IO;
using System;

public class ImageTool
{
    public static Sprite LoadSpritByPath(string filePath, bool markNonReadable = true)
    {
        try
        {
            // The extension is lowercased before the test, so .PNG also gets RGBA32, and every
            // other extension, .jpg included, gets RGB24.
            TextureFormat format = TextureFormat.RGB24;
            FileInfo info = new FileInfo(filePath);
            if (info.Extension.ToLower() == ".png") { format = TextureFormat.RGBA32; }

            Texture2D tex = new Texture2D(1, 1, format, false);
            // LoadImage resizes the 1x1 texture to the image's size; markNonReadable drops the
            // CPU-side pixel copy, so the pixels can't be read back afterwards.
            tex.LoadImage(File.ReadAllBytes(filePath), markNonReadable);

            // The rect covers the whole decoded image, and pivot (0,0) puts the sprite's origin at
            // its bottom-left corner.
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
            return null;
        }
    }
    public static Texture2D LoadTexture2DByPath(string filePath, TextureFormat textureFormat, bool mips, float mipMapBias, bool markNonReadable = true)
    {
        try
        {

            Texture2D tex = new Texture2D(1, 1, textureFormat, mips);
            // Decoded readable here; the Apply below uploads, builds the mip chain when mips is
            // true, and only then may drop the CPU copy.
            tex.LoadImage(File.ReadAllBytes(filePath));
            if (mips)
            {
                // The bias matters only with a mip chain, so it is set only then; negative values
                // pick sharper levels.
                tex.mipMapBias = mipMapBias;
            }
            tex.filterMode = FilterMode.Trilinear;
            tex.Apply(mips, markNonReadable);

            return tex;
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
            return null;
        }
    }
    public static Texture2D LoadTexture2DByPath(string filePath,bool markNonReadable =true)
    {
        try
        {
            TextureFormat format = TextureFormat.RGB24;
            FileInfo info = new FileInfo(filePath);
            if (info.Extension.ToLower() == ".png") { format = TextureFormat.RGBA32; }

            Texture2D tex = new Texture2D(1, 1, format, false);
            // Unlike LoadSpritByPath, readability is dropped through Apply, after Trilinear
            // filtering is set, rather than through LoadImage.
            tex.LoadImage(File.ReadAllBytes(filePath));
            tex.filterMode = FilterMode.Trilinear;
            tex.Apply(false, markNonReadable);
            return tex;

        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
            return null;
        }
    }
    public static Sprite LoadSpritByPath(string filePath, int width, int height, bool markNonReadable = true)
    {
        try
        {
            TextureFormat format = TextureFormat.RGB24;
            FileInfo info = new FileInfo(filePath);
            if (info.Extension.ToLower() == ".png") { format = TextureFormat.RGBA32; }
            byte[] data = File.ReadAllBytes(filePath);

            Texture2D tex = new Texture2D(1, 1, format, false);
            // Decoded without markNonReadable so the source stays readable; GetPixelBilinear in
            // ZoomTextureByTexture needs readable pixels.
            tex.LoadImage(data);
            tex.Apply();
            Texture2D Source = tex;
            // The result is exactly width x height and ignores the image's aspect ratio.
            tex = ZoomTextureByTexture(tex, width, height, false, markNonReadable);
            UnityEngine.Object.Destroy(Source); //解码出来的原图不再用
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
            return null;
        }
    }
    public static Sprite LoadSpritSelfZoomByPath(string filePath, int width, int height, bool markNonReadable = true, bool KeepProportion = true, bool Enlarge = false)
    {
        try
        {
            float scale = ScreenScale();
            // The requested box is first scaled by screen width: on a 2048-wide screen the scale
            // is 2, and 200x100 becomes 400x200.
            width = Mathf.FloorToInt(width * scale);
            height = Mathf.FloorToInt(height * scale);
            TextureFormat format = TextureFormat.RGB24;
            FileInfo info = new FileInfo(filePath);
            if (info.Extension.ToLower() == ".png") { format = TextureFormat.RGBA32; }
            byte[] data = File.ReadAllBytes(filePath);

            Texture2D tex = new Texture2D(1, 1, format, false);
            tex.LoadImage(data);
            tex.Apply();
            if (KeepProportion)
            {
                // Fits the image inside the box and keeps its aspect, because the larger ratio
                // wins. Example: an 800x400 image in a 400x400 box gives ScaleH 1, ScaleW 2, scale
                // 2, and so 400x200.
                float ScaleH = (float)tex.height / (float)height;
                float ScaleW = (float)tex.width / (float)width;
                scale = Mathf.Max(ScaleH, ScaleW);
                width = Mathf.FloorToInt(tex.width / scale);
                height = Mathf.FloorToInt(tex.height / scale);
            }
            Texture2D Source = tex;
            // Shrinks only when both sides are smaller than the image, and enlarges only when
            // Enlarge is set and either side is larger. An exact match, or one side equal while
            // the other is smaller, keeps the decoded image as is.
            if (width < tex.width && height < tex.height)
            { tex = ZoomTextureByTexture(tex, width, height, false, markNonReadable); }
            else if (width > tex.width || height > tex.height)
            {
                if (Enlarge == true)
                {
                    tex = ZoomTextureByTexture(tex, width, height, false, markNonReadable);
                }
            }
            // The decoded image is destroyed only when a resized copy replaced it, because
            // otherwise it backs the returned sprite.
            if (tex != Source) UnityEngine.Object.Destroy(Source); //缩放过的, 原图不再用
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
            return null;
        }
    }
    /// <summary>
    /// Same sizing rules, applied to a caller's texture, which is never destroyed here; when no
    /// resize happens, that texture backs the returned sprite itself.
    /// </summary>
    public static Sprite LoadSpritSelfZoomByPath(Texture2D Tex, int width, int height, bool markNonReadable = true, bool KeepProportion = true, bool Enlarge = false)
    {
        try
        {
            float scale = ScreenScale();
            width = Mathf.FloorToInt(width * scale);
            height = Mathf.FloorToInt(height * scale);
            if (KeepProportion)
            {
                float ScaleH = (float)Tex.height / (float)height;
                float ScaleW = (float)Tex.width / (float)width;
                scale = Mathf.Max(ScaleH, ScaleW);
                width = Mathf.FloorToInt(Tex.width / scale);
                height = Mathf.FloorToInt(Tex.height / scale);
            }
            if (width < Tex.width && height < Tex.height)
            { Tex = ZoomTextureByTexture(Tex, width, height, false, markNonReadable); }
            else if (width > Tex.width || height > Tex.height)
            {
                if (Enlarge == true)
                {
                    Tex = ZoomTextureByTexture(Tex, width, height, false, markNonReadable);
                }
            }
            return Sprite.Create(Tex, new Rect(0, 0, Tex.width, Tex.height), new Vector2(0, 0));
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
            return null;
        }
    }
    public static Sprite CreatSprite(Texture2D tex)
    {
        // Null input returns null instead of throwing.
        if (tex == null) { return null; }
        return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
    }
    public static Texture2D ApplyTextureByTexture(Texture2D tex)
    {
        tex.filterMode = FilterMode.Trilinear;
        // Modifies the passed texture in place and returns the same instance.
        tex.anisoLevel = 16;
        return tex;
    }

    public static Texture2D ApplyTextureOfMips(Texture2D tex)
    {
        int width = tex.width;
        int height = tex.height;
        // A new texture is built because the mipmap flag is fixed at construction; pixels are
        // copied from the source, which must be readable.
        Texture2D texture = new Texture2D(width, height, tex.format, true);
        texture.name = tex.name;
        texture.anisoLevel = 16;
        texture.filterMode = FilterMode.Trilinear;
        texture.mipMapBias = -1;
        UnityEngine.Color[] colors = tex.GetPixels(0, 0, width, height);
        texture.SetPixels(colors);
        // Apply with defaults uploads the pixels and regenerates the mip chain from level 0.
        texture.Apply();
        return texture;
    }

    /// <summary>
    /// Makes a new texture in the source's format and samples each output pixel bilinearly at u =
    /// n/width, v = i/height; for width 4, u runs 0, 0.25, 0.5, 0.75. The source is left untouched
    /// and must be readable.
    /// </summary>
    public static Texture2D ZoomTextureByTexture(Texture2D tex, int width, int height, bool Mips = false, bool markNonReadable = true)
    {
        Texture2D outTexture = new Texture2D(width, height, tex.format, Mips);
        for (int i = 0; i < outTexture.height; i++)
        {
            for (int n = 0; n < outTexture.width; n++)
            {
                UnityEngine.Color col = tex.GetPixelBilinear((float)n / outTexture.width, (float)i / outTexture.height);
                outTexture.SetPixel(n, i, col);
            }
        }
        // Apply uploads the pixels and builds mip levels when Mips is true; markNonReadable then
        // drops the CPU copy.
        outTexture.Apply(Mips, markNonReadable);
        outTexture.name = tex.name;
        return outTexture;
    }
    /// <summary>
    /// 整体缩放到适合详情图的大小
    /// </summary>
    public static Texture2D ZoomPinHuaTexture(Texture2D Tex)
    {
        // Example: a 1000x600 image on an 800-wide screen uses 0.5 and becomes 500x300, with mips
        // and still readable; above 1024 wide it is copied at full size.
        int width = Mathf.FloorToInt(Tex.width * PinhuaScale());
        int height = Mathf.FloorToInt(Tex.height * PinhuaScale());

        return ZoomTextureByTexture(Tex, width, height, true, false);
    }
    public static float ScreenScale()
    {
        // Screen width over 1024, so a 1536-wide screen gives 1.5.
        return (float)Screen.width / 1024;
    }
    public static float PinhuaScale()
    {
        float scale = (float)Screen.width / 1024;
        // Screens up to 1024 wide (ratio <= 1) get half size, and wider ones get 1.
        if (scale <= 1)
        {
            return 0.5f;
        }
        return 1f;

    }
    public static float IrregularScale()
    {
        float scale = (float)Screen.width / 1024;
        // Gives 2 on screens up to 1024 wide and 1.5 on wider ones.
        if (scale <= 1)
        {
            return 2;
        }
        return 1.5f;
    }
}
