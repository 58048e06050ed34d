/*
 * Crop dialog. Show instantiates TransFormCanvas, puts the source into Photo sized to cover Frame,
 * and stores the callback. Dragging, the zoom buttons and the 90-degree rotations only change
 * Photo's RectTransform. Ok_Click maps every pixel of the frame back into the source to build a
 * new texture and passes it to the callback. Canel_Click closes the window without calling back.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// 图片变换框：在取景框中移动、缩放、旋转图片，确定后按取景框裁出新图片（保持原图分辨率）
/// </summary>
public class TransFormController : MonoBehaviour, IDragHandler
{
    public RectTransform Frame;     //取景框
    public RawImage Photo;          //框中的图片

    private Texture2D Source;       //原图
    private UnityAction<Texture2D> CallBack;
    private float BaseScale;        //图片铺满取景框时的缩放
    private float Scale = 1f;       //用户缩放
    private float Angle;            //旋转角度

    /// <summary>
    /// 打开变换框，确定时回调裁好的图片，取消不回调
    /// </summary>
    public static void Show(Texture2D src, UnityAction<Texture2D> onDone)
    {
        GameObject ob = (GameObject)Instantiate(Resources.Load("TransFormCanvas"));
        ob.name = "TransFormCanvas";
        TransFormController tf = ob.GetComponent<TransFormController>();
        tf.Source = src;
        tf.CallBack = onDone;
        tf.Photo.texture = src;
        // The larger ratio makes the image cover the frame. A 400x300 frame and an 800x800 source
        // give max(0.5, 0.375) = 0.5, so the photo is 400x400.
        tf.BaseScale = Mathf.Max(tf.Frame.rect.width / src.width, tf.Frame.rect.height / src.height);
        tf.Photo.rectTransform.sizeDelta = new Vector2(src.width * tf.BaseScale, src.height * tf.BaseScale);
    }

    #region 变换
    //拖动移动图片
    public void OnDrag(PointerEventData eventData)
    {
        Photo.rectTransform.anchoredPosition += eventData.delta;
    }

    //放大
    public void Enlarge()
    {
        // Zoom moves in steps of 0.25 and stays between 0.5 and 3.
        Scale = Mathf.Min(Scale + 0.25f, 3f);
        Photo.rectTransform.localScale = new Vector3(Scale, Scale, 1);
    }

    //缩小
    public void Narrow()
    {
        Scale = Mathf.Max(Scale - 0.25f, 0.5f);
        Photo.rectTransform.localScale = new Vector3(Scale, Scale, 1);
    }

    //旋转90度
    public void RotationImage(Button Btn)
    {
        switch (Btn.name)
        {
            case "LeftRotation":
                // Left adds 90 and right adds 270, which is minus 90 modulo 360, so Angle stays
                // one of 0, 90, 180 or 270. Any other button name leaves it unchanged.
                Angle = (Angle + 90f) % 360f;
                break;
            case "RightRotation":
                Angle = (Angle + 270f) % 360f;
                break;
        }
        Photo.rectTransform.localEulerAngles = new Vector3(0, 0, Angle);
    }
    #endregion

    #region 按钮
    public void Ok_Click()
    {
        // The cut happens before Destroy because CutTexture reads Frame, Photo and Source.
        Texture2D result = CutTexture();
        Destroy(gameObject);
        CallBack(result);
    }

    public void Canel_Click()
    {
        Destroy(gameObject);
    }
    #endregion

    /// <summary>
    /// 按取景框裁图：框内每个像素反算回原图（框外部分为白色）
    /// </summary>
    Texture2D CutTexture()
    {
        Vector2 size = Frame.rect.size;
        float s = BaseScale * Scale;    //原图一个像素在框中的大小
        // s is the size of one source pixel inside the frame, so the output keeps the source
        // resolution. A 400-wide frame with s = 0.5 gives w = 800, and with s = 1 gives w = 400.
        int w = Mathf.RoundToInt(size.x / s), h = Mathf.RoundToInt(size.y / s);
        Vector2 o = Photo.rectTransform.anchoredPosition;
        float cos = Mathf.Cos(-Angle * Mathf.Deg2Rad), sin = Mathf.Sin(-Angle * Mathf.Deg2Rad);
        Color[] src = Source.GetPixels();
        Color[] dst = new Color[w * h];
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                // This is the centre of output pixel (x, y) measured from the frame centre, minus
                // the photo's drag offset.
                float px = (x + 0.5f) * size.x / w - size.x / 2f - o.x, py = (y + 0.5f) * size.y / h - size.y / 2f - o.y;
                // Rotating by -Angle undoes the photo's rotation. Dividing by s converts to source
                // pixels, and adding half the source size moves the origin to the source's corner.
                int sx = Mathf.FloorToInt((px * cos - py * sin) / s + Source.width / 2f);
                int sy = Mathf.FloorToInt((px * sin + py * cos) / s + Source.height / 2f);
                dst[y * w + x] = sx >= 0 && sy >= 0 && sx < Source.width && sy < Source.height ? src[sy * Source.width + sx] : Color.white;
            }
        }
        Texture2D tex = new Texture2D(w, h, TextureFormat.RGB24, false);
        tex.SetPixels(dst);
        tex.Apply();
        return tex;
    }
}
