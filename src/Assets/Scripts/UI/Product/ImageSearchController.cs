/*
 * Opens a picture search window. The camera and album buttons fetch a picture through ImageViewer
 * and hand it to Search. Search shrinks the picture and posts it as a JPEG with a=imagesearch and
 * the brand id. When the request finishes, the window is closed and the callback gets the server's
 * text, or "-1*" followed by the error.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
///     图片检索: 拍照或从相册选一张瓷砖的图片, 上传到服务器和本品牌的产品图比较(a=imagesearch).
///     回调服务器的结果: "1*产品ID-相似度$产品ID-相似度..." 或 "-1*错误信息"
/// </summary>
public class ImageSearchController : MonoBehaviour
{
    /// <summary>
    ///     上传图片的最大边长
    /// </summary>
    private const int MaxSize = 512;

    private UnityAction<string> CallBack;

    public static void Show(UnityAction<string> callback)
    {
        GameObject ob = Instantiate(Resources.Load("ImageSearchCanvas")) as GameObject;
        ob.name = "ImageSearchCanvas";
        ob.GetComponent<ImageSearchController>().CallBack = callback;
    }

    #region 按钮
    public void Camera_Click()
    {
        ImageViewer.GetImageForCamera(Search);
    }

    public void Photo_Click(GameObject Btn)
    {
        ImageViewer.GetImageForPhoto(Search, Btn);
    }

    public void Close()
    {
        Destroy(gameObject);
    }
    #endregion

    /// <summary>
    ///     缩小图片后上传检索
    /// </summary>
    private void Search(Texture2D Tex)
    {
        if (Tex == null)
        {
            UguiNoticeBox.Show("没有获取到图片");
            return;
        }
        // Scale is never below 1, so small pictures are not enlarged. A 2048x1536 picture gives 4
        // and becomes 512x384, while a 300x200 picture keeps its size.
        float Scale = Mathf.Max(1f, Mathf.Max(Tex.width, Tex.height) / (float)MaxSize);
        Texture2D SearchTex = ImageTool.ZoomTextureByTexture(Tex, Mathf.FloorToInt(Tex.width / Scale), Mathf.FloorToInt(Tex.height / Scale), false, false);

        WWWForm form = new WWWForm();
        form.AddField("a", "imagesearch");
        form.AddField("brandid", UserDataHelper.Brand);
        form.AddBinaryData("image", SearchTex.EncodeToJPG(90), "search.jpg", "image/jpeg");
        // The JPEG bytes are already in the form, so the shrunk texture can be destroyed before
        // sending.
        Destroy(SearchTex);
        WWW w = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("图片检索中...", w, (WWW WWWResult) =>
        {
            UguiWaitingBox.Close();
            // The window is destroyed before the callback in both branches.
            Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                CallBack(WWWResult.text);
            }
            else
            {
                CallBack("-1*" + WWWResult.error);
            }
        });
    }
}
