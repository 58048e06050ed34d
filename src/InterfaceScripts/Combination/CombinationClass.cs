/*
 * Runs a tile-combination editor that loads a model from an asset bundle, shows it through camera
 * render textures and lets the user swap the textures on its material slots. LoadCombinationMode
 * parents the model (or, in zjbdx mode, a corner model and a strip model) under cameras on
 * PublicModeClass.UserMode. It builds one toggle in ButtonList per "Unlit/Texture" material, named
 * by that material's index. ChangeTexture, RandomTexture and ILoadProduct parse those button names
 * back into slot indexes, so the name is the link between a button and a material. The save
 * coroutines read the render textures back into JPG files and pass the result on to other UI
 * controllers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// 组合的操作类
/// </summary>
public class CombinationClass:MonoBehaviour
{
    /// <summary>
    /// 铺贴组合生成的组合模型
    /// </summary>
    public GameObject CombinationHuapianMode;
    /// <summary>
    /// 转角组合生成的组合模型
    /// </summary>
    [System.NonSerialized]
    public GameObject CombinationZhuanjiaoMode;
    /// <summary>
    /// 波导线/防撞组合生成的组合模型
    /// </summary>
    [System.NonSerialized]
    public GameObject CombinationBodaxianMode;
    /// <summary>
    /// 是否更换了贴图
    /// </summary>
    [System.NonSerialized]
    public bool IsChangeTexture = false;


    /// <summary>
    /// 选中的按钮贴图
    /// </summary>
    [System.NonSerialized]
    public GameObject SelectTexture;


    public Canvas CanvasObject;


  
    /// <summary>
    /// RawImage that displays CombinationCamera's render texture in huapian mode; hidden until a
    /// model loads successfully.
    /// </summary>
    public RectTransform ComBinationObject;

    /// <summary>
    /// RawImage bound in Start to ZhuanjiaoCamera's render texture.
    /// </summary>
    public RectTransform ZhuanjiaoObject;

    /// <summary>
    /// RawImage bound in Start to BodaxianCamera's render texture.
    /// </summary>
    public RectTransform BodaxianObject;

    /// <summary>
    /// Panel shown only after a zjbdx load succeeds and hidden on every other load or clear.
    /// </summary>
    public RectTransform ZjBaxPanelObject;
    /// <summary>
    /// 板块按钮的Toggle组
    /// </summary>
    public RectTransform ButtonList;

    /// <summary>
    /// Chooses the branch taken by loading, texture change, random shuffle, product loading and
    /// saving.
    /// </summary>
    public CombinationType Type;

    /// <summary>
    /// Name of the model last requested. CreatCombinationMode skips a request with the same name,
    /// and only ClearCombination resets it to empty.
    /// </summary>
    string ModeName = string.Empty;
    /// <summary>
    /// 是否改变了贴图
    /// </summary>
    public bool IsChangedTexture;

    /// <summary>
    /// Set in Awake to the running instance so other classes can reach this component without a
    /// reference.
    /// </summary>
    public static CombinationClass CmbObject;

    #region 初始化
    void Awake()
    {
        // If several instances exist, the last one to wake wins.
        CmbObject = this;
    }
    void Start()
    {
        // These two camera textures are bound once here. CombinationCamera's texture is bound on
        // each huapian load instead, because LoadCombinationMode may replace it.
        ZhuanjiaoObject.GetComponent<RawImage>().texture = PublicModeClass.UserMode.ZhuanjiaoCamera.GetComponent<Camera>().targetTexture;
        BodaxianObject.GetComponent<RawImage>().texture = PublicModeClass.UserMode.BodaxianCamera.GetComponent<Camera>().targetTexture;
        // Both display panels start hidden and are shown by LoadCombinationMode only after a
        // successful load.
        ZjBaxPanelObject.gameObject.SetActive(false);
        ComBinationObject.gameObject.SetActive(false);
    }
    void OnDestroy()
    {
        // Drops the RawImage references to the camera render textures when this component goes
        // away.
        ZhuanjiaoObject.GetComponent<RawImage>().texture = null;
        BodaxianObject.GetComponent<RawImage>().texture = null;
        ComBinationObject.GetComponent<RawImage>().texture = null;
    }
    #endregion

    /// <summary>
    /// 加载组合模型
    /// </summary>
    /// <param name="name">模型名称</param>
    #region 生成组合模型
    public void CreatCombinationMode(string name)
    {
        // Calling twice with the same name loads once. A failed load still leaves ModeName set, so
        // retrying that name does nothing until ClearCombination runs.
        if (name != ModeName)
        {
            // Clearing must come before the assignment, because ClearCombination resets ModeName
            // to empty.
            ClearCombination();
            ModeName = name;
            // Loading runs as a coroutine, so the model and buttons appear only after the bundle
            // read completes.
            StartCoroutine(LoadCombinationMode(name));
        }
    }
    private IEnumerator LoadCombinationMode(string name)
    {
        // Declared outside the switch so the Dispose after it covers both branches. It stays null
        // if Type matches neither case.
        WWW LoadAsset=null;
       switch(Type)
        {
            case CombinationType.huapian:
                // IsChangedTexture is reset so that saving writes a file only if a texture is
                // changed after this load.
                ZjBaxPanelObject.gameObject.SetActive(false);
                IsChangedTexture = false;
                LoadAsset= new WWW(@"file://" + GlobalClass.EscapeURL(GlobalClass.GetAssetBunlde_Path() +@"/"+ name));
                yield return LoadAsset;
                // On error only a message box is shown; the buttons and camera children were
                // already cleared by ClearCombination.
                if (string.IsNullOrEmpty(LoadAsset.error))
                {
                    GameObject go= Instantiate(LoadAsset.assetBundle.LoadAsset(name)) as GameObject;
                    // Unload(false) frees the bundle but keeps the assets already used by the
                    // instantiated model.
                    LoadAsset.assetBundle.Unload(false);
                    go.name = name;
                    // The model's CombinationMode component dictates the render texture size.
                    int width = go.GetComponent<CombinationMode>().Width;
                    int height = go.GetComponent<CombinationMode>().Height;
                    // A new render texture is made only when there is none or its size differs.
                    // For example, an existing 1024x512 texture and a 1024x1024 model give a new
                    // 1024x1024 ARGB32 texture with a 24-bit depth buffer.
                    if (PublicModeClass.UserMode.CombinationCamera.GetComponent<Camera>().targetTexture != null)
                    {
                        int owidth = PublicModeClass.UserMode.CombinationCamera.GetComponent<Camera>().targetTexture.width;
                        int oheight = PublicModeClass.UserMode.CombinationCamera.GetComponent<Camera>().targetTexture.height;
                        if (owidth != width || oheight != height)//如果2张图片的分辨率不同
                        {

                            PublicModeClass.UserMode.CombinationCamera.GetComponent<Camera>().targetTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
                            PublicModeClass.UserMode.CombinationCamera.GetComponent<Camera>().targetTexture.anisoLevel = 16;
                            PublicModeClass.UserMode.CombinationCamera.GetComponent<Camera>().targetTexture.filterMode = FilterMode.Trilinear;
                        }
                    }
                    else
                    {
                        PublicModeClass.UserMode.CombinationCamera.GetComponent<Camera>().targetTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
                        PublicModeClass.UserMode.CombinationCamera.GetComponent<Camera>().targetTexture.anisoLevel = 16;
                        PublicModeClass.UserMode.CombinationCamera.GetComponent<Camera>().targetTexture.filterMode = FilterMode.Trilinear;
                    }
                    // The RawImage is rebound on every load because the camera's target texture
                    // may have just been replaced.
                    ComBinationObject.GetComponent<RawImage>().texture = PublicModeClass.UserMode.CombinationCamera.GetComponent<Camera>().targetTexture;
                    CombinationHuapianMode = go;
                    // worldPositionStays is false, so the local values below place the model 5
                    // units along the camera's local z at unit scale.
                    go.transform.SetParent(PublicModeClass.UserMode.CombinationCamera,false);
                    go.transform.localPosition= new Vector3(0,0,5);
                    go.transform.localScale= new Vector3(1, 1, 1);
                    // Only "Unlit/Texture" materials get a button. The button's name is the
                    // material index i, which the other methods parse back to find the slot.
                    for (int i = 0; i < go.GetComponent<MeshRenderer>().materials.Length; i++)
                    {
                        if (go.GetComponent<MeshRenderer>().materials[i].shader.name == "Unlit/Texture")
                        {
                          
                            GameObject btn = Instantiate(Resources.Load("Prefabs/CombinationUIBtnBase")) as GameObject;
                            btn.name = i.ToString();
                            btn.transform.SetParent(ButtonList, false);
                            btn.transform.localScale = new Vector3(1, 1, 1);
                            btn.transform.FindChild("ProductImage").GetComponent<RawImage>().texture = go.GetComponent<MeshRenderer>().materials[i].mainTexture;
                            // Fits the thumbnail into 80x80 while keeping its aspect, with a float
                            // cast to avoid integer division. For example, 200x100 gives 80x40,
                            // 100x200 gives 40x80, and a square gives 80x80.
                            if (go.GetComponent<MeshRenderer>().materials[i].mainTexture.width > go.GetComponent<MeshRenderer>().materials[i].mainTexture.height)
                            {
                                btn.transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80, 80 * go.GetComponent<MeshRenderer>().materials[i].mainTexture.height / (float)go.GetComponent<MeshRenderer>().materials[i].mainTexture.width);
                            }
                            else if (go.GetComponent<MeshRenderer>().materials[i].mainTexture.width < go.GetComponent<MeshRenderer>().materials[i].mainTexture.height)
                            {
                                btn.transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80 * go.GetComponent<MeshRenderer>().materials[i].mainTexture.width / (float)go.GetComponent<MeshRenderer>().materials[i].mainTexture.height, 80);
                            }
                            else { btn.transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80, 80); }

                            btn.GetComponent<Toggle>().group = ButtonList.GetComponent<ToggleGroup>();
                            btn.GetComponent<ToggleValueChange>().ValueChange += Texture_Click;
                            // A count of 1 means this is the first new button, because ClearList
                            // detaches the old children at once. That first button is switched on
                            // and becomes SelectTexture.
                            if (ButtonList.childCount == 1)
                            {
                                btn.GetComponent<Toggle>().isOn = true;
                                SelectTexture = btn;
                            }
                            else { btn.GetComponent<Toggle>().isOn = false; }
                        }
                    }
                    // The panel is shown only after all buttons are built.
                    ComBinationObject.gameObject.SetActive(true);
                   
                }
                else
                {
                    UguiMessageBox.Show("提示", "缺少文件，加载失败");
                }
                break;
            case CombinationType.zjbdx:
                // Hides the huapian display; ZjBaxPanelObject is shown further down only on
                // success.
                ComBinationObject.gameObject.SetActive(false);
                
                LoadAsset = new WWW(@"file://" + GlobalClass.EscapeURL(GlobalClass.GetAssetBunlde_Path() + @"/" + name));
                yield return LoadAsset;
                if (string.IsNullOrEmpty(LoadAsset.error))
                {
                    // The remainder of the name picks both assets. For example, "zjbdx3" gives Id
                    // "3", which loads "Zhuanjiao3" and "Bodaxian3" from the same bundle.
                    string Id = name.Replace("zjbdx",string.Empty);
                    GameObject zj = Instantiate(LoadAsset.assetBundle.LoadAsset("Zhuanjiao"+Id)) as GameObject;
                    zj.name = "zj"+Id;
                    CombinationZhuanjiaoMode = zj;
                    // Parented without worldPositionStays false, then moved to local z 5 in front
                    // of ZhuanjiaoCamera.
                    zj.transform.SetParent(PublicModeClass.UserMode.ZhuanjiaoCamera);
                    zj.transform.localPosition = new Vector3(0, 0, 5);
                    // Buttons come only from the corner model's materials. Later edits write the
                    // same slot index into the strip model, so both models' slot indexes are used
                    // as matching.
                    for (int i = 0; i < zj.GetComponent<MeshRenderer>().materials.Length; i++)
                    {
                        if (zj.GetComponent<MeshRenderer>().materials[i].shader.name == "Unlit/Texture")
                        {
                            // Replaces the material's shader with the one Shader.Find resolves by
                            // the same name at runtime.
                            zj.GetComponent<MeshRenderer>().materials[i].shader = Shader.Find("Unlit/Texture");

   
                            GameObject btn = Instantiate(Resources.Load("Prefabs/CombinationUIBtnBase")) as GameObject;
                            btn.name = i.ToString();
                            btn.transform.SetParent(ButtonList, false);
                            btn.transform.localScale = new Vector3(1, 1, 1);
                            btn.transform.FindChild("ProductImage").GetComponent<RawImage>().texture = zj.GetComponent<MeshRenderer>().materials[i].mainTexture;
                            if (zj.GetComponent<MeshRenderer>().materials[i].mainTexture.width > zj.GetComponent<MeshRenderer>().materials[i].mainTexture.height)
                            {
                                btn.transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80, 80 * zj.GetComponent<MeshRenderer>().materials[i].mainTexture.height / (float)zj.GetComponent<MeshRenderer>().materials[i].mainTexture.width);
                            }
                            else if (zj.GetComponent<MeshRenderer>().materials[i].mainTexture.width < zj.GetComponent<MeshRenderer>().materials[i].mainTexture.height)
                            {
                                btn.transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80 * zj.GetComponent<MeshRenderer>().materials[i].mainTexture.width / (float)zj.GetComponent<MeshRenderer>().materials[i].mainTexture.height,80);
                            }
                            else { btn.transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80, 80); }

                            btn.GetComponent<Toggle>().group = ButtonList.GetComponent<ToggleGroup>();
                            btn.GetComponent<ToggleValueChange>().ValueChange += Texture_Click;
                            if (ButtonList.childCount == 1)
                            {
                                btn.GetComponent<Toggle>().isOn = true;
                                SelectTexture = btn;
                            }
                            else { btn.GetComponent<Toggle>().isOn = false; }
                        }
                    }

                    // The strip model is read from the same bundle, which is why the Unload call
                    // comes only after both instantiations.
                    GameObject bdx=Instantiate(LoadAsset.assetBundle.LoadAsset("Bodaxian" + Id)) as GameObject;
                    bdx.name = "bdx" + Id;
                    for (int i = 0; i < bdx.GetComponent<MeshRenderer>().materials.Length; i++)
                    {
                        // Every material of the strip model has its shader re-resolved by name,
                        // not just the "Unlit/Texture" ones.
                        bdx.GetComponent<MeshRenderer>().materials[i].shader = Shader.Find(bdx.GetComponent<MeshRenderer>().materials[i].shader.name);
                    }
                   
                    CombinationBodaxianMode = bdx;
                    bdx.transform.SetParent(PublicModeClass.UserMode.BodaxianCamera);
                    bdx.transform.localPosition = new Vector3(0, 0, 5);

                    // Unload(false) keeps the assets used by both instantiated models.
                    LoadAsset.assetBundle.Unload(false);
                    
                    ZjBaxPanelObject.gameObject.SetActive(true);
                }
                else
                {
                    UguiMessageBox.Show("提示", "缺少文件，加载失败");
                }
                break;
        }
       // Runs after either branch, including failed loads, to release the WWW and any assets that
       // are no longer used.
       if (LoadAsset != null) LoadAsset.Dispose();
       LoadAsset = null;
       Resources.UnloadUnusedAssets();
    }
    #endregion
    /// <summary>
    /// 更换贴图
    /// </summary>
     #region 更换贴图
    public void ChangeTexture()
    {
        // Does nothing until a button has been selected.
        if (SelectTexture != null)
        {
            // The new texture comes from TextureController.UserTexture.SelectTexture, and the
            // thumbnail is resized by the same 80-pixel fit used when loading.
            SelectTexture.GetComponent<RectTransform>().FindChild("ProductImage").GetComponent<RawImage>().texture = TextureController.UserTexture.SelectTexture;
            if (TextureController.UserTexture.SelectTexture.width >TextureController.UserTexture.SelectTexture.height)
            {
                SelectTexture.GetComponent<RectTransform>().FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80, 80 * TextureController.UserTexture.SelectTexture.height / (float)TextureController.UserTexture.SelectTexture.width);
            }
            else if (TextureController.UserTexture.SelectTexture.width < TextureController.UserTexture.SelectTexture.height)
            {
                SelectTexture.GetComponent<RectTransform>().FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80 * TextureController.UserTexture.SelectTexture.width / (float)TextureController.UserTexture.SelectTexture.height, 80);
            }
            else { SelectTexture.GetComponent<RectTransform>().FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80, 80); }
            switch (Type)
            {
                case CombinationType.huapian:
                    // Marks the huapian combination as changed so getHuapianTexture writes its
                    // JPG.
                    IsChangedTexture = true;
                    // The selected button's name is the material index it was created for.
                    CombinationHuapianMode.GetComponent<MeshRenderer>().materials[int.Parse(SelectTexture.name)].mainTexture = TextureController.UserTexture.SelectTexture;
                    break;
                case CombinationType.zjbdx:
                    // In zjbdx mode the same index slot is updated on both the corner and the
                    // strip model.
                    CombinationZhuanjiaoMode.GetComponent<MeshRenderer>().materials[int.Parse(SelectTexture.name)].mainTexture = TextureController.UserTexture.SelectTexture;
                    CombinationBodaxianMode.GetComponent<MeshRenderer>().materials[int.Parse(SelectTexture.name)].mainTexture = TextureController.UserTexture.SelectTexture;
                    break;
            } 
        }
    }
    #endregion
    /// <summary>
    /// 贴图选择回调
    /// </summary>
    /// <param name="Tog"></param>
    #region 贴图被选中
    public void Texture_Click(Toggle Tog)
    {
        // Toggle events fire for both on and off. Only switching on changes the selection, so
        // switching off keeps the previous SelectTexture.
        if (Tog.isOn)
        {
            SelectTexture = Tog.gameObject;
        }
    }
    #endregion

     #region 保存组合图
    public void SaveHuaPian_Click()
    {
        // Ratio of screen height to 768, passed to each save coroutine.
        float screenzoom = Screen.height / 768f;
        switch (Type)
        {
            case CombinationType.huapian:
                StartCoroutine(getHuapianTexture(screenzoom));		//调用协同，截取相机的可视范围
                break;
            case CombinationType.zjbdx:
                StartCoroutine(getZjBdxTexture(screenzoom));		//调用协同，截取相机的可视范围
                break;
        }
    }
    #endregion
    #region 保存组合铺贴的截图
    IEnumerator getHuapianTexture(float screenzoom)
    {
        // Waits one frame so texture changes made this frame have been rendered into the camera
        // texture before it is read.
        yield return null;
        // Copies the full render texture into a Texture2D, which is both saved and handed to
        // TextureController.
        Texture2D m_Texture = GetRTPixels(PublicModeClass.UserMode.CombinationCamera.GetComponent<Camera>().targetTexture);
        byte[] byt = m_Texture.EncodeToJPG();
        if (!Directory.Exists(GlobalClass.GetZDYHP_Path()))
        {
            Directory.CreateDirectory(GlobalClass.GetZDYHP_Path());
        }
        DirectoryInfo dir = new DirectoryInfo(GlobalClass.GetZDYHP_Path());
        FileInfo[] files = dir.GetFiles();
        // Proceeds only while the folder holds fewer than 20 files; otherwise it shows a message
        // and writes nothing.
        if (files.Length < 20)
        {
            string ProductNames = string.Empty;
            // ProductNames joins the names of non-default textures in "Unlit/Texture" slots with
            // "$". For example, slot textures "A", "Default1" and "B" give "A$B".
            for (int i = 0; i < CombinationHuapianMode.GetComponent<MeshRenderer>().materials.Length; i++)
            {
                if (CombinationHuapianMode.GetComponent<MeshRenderer>().materials[i].shader.name == "Unlit/Texture"
                    && IsNotDefaultTextrue(CombinationHuapianMode.GetComponent<MeshRenderer>().materials[i].mainTexture.name))
                {
                    if (ProductNames == string.Empty)
                    {
                        ProductNames += CombinationHuapianMode.GetComponent<MeshRenderer>().materials[i].mainTexture.name;
                    }
                    else
                    {
                        ProductNames += "$" + CombinationHuapianMode.GetComponent<MeshRenderer>().materials[i].mainTexture.name;
                    }
                }
            }
            // Name handed to TextureController: a fixed prefix, then the model name and
            // ProductNames, separated by "@".
            string HpName="组合铺贴@"+CombinationHuapianMode.name+"@"+ProductNames;
            // The JPG is written only after a texture change. The captured texture is still
            // applied below even when no file is written.
            if (IsChangedTexture)
            {
                File.WriteAllBytes(GlobalClass.GetZDYHP_Path() + @"/" + CombinationHuapianMode.name + "@" + ProductNames + ".jpg", byt);
                // The product list is refreshed only when the series currently shown is "ZDYHP".
                if (LoadProduct.LoadProductObject.XilieName == "ZDYHP")
                {
                    LoadProduct.LoadProductObject.RefreshZDYHP();
                }
            }
            UIController.UIObject.Combination_Canel();
            TextureController.UserTexture.PavingType = PavingMethod.Convention;
            TextureController.UserTexture.SelectTextureName = HpName;
            // The capture is passed with doubled dimensions; for example, a 1024x512 capture is
            // passed as 2048x1024.
            TextureController.UserTexture.SetSelectTexture(m_Texture, m_Texture.width * 2, m_Texture.height * 2);
        }
        else
        {
            UguiMessageBox.Show("提醒", "您只能保存20张组合图片，请您删除一部分组合图片，并重新保存", UguiMessageButtonStyle.Ok);
        }
        Resources.UnloadUnusedAssets();
    }
    /// <summary>
    /// Returns false for names containing "Default" and for empty names. For example, "Default_01"
    /// and "" give false, while "A12" gives true.
    /// </summary>
    private bool IsNotDefaultTextrue(string name)
    {
        bool result = true;
        if (name.Contains("Default") || name == string.Empty)
        {
            result = false;
        }
        return result;
    }
    #endregion
    #region 保存组合转角波导线的截图
    IEnumerator getZjBdxTexture(float screenzoom)
    {
        yield return null;
        //转角
        Texture2D t1 = GetRTPixels(PublicModeClass.UserMode.ZhuanjiaoCamera.GetComponent<Camera>().targetTexture);
        // The corner capture is scaled to 200x200 and encoded at JPG quality 100.
        byte[] zjByte = ImageTool.ZoomTextureByTexture(t1, 200, 200, false, false).EncodeToJPG(100);

        // The strip capture is first cropped to a centered band a quarter of its width high, then
        // scaled to 800x200.
        Texture2D t2 = GetRTPixelsBDX(PublicModeClass.UserMode.BodaxianCamera.GetComponent<Camera>().targetTexture);

        byte[] bdxByte = ImageTool.ZoomTextureByTexture(t2, 800, 200, false, false).EncodeToJPG(100);
        if (!Directory.Exists(GlobalClass.GetZJBDX_Path()))
        {
            Directory.CreateDirectory(GlobalClass.GetZJBDX_Path());
        }
        DirectoryInfo dir = new DirectoryInfo(GlobalClass.GetZJBDX_Path());
        FileInfo[] files = dir.GetFiles();
        // Proceeds only while fewer than 19 files exist; each save writes two files.
        if (files.Length < 19)
        {
            // ProductNames is built from the corner model's materials only and is used in both
            // file names.
            string ProductNames = string.Empty;
            for (int i = 0; i < CombinationZhuanjiaoMode.GetComponent<MeshRenderer>().materials.Length; i++)
            {
                if (CombinationZhuanjiaoMode.GetComponent<MeshRenderer>().materials[i].shader.name == "Unlit/Texture" &&
                    IsNotDefaultTextrue(CombinationZhuanjiaoMode.GetComponent<MeshRenderer>().materials[i].mainTexture.name))
                {
                    if (ProductNames == string.Empty)
                    {
                           ProductNames+= CombinationZhuanjiaoMode.GetComponent<MeshRenderer>().materials[i].mainTexture.name;
                    }
                    else
                    {
                        ProductNames += "$" + CombinationZhuanjiaoMode.GetComponent<MeshRenderer>().materials[i].mainTexture.name;
                    }
                }
            }
            // For example, models "zj3" and "bdx3" with textures "A" and "B" give the files
            // "zj3@A$B.jpg" and "bdx3@A$B.jpg".
            string ZJName = CombinationZhuanjiaoMode.name + "@" + ProductNames;
            string BDXName = CombinationBodaxianMode.name + "@" + ProductNames;
            // Unlike the huapian save, these files are written whether or not a texture was
            // changed.
            File.WriteAllBytes(GlobalClass.GetZJBDX_Path() + @"/" + ZJName + ".jpg", zjByte);
            File.WriteAllBytes(GlobalClass.GetZJBDX_Path() + @"/" + BDXName + ".jpg", bdxByte);
            UIController.UIObject.Combination_Canel();
            // The list is refreshed only when the series currently shown is "ZJBDX".
            if (LoadProduct.LoadProductObject.XilieName == "ZJBDX")
            {
                LoadProduct.LoadProductObject.RefreshZJBDX();
            }
        }
        else
        {
            UguiMessageBox.Show("提醒", "您只能保存20张转角波导线组合图片，请您删除一部分图片，并重新保存", UguiMessageButtonStyle.Ok);
        }
        Resources.UnloadUnusedAssets();
    }
    Texture2D GetRTPixelsBDX(RenderTexture rt)
    {
        // ReadPixels reads from the active render texture, so rt is made active first and the
        // active texture is reset afterwards.
        RenderTexture.active = rt;
        int width = rt.width;
        // The band height is floor(width/4), centered vertically. For example, a 1024x1024 texture
        // gives a 1024x256 read starting at y = 384.
        int height = Mathf.FloorToInt(rt.width / 4f);
        Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
        screenShot.ReadPixels(new Rect(0, (rt.height - height) / 2f, width, height), 0, 0);
        RenderTexture.active = null;
        screenShot.anisoLevel = 16;
        screenShot.mipMapBias = -1.5f;
        screenShot.filterMode = FilterMode.Trilinear;
        // Apply uploads the pixels that ReadPixels copied.
        screenShot.Apply();
        return screenShot;
    }
    Texture2D GetRTPixels(RenderTexture rt)
    {
        // Reads the whole render texture into an RGB24 texture with no mipmaps.
        RenderTexture.active = rt;
        Texture2D screenShot = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
        screenShot.ReadPixels(new Rect(0, 0, screenShot.width, screenShot.height), 0, 0);
        RenderTexture.active = null;
        screenShot.anisoLevel = 16;
        screenShot.filterMode = FilterMode.Trilinear;
        screenShot.Apply();
        return screenShot;
    }
    #endregion
    #region 重置组合界面
    void ClearList(RectTransform List)
    {
        // Destroy takes effect at frame end, so DetachChildren is needed to empty childCount
        // immediately; the first-button check in LoadCombinationMode relies on this.
        for (int i = 0; i < List.childCount; i++)
        {
            Destroy(List.GetChild(i).gameObject);
        }
        List.DetachChildren();
        Resources.UnloadUnusedAssets();
    }
    public void ClearCombination()
    {
        // Resets the buttons, panels and ModeName so the next CreatCombinationMode call loads even
        // a previously used name.
        ClearList(ButtonList);
        ComBinationObject.gameObject.SetActive(false);
        ZjBaxPanelObject.gameObject.SetActive(false);
        ModeName = string.Empty;
        // Each camera holds at most the one model placed by LoadCombinationMode, so only its first
        // child is destroyed.
        if (PublicModeClass.UserMode.CombinationCamera.childCount > 0)
        {
            Destroy(PublicModeClass.UserMode.CombinationCamera.GetChild(0).gameObject);
        }
        if(PublicModeClass.UserMode.ZhuanjiaoCamera.childCount>0)
        {
            Destroy(PublicModeClass.UserMode.ZhuanjiaoCamera.GetChild(0).gameObject);
        }
        if (PublicModeClass.UserMode.BodaxianCamera.childCount > 0)
        {
            Destroy(PublicModeClass.UserMode.BodaxianCamera.GetChild(0).gameObject);
        }
        Resources.UnloadUnusedAssets();
    }
    /// <summary>
    /// 随机贴图
    /// </summary>
    public void RandomTexture() 
    {
        switch(Type)
        {
            case CombinationType.huapian:
                // Does nothing when no huapian model is loaded.
                if (CombinationHuapianMode != null)
                {
                    List<int> indexs;
                    List<Texture2D> textures = GetTextures(CombinationHuapianMode, out indexs);
                    // With fewer than two textured slots there is nothing to swap.
                    if (indexs.Count < 2)
                    {
                        return;
                    }
                    List<Texture2D> selectTextures = new List<Texture2D>();
                    // Two slots are always swapped. For example, slots 0 and 2 holding X and Y end
                    // up holding Y and X.
                    if (indexs.Count == 2)
                    { 
                        selectTextures.Add(textures[1]);
                        selectTextures.Add(textures[0]);
                    }
                    else if(indexs.Count >2)
                    {
                        // With more than two slots, textures are drawn at random without
                        // replacement, which gives a permutation that may match the current order.
                        for (int i = 0; i < indexs.Count; i++)
                        {
                            int index = UnityEngine.Random.Range(0,textures.Count);
                            selectTextures.Add(textures[index]);
                            textures.RemoveAt(index);
                        }
                    }
                    // Writes textures[k] to slot indexs[k] and finds that slot's button by its
                    // index name, then refits the thumbnail.
                    for (int i = 0; i < indexs.Count; i++)
                    {
                        CombinationHuapianMode.GetComponent<MeshRenderer>().materials[indexs[i]].mainTexture = selectTextures[i];
                        ButtonList.Find(indexs[i].ToString()).transform.FindChild("ProductImage").GetComponent<RawImage>().texture = selectTextures[i];
                        if (selectTextures[i].width > selectTextures[i].height)
                        {
                            ButtonList.Find(indexs[i].ToString()).transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80, 80 * selectTextures[i].height / (float)selectTextures[i].width);
                        }
                        else if (selectTextures[i].width < selectTextures[i].height)
                        {
                            ButtonList.Find(indexs[i].ToString()).transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80 * selectTextures[i].width / (float)selectTextures[i].height, 80);
                        }
                        else { ButtonList.Find(indexs[i].ToString()).transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80, 80); }

                    }
                }
                break;
            case CombinationType.zjbdx:
                // Shuffles the corner model's textures and writes each one to the same slot on
                // both models.
                if (CombinationZhuanjiaoMode != null)
                {
                    List<int> indexs;
                    List<Texture2D> textures = GetTextures(CombinationZhuanjiaoMode, out indexs);
                    if (indexs.Count < 2)
                    {
                        return;
                    }
                    List<Texture2D> selectTextures = new List<Texture2D>();
                    if (indexs.Count == 2)
                    {
                        selectTextures.Add(textures[1]);
                        selectTextures.Add(textures[0]);
                    }
                    else if (indexs.Count > 2)
                    {
                        for (int i = 0; i < indexs.Count; i++)
                        {
                            int index = UnityEngine.Random.Range(0, textures.Count);
                            selectTextures.Add(textures[index]);
                            textures.RemoveAt(index);
                        }
                    }
                    for (int i = 0; i < indexs.Count; i++)
                    {
                        CombinationZhuanjiaoMode.GetComponent<MeshRenderer>().materials[indexs[i]].mainTexture = selectTextures[i];
                        CombinationBodaxianMode.GetComponent<MeshRenderer>().materials[indexs[i]].mainTexture = selectTextures[i];
                        ButtonList.Find(indexs[i].ToString()).transform.FindChild("ProductImage").GetComponent<RawImage>().texture = selectTextures[i];
                        if (selectTextures[i].width > selectTextures[i].height)
                        {
                            ButtonList.Find(indexs[i].ToString()).transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80, 80 * selectTextures[i].height / (float)selectTextures[i].width);
                        }
                        else if (selectTextures[i].width < selectTextures[i].height)
                        {
                            ButtonList.Find(indexs[i].ToString()).transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80 * selectTextures[i].width / (float)selectTextures[i].height, 80);
                        }
                        else { ButtonList.Find(indexs[i].ToString()).transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80, 80); }

                    }
                }
                break;
        }
    }
    /// <summary>
    /// Returns the textures and their slot indexes as parallel lists. A mainTexture that is not a
    /// Texture2D is stored as null.
    /// </summary>
    public List<Texture2D> GetTextures(GameObject go,out List<int> indexs)
    {
        List<Texture2D> textures = new List<Texture2D>();
        indexs = new List<int>();
        for (int i = 0; i < go.GetComponent<MeshRenderer>().materials.Length; i++)
        {
            if (go.GetComponent<MeshRenderer>().materials[i].shader.name == "Unlit/Texture")
            {
                textures.Add(go.GetComponent<MeshRenderer>().materials[i].mainTexture as Texture2D);
                indexs.Add(i);
            }
        }
        return textures;
    }
    #endregion
    #region 选择产品
    /// <summary>
    /// 选择产品
    /// </summary>
    public void SelectProduct()
    {
        // The button count tells the viewer how many products can be picked; the selection arrives
        // in SelectProduct_CallBack.
        ProductViewer.Show(ButtonList.childCount, SelectProduct_CallBack);
    }
    void SelectProduct_CallBack(ArrayList Items)
    {
        // Started by method name, with the selected list passed as its single argument.
        StartCoroutine("ILoadProduct", Items);
    }

    IEnumerator ILoadProduct(ArrayList Items)
    {
        // The i-th selected product goes to the i-th button in sibling order, and that button's
        // name supplies the material slot.
        for (int i = 0; i < Items.Count; i++)
        {
            int Index = int.Parse(ButtonList.GetChild(i).name);
            string ProductId = Items[i].ToString();
            // Linear search of GlobalClass.ProductNodes for the node whose cid matches. The file
            // named in its puthumb attribute is loaded as the texture.
            foreach (XmlNode node in GlobalClass.ProductNodes)
            {
                if (node.Attributes["cid"].Value == ProductId)
                {
                    WWW LoadTexture = new WWW(@"file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + @"/" + node.Attributes["puthumb"].Value));
                    yield return LoadTexture;
                    if (string.IsNullOrEmpty(LoadTexture.error))
                    {
                        Texture2D texture = LoadTexture.texture;
                        // Naming the texture by cid makes the save methods record product ids in
                        // ProductNames.
                        texture.name = node.Attributes["cid"].Value;
                        switch (Type)
                        {
                            case CombinationType.huapian:
                                // Marks the huapian combination as changed so saving writes its
                                // JPG.
                                IsChangedTexture = true;
                                CombinationHuapianMode.GetComponent<MeshRenderer>().materials[Index].mainTexture = texture;
                                break;
                            case CombinationType.zjbdx:
                                CombinationZhuanjiaoMode.GetComponent<MeshRenderer>().materials[Index].mainTexture = texture;
                                CombinationBodaxianMode.GetComponent<MeshRenderer>().materials[Index].mainTexture = texture;
                                break;
                        }
                        // The path resolves the button named by the slot index and then its
                        // ProductImage child.
                        ButtonList.FindChild(Index + "/ProductImage").GetComponent<RawImage>().texture = texture;
                        if (texture.width > texture.height)
                        {
                            ButtonList.FindChild(Index + "/ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80, 80 * texture.height / (float)texture.width);
                        }
                        else if (texture.width < texture.height)
                        {
                            ButtonList.FindChild(Index + "/ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80 * texture.width / (float)texture.height, 80);
                        }
                        else { ButtonList.FindChild(Index + "/ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80, 80); }
                    }
                    // Disposed whether or not the load failed. The break stops at the first
                    // matching node, and an id with no matching node leaves its slot unchanged.
                    LoadTexture.Dispose();
                    break;
                }
            }
        }
        // Frees assets left unused after the textures were replaced.
        Resources.UnloadUnusedAssets();
    }
    #endregion
}
