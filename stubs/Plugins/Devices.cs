// Stand-in for the app's native device plug-ins: the photo album (saving writes into <persistentDataPath>/Album,
// picking returns the image file named by the environment variable ALBUM_IMAGE) and the camera's photo (the image
// file named by CAMERA_IMAGE). Own code, written from the callers in src/.
using System;
using System.IO;
using UnityEngine;

/// <summary>The device's photo album.</summary>
public static class PhotoAlbum
{
    /// <summary>Folder that stands for the album: &lt;persistentDataPath&gt;/Album.</summary>
    public static string Folder { get { return Path.Combine(Application.persistentDataPath, "Album"); } }

    /// <summary>Saves an image file into the album under fileName; false when it can't be written.</summary>
    public static bool SaveImage(byte[] data, string fileName)
    {
        if (data == null || data.Length == 0 || string.IsNullOrEmpty(fileName)) return false;
        try
        {
            string name = Path.GetFileName(fileName);
            if (string.IsNullOrEmpty(name)) return false;
            Directory.CreateDirectory(Folder);
            File.WriteAllBytes(Path.Combine(Folder, name), data);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogWarning("PhotoAlbum.SaveImage: " + e.Message);
            return false;
        }
    }

    /// <summary>The picked photo's bytes: the file named by ALBUM_IMAGE, null when unset or missing (the user cancelled).</summary>
    public static byte[] PickImage() { return FileNamedBy("ALBUM_IMAGE"); }

    /// <summary>The bytes of the file that the environment variable names; null when unset, missing or unreadable.</summary>
    internal static byte[] FileNamedBy(string variable)
    {
        string file = Environment.GetEnvironmentVariable(variable);
        if (string.IsNullOrEmpty(file) || !File.Exists(file)) return null;
        try { return File.ReadAllBytes(file); }
        catch (Exception) { return null; }
    }
}

/// <summary>The device's camera app: the photo it takes.</summary>
public static class DeviceCamera
{
    /// <summary>The photo's bytes: the file named by CAMERA_IMAGE, null when unset or missing (no camera, or cancelled).</summary>
    public static byte[] TakePhoto() { return PhotoAlbum.FileNamedBy("CAMERA_IMAGE"); }
}
