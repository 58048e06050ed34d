/*
 * Lets the user crop a texture. SetOriginalImage scales the image to fit ShowSize and resets the
 * crop rectangle to cover all of it. Dragging the rectangle's handle moves it within the image,
 * and dragging the corner handle resizes it while its top-left corner stays fixed. GetCutTex
 * converts the rectangle back to pixels and copies that region. Scale and ImageSize are shared by
 * all of these steps, so an image must be set before any drag or cut.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     图片切割遮罩: 原图按比例显示在 OriginalImage 上, 切割框开始是整张图,
///     拖动切割框移动它, 拖动右下角改变大小(左上角不动), GetCutTex 取出框里的图片
/// </summary>
public class CutImageMask : MonoBehaviour
{
    /// <summary>
    ///     显示原图
    /// </summary>
    public RawImage OriginalImage;

    /// <summary>
    ///     切割框, OriginalImage 的子物体, 中心对齐; 上面的 ImageMaskHandle 移动它
    /// </summary>
    public RectTransform CutRect;

    /// <summary>
    ///     切割框右下角, 改变大小
    /// </summary>
    public ImageMaskHandle ScaleHandle;

    /// <summary>
    ///     原图显示的最大边长
    /// </summary>
    public float ShowSize = 500;

    /// <summary>
    ///     切出的图片最小的边长(像素)
    /// </summary>
    public int MinSize = 100;

    private Texture2D Tex;
    private float Scale;                // 显示尺寸 / 像素
    private Vector2 ImageSize;          // 原图的显示尺寸

    void Awake()
    {
        // Moving the rectangle and resizing it come from separate handles.
        CutRect.GetComponent<ImageMaskHandle>().HandleDrag += Move;
        ScaleHandle.HandleDrag += Resize;
    }

    /// <summary>
    ///     设置原图, 图片比最小切割尺寸还小时返回false
    /// </summary>
    public bool SetOriginalImage(Texture2D Texture)
    {
        // Either side below MinSize rejects the image and keeps the previous one.
        if (Texture.width < MinSize || Texture.height < MinSize)
        {
            return false;
        }
        Tex = Texture;
        // For example, a 1000x500 texture with ShowSize 500 gives Scale 0.5 and a display size of
        // 500x250.
        Scale = ShowSize / Mathf.Max(Tex.width, Tex.height);
        ImageSize = new Vector2(Tex.width * Scale, Tex.height * Scale);
        OriginalImage.texture = Tex;
        OriginalImage.rectTransform.sizeDelta = ImageSize;
        CutRect.sizeDelta = ImageSize;
        CutRect.anchoredPosition = Vector2.zero;
        return true;
    }

    /// <summary>
    ///     取出切割框里的图片
    /// </summary>
    public Texture2D GetCutTex()
    {
        // Display units are divided by Scale to get pixels, capped at the texture size so that
        // rounding cannot overshoot.
        int Width = Mathf.Min(Mathf.RoundToInt(CutRect.sizeDelta.x / Scale), Tex.width);
        int Height = Mathf.Min(Mathf.RoundToInt(CutRect.sizeDelta.y / Scale), Tex.height);
        // Positions are measured from the image centre. For example, a 200x100 rectangle at (50,0)
        // on a 500x250 image with Scale 0.5 gives a corner of (400,150).
        Vector2 Corner = (CutRect.anchoredPosition - CutRect.sizeDelta / 2 + ImageSize / 2) / Scale;     // 左下角(像素)
        // Clamping keeps the GetPixels region inside the texture.
        int x = Mathf.Clamp(Mathf.RoundToInt(Corner.x), 0, Tex.width - Width);
        int y = Mathf.Clamp(Mathf.RoundToInt(Corner.y), 0, Tex.height - Height);

        Texture2D CutTex = new Texture2D(Width, Height, TextureFormat.RGB24, false);
        CutTex.SetPixels(Tex.GetPixels(x, y, Width, Height));
        CutTex.Apply();
        return CutTex;
    }

    #region 拖动
    private void Move(ImageMaskHandle Handle, Vector2 Delta)
    {
        Vector2 Position = CutRect.anchoredPosition + Delta;
        float x = (ImageSize.x - CutRect.sizeDelta.x) / 2;                  // 不能移出原图
        float y = (ImageSize.y - CutRect.sizeDelta.y) / 2;
        // The rectangle's centre is clamped so that its edges stay within the image.
        CutRect.anchoredPosition = new Vector2(Mathf.Clamp(Position.x, -x, x), Mathf.Clamp(Position.y, -y, y));
    }

    private void Resize(ImageMaskHandle Handle, Vector2 Delta)
    {
        // The top-left corner is taken before resizing and restored afterwards, so only the
        // bottom-right corner moves.
        Vector2 TopLeft = CutRect.anchoredPosition + new Vector2(-CutRect.sizeDelta.x, CutRect.sizeDelta.y) / 2;
        float Min = MinSize * Scale;
        // The width can shrink to MinSize pixels and grow only to the image's right edge. A
        // downward drag has a negative Delta.y, so it increases the height, up to the image's
        // bottom edge.
        float Width = Mathf.Clamp(CutRect.sizeDelta.x + Delta.x, Min, ImageSize.x / 2 - TopLeft.x);
        float Height = Mathf.Clamp(CutRect.sizeDelta.y - Delta.y, Min, TopLeft.y + ImageSize.y / 2);
        CutRect.sizeDelta = new Vector2(Width, Height);
        CutRect.anchoredPosition = TopLeft + new Vector2(Width, -Height) / 2;
    }
    #endregion
}
