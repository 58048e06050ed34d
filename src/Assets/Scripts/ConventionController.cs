/*
 * Loads a layout template prefab from an asset bundle by name, parents it under the convention
 * camera, and pushes the selected product texture and the current colour into its ConventionMode
 * component. It can then capture that camera's render texture into a Texture2D named after the
 * template and product. ConventionTexture serves as the last capture and is reset to null whenever
 * the template, texture or colour changes. Awake publishes the instance through UserConvention,
 * and Start loads "cg01" as the default template.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConventionController : MonoBehaviour
{    
    /// <summary>
    /// WidthScale and HeightScale are overwritten from the loaded ConventionMode after each
    /// successful load.
    /// </summary>
    public float WidthScale;
    public float HeightScale;
    public Texture2D ConventionTexture;
    /// <summary>
    /// Name of the selected texture last applied to the template, used when naming the captured
    /// texture.
    /// </summary>
    private string ProductName;

    /// <summary>
    /// NonSerialized, so the inspector cannot override the default of true; each load replaces it
    /// with the loaded mode's NoZhuanFeng.
    /// </summary>
    [NonSerialized]
    public bool ModeNoZhuanFeng=true;

    private Color _zhuanfengcolor;
    /// <summary>
    /// Setter only: stores the colour and, if a template is loaded, applies it and drops the old
    /// capture; with no template yet, LoadAssetMode applies the stored colour after the load.
    /// </summary>
    public Color ZhuanFengColor
    {
        set
        {
            _zhuanfengcolor = value;
            if (CvMode != null)
            {
                CvMode.GetComponent<ConventionMode>().SetZhuanfengcolor(_zhuanfengcolor);
                ConventionTexture = null;
            }
        }
    }
    public GameObject CvMode;  
    /// <summary>
    /// Assigned in Awake, so the last instance to awake is the one others reach.
    /// </summary>
    public static ConventionController UserConvention;

    void Awake()
    {
        UserConvention = this;
    }

    // Use this for initialization
    void Start()
    {      
        // The first colour in ZhuanfengColor is stored before the default load so LoadAssetMode
        // can apply it to the new template.
        _zhuanfengcolor = ZFController.Init.ZhuanfengColor[0];
        SetConvention("cg01");
    }

    void OnDestroy()
    {
        ConventionTexture = null;
    }
    public void SetConvention(string name)
    {        
        if (IrregularController.UserIrregular.IrregularTexture != null)
        {
            IrregularController.UserIrregular.IrregularTexture = null;
        }

        if (CvMode != null)
        {
            // Asking for the template already loaded returns without reloading; a different name
            // destroys the old instance and unloads unused assets to free its resources.
            if (CvMode.name != name)
            {
                Destroy(CvMode);
                CvMode = null;
                ConventionTexture = null;
                UnityEngine.Resources.UnloadUnusedAssets();
            }
            else
            {
                return;
            }
        }
        // Cancels any load still in progress so only the latest requested template is
        // instantiated.
        StopAllCoroutines();
        // The bundle file carries the template's name, and LoadAssetMode loads the prefab of that
        // same name from it.
        StartCoroutine(LoadAssetMode(name, GlobalClass.GetAssetBunlde_Path() + "/" + name));
    }

    IEnumerator LoadAssetMode(string realName, string path)
    {
        WWW LoadAsset = new WWW("file://" + GlobalClass.EscapeURL(path));
        yield return LoadAsset;
        if (string.IsNullOrEmpty(LoadAsset.error))
        {
            GameObject go = Instantiate(LoadAsset.assetBundle.LoadAsset(realName)) as GameObject;
            // Unload(false) releases the bundle after instantiation while keeping the instance.
            LoadAsset.assetBundle.Unload(false);
            go.name = realName;
            go.transform.SetParent(PublicModeClass.UserMode.ConventionCamera);
            go.transform.localScale = new Vector3(1f, 1f, 1f);
            // Local position z=5 places the template in front of the convention camera at unit
            // scale.
            go.transform.localPosition = new Vector3(0f, 0f, 5f);
            ModeNoZhuanFeng = go.GetComponent<ConventionMode>().NoZhuanFeng;
            CvMode = go;
            // With no selected texture, the template keeps its own texture and ProductName keeps
            // its previous value.
            if (TextureController.UserTexture.SelectTexture != null)
            {                                
                CvMode.GetComponent<ConventionMode>().SetTexture(TextureController.UserTexture.SelectTexture);
                ProductName = TextureController.UserTexture.SelectTexture.name;
                ConventionTexture = null;
            }
            CvMode.GetComponent<ConventionMode>().SetZhuanfengcolor(_zhuanfengcolor);
            WidthScale = CvMode.GetComponent<ConventionMode>().WidthScale;
            HeightScale = CvMode.GetComponent<ConventionMode>().HeightScale;
            if (realName == "cg03" || realName == "cg04" )
            {
                UguiNoticeBox.Show("这个模版需要两块互为镜像的产品才可以实现效果");
            }
        }
        else
        {
            // On a load error CvMode stays null, so setModeTexture and CreatConventionTexture do
            // nothing.
            UguiMessageBox.Show("提示", "缺少文件，加载失败");
        }
        LoadAsset.Dispose();
    }
   
    /// <summary>
    /// Re-applies the currently selected texture to the loaded template and invalidates the
    /// capture; does nothing without a template.
    /// </summary>
    public void setModeTexture()
    {
        if (CvMode != null)
        {
            CvMode.GetComponent<ConventionMode>().SetTexture(TextureController.UserTexture.SelectTexture);
            ProductName = TextureController.UserTexture.SelectTexture.name;
            ConventionTexture = null;
        }
    }
    /// <summary>
    /// Reads the camera's target texture anew on every call; returns null when no template is
    /// loaded or the camera has no target texture. A ProductName without '@', for example "A1" with
    /// template "cg02", yields the name "常规铺贴@cg02@A1". A name already containing '@' is used
    /// unchanged, and an empty ProductName leaves the default name.
    /// </summary>
    public Texture2D CreatConventionTexture()
    {        
        if (CvMode != null && PublicModeClass.UserMode.ConventionCamera.GetComponent<Camera>().targetTexture != null)
        {
            ConventionTexture = GetRTPixels(PublicModeClass.UserMode.ConventionCamera.GetComponent<Camera>().targetTexture);
            if (!string.IsNullOrEmpty(ProductName))
            {
                if(ProductName.Split('@').Length==1)
                    ConventionTexture.name = "常规铺贴" + "@" + CvMode.name + "@" + ProductName;
                else
                {
                    ConventionTexture.name = ProductName;
                }
            }

            return ConventionTexture;
        }
        return null;
    }
    /// <summary>
    /// Makes rt the active render texture, copies its full area into a new RGB24 texture with
    /// mipmaps, then clears the active target. The negative mip bias picks sharper mip levels, and
    /// Apply uploads the pixels.
    /// </summary>
    Texture2D GetRTPixels(RenderTexture rt)
    {
        RenderTexture.active = rt;
        Texture2D temp = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, true);
        temp.ReadPixels(new Rect(0f, 0f, temp.width, temp.height), 0, 0, true);
        RenderTexture.active = null;
        temp.anisoLevel = 16;
        temp.mipMapBias = -1.5f;
        temp.filterMode = FilterMode.Trilinear;
        temp.Apply();
        return temp;
    }
}
