/*
 * Opens a full-screen canvas that shows a product or scene image with a caption under it. Open
 * instantiates the ShowProductCanvas prefab and sets the caption. Show either puts a given sprite
 * in place or starts a download that builds a sprite from the loaded texture. Only a downloaded
 * image sets IsLoaded, so Close destroys a texture and sprite only when this view created them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
///     全屏查看产品或场景的大图, 下面是说明文字
/// </summary>
public class uguiShowProduct : MonoBehaviour
{
    public Image ProductImage;
    public Text Caption;
    private bool IsLoaded = false;      // 图片是按地址加载的, 关闭时销毁

    private static uguiShowProduct Open(string Text)
    {
        GameObject Canvas = Instantiate(Resources.Load("ShowProductCanvas")) as GameObject;
        Canvas.name = "ShowProductCanvas";
        uguiShowProduct View = Canvas.GetComponent<uguiShowProduct>();
        View.Caption.text = Text;
        return View;
    }

    /// <summary>
    ///     图片地址(file://或http://)
    /// </summary>
    public static void Show(string ImageUrl, string Text)
    {
        uguiShowProduct View = Open(Text);
        // The coroutine runs on the new view's own component, not on the static caller.
        View.StartCoroutine(View.LoadImage(ImageUrl));
    }

    public static void Show(Sprite Image, string Text)
    {
        Open(Text).ProductImage.sprite = Image;
    }

    IEnumerator LoadImage(string ImageUrl)
    {
        UguiWaitingBox.Show("加载中...");
        WWW LoadTexture = new WWW(ImageUrl);
        yield return LoadTexture;
        UguiWaitingBox.Close();
        // An empty error string means the download succeeded.
        if (string.IsNullOrEmpty(LoadTexture.error))
        {
            ProductImage.sprite = ImageTool.CreatSprite(LoadTexture.texture);
            IsLoaded = true;
        }
        else
        {
            UguiMessageBox.Show("提示", "图片加载失败");
        }
        // The request is disposed on both the success and the failure path.
        LoadTexture.Dispose();
    }

    public void Close()
    {
        if (IsLoaded)
        {
            Destroy(ProductImage.sprite.texture);
            Destroy(ProductImage.sprite);
        }
        Destroy(gameObject);
    }
}
