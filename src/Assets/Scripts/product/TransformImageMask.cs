/*
 * Straightens a perspective photo. SetOriginalImage shows the texture with its longer side at
 * ShowSize and puts the four handles on its corners. Dragging a handle moves it, clamped inside
 * the image. On end-drag, TransformImage maps the handle positions to source pixels and solves a
 * projective map from the unit square to that quadrilateral. It then resamples bilinearly into a
 * new texture, which is displayed and becomes the source for the next straightening. The texture
 * passed in is kept; intermediate results are destroyed when they are replaced.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     图片变换遮罩(透视): 原图按比例显示在 OriginalImage 上, 四个角点开始在图片的四个角.
///     把角点拖到照片里瓷砖的角上, 松开后四个角点围住的部分被拉正成矩形, 成为新的 OriginalImage.texture
/// </summary>
public class TransformImageMask : MonoBehaviour
{
    /// <summary>
    ///     显示图片(变换后的结果也在这里)
    /// </summary>
    public RawImage OriginalImage;

    /// <summary>
    ///     四个角点: 左下, 右下, 右上, 左上; OriginalImage 的子物体, 中心对齐
    /// </summary>
    public ImageMaskHandle[] Points;

    /// <summary>
    ///     图片显示的最大边长
    /// </summary>
    public float ShowSize = 500;

    /// <summary>
    ///     图片最小的边长(像素)
    /// </summary>
    public int MinSize = 100;

    private Texture2D Tex;
    private Texture2D Original;         // 传进来的原图, 不销毁
    private float Scale;                // 显示尺寸 / 像素
    private Vector2 ImageSize;          // 图片的显示尺寸
    private bool KeepSize;

    void Awake()
    {
        foreach (ImageMaskHandle Point in Points)
        {
            // Subscribing in Awake needs Points to be set on the prefab already.
            Point.HandleDrag += MovePoint;
            Point.HandleEndDrag += TransformImage;
        }
    }

    /// <summary>
    ///     设置原图, 太小时返回false; KeepSize: 变换后保持原图的宽高, 否则按角点围住的边长
    /// </summary>
    public bool SetOriginalImage(Texture2D Texture, bool KeepSize)
    {
        if (Texture.width < MinSize || Texture.height < MinSize)
        {
            return false;
        }
        this.KeepSize = KeepSize;
        Original = Texture;
        ShowImage(Texture);
        return true;
    }

    /// <summary>
    ///     显示图片, 角点放回四个角
    /// </summary>
    private void ShowImage(Texture2D Texture)
    {
        Tex = Texture;
        // For example, 1000x800 with ShowSize 500 gives Scale 0.5 and a display size of 500x400.
        Scale = ShowSize / Mathf.Max(Tex.width, Tex.height);
        ImageSize = new Vector2(Tex.width * Scale, Tex.height * Scale);
        OriginalImage.texture = Tex;
        OriginalImage.rectTransform.sizeDelta = ImageSize;
        for (int i = 0; i < Points.Length; i++)
        {
            // Indices map to corners: 0 is (-1,-1), 1 is (1,-1), 2 is (1,1) and 3 is (-1,1),
            // matching the order left-bottom, right-bottom, right-top, left-top. Scaled by half of
            // 500x400, this puts the handles at plus or minus 250 and plus or minus 200.
            Vector2 Corner = new Vector2(i == 1 || i == 2 ? 1 : -1, i >= 2 ? 1 : -1);
            Points[i].GetComponent<RectTransform>().anchoredPosition = Vector2.Scale(Corner, ImageSize / 2);
        }
    }

    private void MovePoint(ImageMaskHandle Point, Vector2 Delta)
    {
        RectTransform Rect = Point.GetComponent<RectTransform>();
        Vector2 Position = Rect.anchoredPosition + Delta;                   // 不能移出图片
        // Clamping to the displayed rectangle keeps every corner on a pixel inside the image.
        Rect.anchoredPosition = new Vector2(Mathf.Clamp(Position.x, -ImageSize.x / 2, ImageSize.x / 2), Mathf.Clamp(Position.y, -ImageSize.y / 2, ImageSize.y / 2));
    }

    /// <summary>
    ///     把角点围住的四边形拉正成矩形
    /// </summary>
    private void TransformImage(ImageMaskHandle Point)
    {
        Vector2[] Corners = new Vector2[4];                                 // 角点在原图上的像素位置
        for (int i = 0; i < 4; i++)
        {
            // Shifting the origin from the centre to the bottom-left and dividing by Scale gives
            // pixels. A handle at (-250,-200) with Scale 0.5 becomes pixel (0,0).
            Corners[i] = (Points[i].GetComponent<RectTransform>().anchoredPosition + ImageSize / 2) / Scale;
        }
        // Without KeepSize, width is the longer of the bottom and top edges and height is the
        // longer of the left and right edges.
        int Width = KeepSize ? Tex.width : Mathf.RoundToInt(Mathf.Max(Vector2.Distance(Corners[0], Corners[1]), Vector2.Distance(Corners[3], Corners[2])));
        int Height = KeepSize ? Tex.height : Mathf.RoundToInt(Mathf.Max(Vector2.Distance(Corners[0], Corners[3]), Vector2.Distance(Corners[1], Corners[2])));
        if (Width < MinSize || Height < MinSize)
        {
            // When the result would be too small, the image stays as it is and only the handles go
            // back to its corners.
            ShowImage(Tex);
            UguiMessageBox.Show("提示", "图片尺寸不满足变换需求");
            return;
        }

        // 单位正方形到四边形的透视变换: x=(a*u+b*v+c)/(g*u+h*v+1), y=(d*u+e*v+f)/(g*u+h*v+1)
        Vector2 P0 = Corners[0], P1 = Corners[1], P2 = Corners[2], P3 = Corners[3];
        float sx = P0.x - P1.x + P2.x - P3.x, sy = P0.y - P1.y + P2.y - P3.y;
        float dx1 = P1.x - P2.x, dx2 = P3.x - P2.x, dy1 = P1.y - P2.y, dy2 = P3.y - P2.y;
        float den = dx1 * dy2 - dx2 * dy1;
        // For a parallelogram, sx and sy are 0, so g = h = 0 and the map is affine: x = c + a*u +
        // b*v.
        float g = (sx * dy2 - dx2 * sy) / den, h = (dx1 * sy - sx * dy1) / den;
        float a = P1.x - P0.x + g * P1.x, b = P3.x - P0.x + h * P3.x, c = P0.x;
        float d = P1.y - P0.y + g * P1.y, e = P3.y - P0.y + h * P3.y, f = P0.y;

        Color[] Colors = new Color[Width * Height];
        for (int y = 0; y < Height; y++)
        {
            for (int x = 0; x < Width; x++)
            {
                // u and v sample pixel centres in 0..1. (0,0) maps to P0, (1,0) to P1, (1,1) to P2
                // and (0,1) to P3.
                float u = (x + 0.5f) / Width, v = (y + 0.5f) / Height;
                float w = g * u + h * v + 1;
                float px = Mathf.Clamp((a * u + b * v + c) / w, 0.5f, Tex.width - 0.5f);          // 不取到图片另一边的像素
                float py = Mathf.Clamp((d * u + e * v + f) / w, 0.5f, Tex.height - 0.5f);
                Colors[y * Width + x] = Tex.GetPixelBilinear(px / Tex.width, py / Tex.height);
            }
        }
        Texture2D NewTex = new Texture2D(Width, Height, TextureFormat.RGB24, false);
        NewTex.SetPixels(Colors);
        NewTex.Apply();
        // Only intermediate results are destroyed; the texture passed to SetOriginalImage is never
        // destroyed.
        if (Tex != Original) Destroy(Tex);
        ShowImage(NewTex);
    }
}
