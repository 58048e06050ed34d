/*
 * Captures what a camera renders into its RenderTexture and returns it as a Texture2D. Creat
 * either creates the camera prefab or, when an instance is already held in Init, reuses it and
 * restarts the capture. The coroutine waits for two frame ends, reads the RenderTexture pixels,
 * passes the texture to the callback and destroys the object, so each request gets exactly one
 * callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;

public class CreateImageView : MonoBehaviour
{
    public static CreateImageView Init;
    public RawImage ShowImage;
    public Text Title;
    private RenderTexture RTexture;

    private UnityAction<Texture2D> CallBack;

    /// <summary>
    /// 截图图片
    /// </summary>
    /// <param name="_Texture">显示图片</param>
    /// <param name="_title">相片标题</param>
    /// <param name="_callback">回调方法</param>
    public static void Creat(Texture2D _Texture , string _title, UnityAction<Texture2D> _callback)
    {
        // A null callback makes the whole call do nothing.
        if (_callback != null)
        {
            if (Init == null)
            {
                GameObject Temp = Instantiate(Resources.Load("CreateImageCamera")) as GameObject;
                Temp.GetComponent<CreateImageView>().ShowImage.texture = _Texture;
                Temp.GetComponent<CreateImageView>().Title.text = _title;
                Temp.GetComponent<CreateImageView>().CallBack = _callback;
            }
            else
            {
                Init.Title.text = _title;
                Init.ShowImage.texture = _Texture;
                Init.CallBack = _callback;
                Init.StopCoroutine("IGetRTexture");
                Init.StartCoroutine("IGetRTexture");
            }
        }
    }

    void Awake()
    {
        // Only the first instance registers itself and caches the target texture; any later
        // instance keeps RTexture null.
        if (Init == null)
        {
            Init = this;
            RTexture = GetComponent<Camera>().targetTexture;
        }
        
    }

    void Start()
    {
        StartCoroutine("IGetRTexture");
    }

    IEnumerator IGetRTexture()
    {
        // Two frame ends pass before the read, so the newly set texture and title have been
        // rendered into the target.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        RenderTexture.active = RTexture;
        Texture2D tex = null;
        int h = RTexture.height;
        int w = RTexture.width;
        tex = new Texture2D(w, h, TextureFormat.RGB24, false);
        // ReadPixels copies from RenderTexture.active, which is why it is set just before and
        // cleared right after.
        tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
        RenderTexture.active = null;
        tex.filterMode = FilterMode.Point;
        tex.Apply();
        CallBack(tex);
        // After the destroy, Unity's null comparison makes Init test as null, so the next Creat
        // creates a fresh prefab.
        Destroy(Init.gameObject);
    }
}
