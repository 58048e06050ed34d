/*
 * Static helpers for photos. SaveImage checks its input and hands JPG bytes to PhotoAlbum under
 * the name Name.jpg. The pick and camera methods decode the returned bytes into a Texture2D and
 * invoke the callback before returning, passing null when nothing could be decoded.
 */
using UnityEngine;
using UnityEngine.Events;
using System.IO;

/// <summary>
/// 相册桥接：把图片保存到相册, 从相册选图, 拍照
/// </summary>
public class ImageViewer
{
    /// <summary>
    /// 保存图片到相册（JPG数据，保存为 Name.jpg）
    /// </summary>
    public static bool SaveImage(byte[] Jpg, string Name)
    {
        // Null or empty data, or a missing name, returns false without calling PhotoAlbum.
        if (Jpg == null || Jpg.Length == 0 || string.IsNullOrEmpty(Name))
        {
            return false;
        }
        return PhotoAlbum.SaveImage(Jpg, Name + ".jpg");
    }

    /// <summary>
    /// 保存图片文件到相册（读取文件，保存为 Name.jpg）
    /// </summary>
    public static bool SaveImage(string ImageFilePath, string Name)
    {
        if (string.IsNullOrEmpty(ImageFilePath) || !File.Exists(ImageFilePath))
        {
            Debug.LogWarning("图片不存在: " + ImageFilePath);
            return false;
        }
        // Any exception from reading the file is logged and turned into false, so callers only
        // ever get a bool.
        try
        {
            return SaveImage(File.ReadAllBytes(ImageFilePath), Name);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("读取图片失败: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// 从相册选一张图片, 取消或失败时回调null; Anchor是点的按钮(iPad弹出框的位置)
    /// </summary>
    public static void GetImageForPhoto(UnityAction<Texture2D> CallBack, GameObject Anchor)
    {
        // The callback runs synchronously, inside this call.
        CallBack(ToTexture(PhotoAlbum.PickImage()));
    }

    /// <summary>
    /// 拍一张照片, 取消或失败时回调null
    /// </summary>
    public static void GetImageForCamera(UnityAction<Texture2D> CallBack)
    {
        CallBack(ToTexture(DeviceCamera.TakePhoto()));
    }

    private static Texture2D ToTexture(byte[] Data)
    {
        // The 2x2 texture is a placeholder that LoadImage resizes to the decoded image. It returns
        // null when the data is null or cannot be decoded.
        Texture2D Tex = new Texture2D(2, 2);
        return Data != null && Tex.LoadImage(Data) ? Tex : null;
    }
}
