// Stand-in for ZXing's Unity reader (BarcodeReader over Color32 pixels): hands on to NuGet ZXing.Net. Own code, written from the callers in src/.
using System;
using UnityEngine;

namespace ZXing
{
    /// <summary>Reads barcodes from a camera frame; AutoRotate and Options come from ZXing.Net's reader.</summary>
    public class BarcodeReader : BarcodeReaderGeneric
    {
        /// <summary>pixels as Unity gives them (bottom row first); null when no barcode is found.</summary>
        public Result Decode(Color32[] pixels, int width, int height)
        {
            if (pixels == null) throw new ArgumentNullException(nameof(pixels));
            if (width <= 0 || height <= 0 || pixels.Length < width * height)
                throw new ArgumentException("BarcodeReader.Decode: pixels do not fill " + width + "x" + height);
            var rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0, k = (height - 1 - y) * width * 4; x < width; x++, k += 4)
                {
                    Color32 c = pixels[y * width + x];
                    rgba[k] = c.r; rgba[k + 1] = c.g; rgba[k + 2] = c.b; rgba[k + 3] = c.a;
                }
            return Decode(new RGBLuminanceSource(rgba, width, height, RGBLuminanceSource.BitmapFormat.RGBA32));
        }
    }
}
