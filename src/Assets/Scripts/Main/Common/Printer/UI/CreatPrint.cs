/*
 * Builds a square white card texture with a QR code of a URL near its top, for share cards and
 * product labels, and hands it to a callback a frame later. The three public methods build the
 * text lines and pass them to Creat. Creat makes a temporary GameObject that holds the URL, lines
 * and callback. Unity then calls Start on it, which runs the coroutine that draws the card, passes
 * it on and destroys the object. The text lines are not drawn on the card; they are joined into
 * the texture's name.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

/// <summary>
/// 生成分享卡片和打印标签：上面是地址的二维码，下面是文字行（场景编号、品牌、风格类型，或产品编号、规格、价格），
/// 做好后异步回调。
/// 替身引擎不绘制文字：卡片只画二维码，文字行的位置留白，文字记在贴图名上。
/// </summary>
public class CreatPrint : MonoBehaviour
{
    /// <summary>
    /// 卡片边长（正方形，打印时缩放到384×384）
    /// </summary>
    public const int Size = 512;
    /// <summary>
    /// 二维码上方的留白
    /// </summary>
    public const int Top = 40;

    private string Url;
    private string[] Lines;
    private UnityAction<Texture2D> CallBack;

    #region 卡片
    /// <summary>
    /// 场景二维码卡片
    /// </summary>
    public static void CreatSceneShare(string url, string sceneNumber, string style, string type, UnityAction<Texture2D> callback)
    {
        Creat(url, new string[] { UserDataHelper.Brand_Name, "场景编号：" + sceneNumber, style + "  " + type }, callback);
    }

    /// <summary>
    /// VR分享卡片
    /// </summary>
    public static void CreatVRShare(string url, string id, string sceneNumber, string brandName, string style, string type, UnityAction<Texture2D> callback)
    {
        Creat(url, new string[] { brandName, "VR编号：" + id + "  场景编号：" + sceneNumber, style + "  " + type }, callback);
    }

    /// <summary>
    /// 产品标签
    /// </summary>
    public static void CreatProduct(string url, string number, string brand, string size, string price, UnityAction<Texture2D> callback)
    {
        Creat(url, new string[] { brand, "编号：" + number, "规格：" + size, "价格：￥" + price }, callback);
    }

    private static void Creat(string url, string[] lines, UnityAction<Texture2D> callback)
    {
        // The fields are filled right after AddComponent and before Start runs, so the coroutine
        // sees them.
        CreatPrint Temp = new GameObject("CreatPrint").AddComponent<CreatPrint>();
        Temp.Url = url;
        Temp.Lines = lines;
        Temp.CallBack = callback;
    }
    #endregion

    void Start()
    {
        StartCoroutine(ICreat());
    }

    IEnumerator ICreat()
    {
        // The card is only generated once the current frame has finished rendering.
        yield return new WaitForEndOfFrame();
        Texture2D QR = QRTool.CreatQRTextureForString(Url, false);

        //白底
        Color32[] Pixels = new Color32[Size * Size];
        for (int i = 0; i < Pixels.Length; i++)
        {
            Pixels[i] = new Color32(255, 255, 255, 255);
        }
        //二维码居中放在上面（贴图第0行在最下面）
        Color32[] QRPixels = QR.GetPixels32();
        // Texture row 0 is the bottom, so Y = 512 - 40 - height puts the QR's top edge 40 pixels
        // below the card's top. A 256-pixel QR gives X = 128 and Y = 216. The QR has to fit inside
        // 512 by 472 for these indices to stay in the array.
        int X = (Size - QR.width) / 2;
        int Y = Size - Top - QR.height;
        for (int y = 0; y < QR.height; y++)
        {
            for (int x = 0; x < QR.width; x++)
            {
                Pixels[(Y + y) * Size + X + x] = QRPixels[y * QR.width + x];
            }
        }
        Destroy(QR);
        //二维码下面 Y 高的区域是文字行的位置，替身不画文字，留白

        Texture2D Tex = new Texture2D(Size, Size, TextureFormat.RGB24, false);
        // The lines joined with spaces are the only record of the card's text.
        Tex.name = string.Join(" ", Lines);
        Tex.SetPixels32(Pixels);
        Tex.filterMode = FilterMode.Point;
        Tex.Apply();
        CallBack(Tex);
        // The callback keeps the texture; only the helper object is removed.
        Destroy(gameObject);
    }
}
