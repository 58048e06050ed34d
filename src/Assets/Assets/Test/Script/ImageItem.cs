/*
 * Lazily loads a list cell's image from ImagePath. Setting IsLoadImage to true starts a coroutine
 * download only when the cell has no sprite yet. Setting it to false stops any download in flight
 * and drops the sprite, so a later true loads it again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
///     列表格子的图片: 滚到可见时(IsLoadImage)才加载 ImagePath, 移出时释放
/// </summary>
public class ImageItem : MonoBehaviour
{
    /// <summary>
    ///     显示图片的对象
    /// </summary>
    public Image ImageBase;

    private string Path = string.Empty;

    public string ImagePath
    {
        set { Path = value; }
    }

    public bool IsLoadImage
    {
        set
        {
            if (value)
            {
                // Once a sprite is present, or when no path has been set, setting true again does
                // nothing.
                if (ImageBase.sprite == null && Path != string.Empty)
                {
                    StartCoroutine(LoadImage());
                }
            }
            else
            {
                // The download is stopped first so that a load still in flight cannot assign a
                // sprite after it has been cleared.
                StopAllCoroutines();
                ImageBase.sprite = null;
            }
        }
    }

    IEnumerator LoadImage()
    {
        WWW LoadTexture = new WWW(Path);
        yield return LoadTexture;
        // On an error the sprite stays null, so the next true tries again.
        if (string.IsNullOrEmpty(LoadTexture.error))
        {
            ImageBase.sprite = ImageTool.CreatSprite(LoadTexture.texture);
        }
    }
}
