/*
 * Unit tests of ImageTool's resizing that need neither server nor app start: WritePng makes a PNG
 * whose left half is red and right half blue, and the tests check the sizes and sampled pixels of
 * the results. The assembly attribute turns off xUnit's parallel running for the whole assembly,
 * so the AppTest tests, which share scene objects, static fields and environment variables, run
 * one at a time.
 */
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ImageToolTests
{
    /// <summary>A PNG, left half red and right half blue, written where the app would read it.</summary>
    static string WritePng(int w, int h)
    {
        var tex = new Texture2D(w, h);
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++) tex.SetPixel(x, y, x < w / 2 ? Color.red : Color.blue);
        // The file name depends only on the size, so each run overwrites the same file.
        var path = Path.Combine(Path.GetTempPath(), "imagetool-" + w + "x" + h + ".png");
        File.WriteAllBytes(path, tex.EncodeToPNG());
        return path;
    }

    [Fact]
    public void SelfZoomKeepsProportionAndPixels()
    {
        // A 400 by 200 picture in a 100 by 100 box keeps its 2:1 ratio and becomes 100 by 50.
        var sprite = ImageTool.LoadSpritSelfZoomByPath(WritePng(400, 200), 100, 100);
        Assert.Equal(100, sprite.texture.width);
        Assert.Equal(50, sprite.texture.height);
        // Columns 10 and 90 are well inside each half, away from the edge where the colours blend.
        Assert.Equal(Color.red, sprite.texture.GetPixel(10, 25));
        Assert.Equal(Color.blue, sprite.texture.GetPixel(90, 25));
    }

    [Fact]
    public void SmallImageIsEnlargedOnlyWhenAsked()
    {
        var path = WritePng(40, 20);
        // A 40 by 20 picture already fits the box, so it stays the same unless the three flags are
        // true.
        var kept = ImageTool.LoadSpritSelfZoomByPath(path, 100, 100);
        Assert.Equal(new Vector2(40, 20), new Vector2(kept.texture.width, kept.texture.height));
        var enlarged = ImageTool.LoadSpritSelfZoomByPath(path, 100, 100, true, true, true);
        Assert.Equal(new Vector2(100, 50), new Vector2(enlarged.texture.width, enlarged.texture.height));
    }

    [Fact]
    public void ZoomSamplesBilinearly()
    {
        var tex = new Texture2D(2, 1);
        tex.SetPixel(0, 0, Color.black);
        tex.SetPixel(1, 0, Color.white);
        // Doubling the width of a black-and-white pair exposes how each new pixel is sampled.
        var zoomed = ImageTool.ZoomTextureByTexture(tex, 4, 1);
        Assert.Equal(4, zoomed.width);
        // 取样点 u = 0, .25, .5, .75; 新贴图默认 Repeat, 所以 u = 0 处黑白相混
        Assert.Equal(0.5f, zoomed.GetPixel(0, 0).r, 2);
        Assert.Equal(Color.black, zoomed.GetPixel(1, 0));
        Assert.Equal(0.5f, zoomed.GetPixel(2, 0).r, 2);
        Assert.Equal(1f, zoomed.GetPixel(3, 0).r, 2);
    }
}
