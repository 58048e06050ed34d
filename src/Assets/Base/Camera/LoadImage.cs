/*
 * Loads a test JPEG either through WWW from a file URL or directly with File.ReadAllBytes, and
 * logs how long each path took, measured with realtimeSinceStartup. wwwload and IOLoad start the
 * same coroutine with a flag that picks the path. ShowImage decides whether the loaded texture is
 * put on Image1 or Image2, or whether the file is only read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;

public class LoadImage : MonoBehaviour
{
    public RawImage Image1;
    public RawImage Image2;

    public bool ShowImage = true;

    void Start()
    {
        
    }

    public void wwwload()
    {
        StartCoroutine(ILoad(true));
    }

    private  IEnumerator ILoad(bool isWWW)
    {
        float StartTime = Time.realtimeSinceStartup;
        if (isWWW)
        {
            WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL("C:/Users/user-01/Desktop/ceshi.jpg"));
            yield return LoadTexture;

            if(ShowImage)
                Image1.texture = LoadTexture.textureNonReadable;
            LoadTexture = null;

            // With the WWW reference dropped, its assets can be reclaimed by this unload before
            // the time is logged.
            Resources.UnloadUnusedAssets();
            Debug.Log("WWW用时：" + (Time.realtimeSinceStartup - StartTime).ToString());
        }
        else
        {
            if(ShowImage)
                Image2.texture =  LoadTexture2DByPath(Application.dataPath + "/Ceshi/ceshi.jpg", false);    
            else
            {
                byte[] bytes = File.ReadAllBytes(Application.dataPath + "/Ceshi/ceshi.jpg");
            }
            
            Debug.Log("IO用时：" + (Time.realtimeSinceStartup - StartTime).ToString());
        }
    }

    /// <summary>
    /// LoadImage replaces the 1x1 placeholder size with the image's own size. With markNonReadable
    /// true, Apply frees the CPU copy of the pixels. Any exception is logged and null is returned.
    /// </summary>
    public Texture2D LoadTexture2DByPath(string filePath, bool markNonReadable = true)
    {
        try
        {
            TextureFormat texFormat = TextureFormat.RGB24;
            Texture2D tex = new Texture2D(1, 1, texFormat, false);
            tex.LoadImage(File.ReadAllBytes(filePath));

            tex.Apply(false, markNonReadable);
            return tex;
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message);
            return null;
        }
    }

    public void IOLoad()
    {
        StartCoroutine(ILoad(false));
    }

}
