/*
 * Encodes text as a QR code with ZXing and draws it into a 256x256 texture. The code is encoded at
 * one point per module, including the quiet zone. Each texture pixel is then mapped to the module
 * it falls in, so the margin stays exactly Margin modules wide.
 */
using UnityEngine;
using System.Collections.Generic;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using ZXing.QrCode.Internal;

/// <summary>
/// 二维码工具：把字符串生成二维码贴图（ZXing）
/// </summary>
public class QRTool
{
    /// <summary>
    /// 贴图大小
    /// </summary>
    public const int Size = 256;

    /// <summary>
    /// 生成二维码（边距1）
    /// </summary>
    public static Texture2D CreatQRTextureForString(string Text)
    {
        // Uses a default margin of one module.
        return CreatQRTextureForString(Text, 1);
    }

    /// <summary>
    /// 生成二维码，Margin 为四周留白的模块数
    /// </summary>
    public static Texture2D CreatQRTextureForString(string Text, int Margin)
    {
        // A negative margin is treated as zero.
        if (Margin < 0)
        {
            Margin = 0;
        }
        var Hints = new Dictionary<EncodeHintType, object>();
        Hints[EncodeHintType.CHARACTER_SET] = "UTF-8";
        Hints[EncodeHintType.ERROR_CORRECTION] = ErrorCorrectionLevel.M;
        Hints[EncodeHintType.MARGIN] = Margin;
        //按模块生成（每个模块1点），再放大到贴图大小，留白正好是 Margin 个模块
        BitMatrix Matrix = new QRCodeWriter().encode(Text != null ? Text : "", BarcodeFormat.QR_CODE, 0, 0, Hints);
        // With width and height of 0, ZXing returns one point per module, margin included. For
        // example, a 21-module code with margin 1 gives 23.
        int Modules = Matrix.Width;
        int Width = Size;
        int Height = Size;
        Color32 Black = new Color32(0, 0, 0, 255);
        Color32 White = new Color32(255, 255, 255, 255);
        Color32[] Pixels = new Color32[Width * Height];
        for (int y = 0; y < Height; y++)
        {
            //贴图第0行在最下面，矩阵第0行在最上面
            int Row = (Height - 1 - y) * Width;
            // Integer scaling maps pixel rows to modules. With 23 modules, row y=255 maps to
            // 255*23/256 = 22, the last module, and each module covers about 11 pixels.
            int My = y * Modules / Height;
            for (int x = 0; x < Width; x++)
            {
                // The BitMatrix indexer takes the column first and the row second.
                Pixels[Row + x] = Matrix[x * Modules / Width, My] ? Black : White;
            }
        }
        Texture2D Tex = new Texture2D(Width, Height, TextureFormat.RGBA32, false);
        Tex.SetPixels32(Pixels);
        // Point filtering keeps module edges sharp when the texture is scaled.
        Tex.filterMode = FilterMode.Point;
        Tex.Apply();
        return Tex;
    }

    /// <summary>
    /// 生成二维码，HasMargin 为 false 时不留白
    /// </summary>
    public static Texture2D CreatQRTextureForString(string Text, bool HasMargin)
    {
        return CreatQRTextureForString(Text, HasMargin ? 1 : 0);
    }
}
