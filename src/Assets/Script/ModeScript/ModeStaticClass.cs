/*
 * Sets up a freshly loaded scene: on Start it unloads a leftover scene, keeps one static instance
 * (a second instance destroys its own GameObject), hides the previous scene's root objects,
 * reassigns shaders on the model hierarchy, then creates the UI prefabs and, in some cases, a VR
 * controller. StartMode walks the parent transform's direct children in two passes. The first pass
 * sets tile shaders and builds the joint table. The second pass destroys joint-layer objects,
 * whose tiling the first pass reads. Focus button clicks are forwarded through the Focus_Click
 * event.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// 转缝信息
/// </summary>
public struct ZhuanFeng
{
    public int ZhuanFengIndex;
    public int ColorIndex;
    public string ZhuanFengId;
    /// <summary>
    /// StartMode creates every entry with (0, 0, "").
    /// </summary>
    public ZhuanFeng(int zfIndex, int colorIndex, string zhuanfengid = "")
    {
        ZhuanFengIndex = zfIndex;
        ColorIndex = colorIndex;
        ZhuanFengId = zhuanfengid;
    }
}

public class ModeStaticClass : MonoBehaviour {
    public static ModeStaticClass ModeClass;        //静态化自己
    public GameObject LocationObject;               //场景逻辑物体，要是被勾上了，就说大场景加载完成，然后显示
    public Transform ModeParent;                    //场景的模型父集对象
    [Header("平面场景阴影")]
    public RawImage Shadow;                         //平面场景的阴影
    [Header("平面场景地面反射")]
    public RawImage Reflection;                     //平面场景的反射
    [Header("平面场景墙面反射")]
    public RawImage WallReflection;                 //平面场景的墙面反射
    [Header("720场景阴影")]
    public GameObject ShadowGO;                     //场景阴影
    [Header("720场景地板反射")]
    public GameObject FloorReflectionGO;            //场景地面反射
    [Header("720场景墙面反射")]
    public GameObject WallReflectionGO;            //场景墙面反射
    [Header("720场景地面反射强度")]
    public float ReflectionDepth = 0.5f;           //场景地面反射强度
    [Header("720场景墙面反射强度")]
    public float WallReflectionDepth = 0.5f;           //场景墙面反射强度
    public bool FloorRatain;                        //场景的地板瓷砖是否开启
    public bool IsFuX;
    public bool IsFuY;
    public float JiaoDU;
    public GameObject[] Floor_zf;
    public GameObject[] Wall_zf;
    [Header("是否启用阴影")]
    public bool IsEnableShadow = true;
    [Header("是否是全景场景（勾选为全景，不勾选不是全景）")]
    public bool IsPanoramic = false;
    [Header("是否是配石宝场景（勾选为配石宝场景，不勾选不是配石宝场景）")]
    public bool IsPSB = false;
    public CameraOrbit CameraOrbitController;       //场景的摄像机控制器
    [Header("场景漫游焦点")]
    public GameObject[] MoveFocusList = new GameObject[0];          //场景的漫游焦点，如436这里的时候，就把左右柜门当焦点
    /// <summary>
    /// Keys are House-layer object names and values are boxed ZhuanFeng structs; Hashtable.Add
    /// throws ArgumentException on a repeated key, so two House children with the same name stop
    /// StartMode partway.
    /// </summary>
    public Hashtable HaveZhuanFeng = new Hashtable(); //地板是否可换材质（缓存）

    #region 焦点处理

    /// <summary>
    /// InnerHotSpot脚本的按钮点击事件元素
    /// </summary>
    /// <param name="Btn"></param>
    public delegate void FocusClickEventHandler(Button Btn);
    /// <summary>
    /// Raised by FocusBtnClick; it is null while nothing is subscribed.
    /// </summary>
    public event FocusClickEventHandler Focus_Click;
    /// <summary>
    /// InnerHotSpot脚本的按钮点击事件
    /// </summary>
    /// <param name="Btn"></param>
    public void FocusBtnClick(Button Btn)
    {
        // Invoking an event with no subscribers would throw NullReferenceException, hence the
        // check.
        if (Focus_Click != null)
        {
            Focus_Click(Btn);
        }
    }
    #endregion


    /// <summary>
    /// 获取场景的GameObject物体
    /// </summary>
    /// <param name="GOName"></param>
    /// <returns></returns>
    public GameObject GetGameObject(string GOName)
    {
        // A plain name only matches direct children of ModeParent, so deeper objects return null;
        // the lookup runs twice when it succeeds.
        return ModeParent.transform.FindChild(GOName) != null ? ModeParent.transform.FindChild(GOName).gameObject : null;
    }

    /// <summary>
    /// 开始前
    /// </summary>
    void Start()
    {
        // Overwrites any inspector value, so GetGameObject and StartMode both search this object's
        // parent.
        ModeParent = this.transform.parent;
        UguiWaitingBox.Close();
        // Runs before the instance check, so even an instance that then destroys itself still
        // unloads the pending scene.
        ClearScene();                                                               //先清理未销毁的场景（各种原因）
        if (ModeClass == null)
        {
            ModeClass = this;                                                       //如果这个的static类为空，就自己
        }
        else
        { Destroy(this.gameObject); return; }                                       //已存在，销毁场景
        // Must run before the Instantiate calls below, because Unity places new objects in the
        // active scene that this sets.
        HideOldScene();                                                             //启用或者隐藏新场景
        StartMode();                                                                //场景启用
        Instantiate(Resources.Load("PublicMode"));                                 //创建UI逻辑
        //如果是全景场景，并且视角模式是在内部，而且启用了VR，那么VR初始化
        if (IsPanoramic && CameraOrbitController != null && CameraOrbitController.RotationType == CameraRotationType.Inside && GlobalClass.IsEnableVR())
        { 
            GameObject VRController = Instantiate(Resources.Load("VRShowController")) as GameObject;               
            // The VR controller gets its own Canvas and the orbit camera, and the VR button's
            // click is wired to ShowVR.
            VRController.GetComponent<VRShowController>().UI = Instantiate(Resources.Load("Canvas")) as GameObject;//UI空间创建
            VRController.GetComponent<VRShowController>().MainCamera = CameraOrbitController.gameObject;
            UIController.UIObject.VRButton.SetActive(true);
            UIController.UIObject.VRButton.GetComponent<ButtonClick>().ButtonOnClick += VRController.GetComponent<VRShowController>().ShowVR;
        }
        else
        {
            Instantiate(Resources.Load("Canvas"));                                                           //创建UI空间
            UIController.UIObject.VRButton.SetActive(false);
        }
    }
    /// <summary>
    /// 清理资源
    /// </summary>
    private void ClearScene()
    {
        // GetSceneByName returns an invalid Scene for a name that is not loaded, so isLoaded is
        // false and nothing happens.
        if (SceneManager.GetSceneByName(GlobalClass.UnLoadSceneName).isLoaded)
        {
            Debug.Log(GlobalClass.UnLoadSceneName);
            SceneManager.UnloadScene(GlobalClass.UnLoadSceneName);
            // Clearing the name keeps a later Start from trying to unload the same scene again.
            GlobalClass.UnLoadSceneName = string.Empty;
        }
    }
    /// <summary>
    /// 是否隐藏原始场景
    /// </summary>
    private void HideOldScene()
    {
        if (GlobalClass.OpenSceneName != string.Empty)
        {
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(GlobalClass.OpenSceneName));        //将刚启用的场景转换为活动场景
            Scene Sc = SceneManager.GetSceneByName(GlobalClass.HideSceneName);                          //得到老场景
            if (Sc.IsValid())                                                                           //如果场景有效
            {
                // Root objects are deactivated rather than unloaded, so the old scene stays in
                // memory and can be shown again.
                GameObject[] GoList = Sc.GetRootGameObjects();                                          //得到场景的根物体
                for (int i = 0; i < GoList.Length; i++)
                {
                    GoList[i].SetActive(false);
                }
            }
        }
    }
    /// <summary>
    /// 场景初始化，材质初始化
    /// </summary>
    public void StartMode()
    {
        if (IsPanoramic)
        {
            // Only the direct children of LocationObject's grandparent are changed: the shadow and
            // reflection objects get Sprites/Default, and any other mesh gets Unlit/Transparent.
            Transform MyTransform = this.LocationObject.transform.parent.parent;
            for (int i = 0; i < MyTransform.childCount; i++)
            {
                GameObject MyObject = MyTransform.GetChild(i).gameObject;
                if (MyObject.GetComponent<MeshRenderer>() != null)
                {
                    if (MyObject == this.FloorReflectionGO || MyObject == this.WallReflectionGO || MyObject == this.ShadowGO)
                    {
                        MyTransform.GetChild(i).GetComponent<MeshRenderer>().material.shader = Shader.Find("Sprites/Default");
                    }
                    else
                    {
                        MyTransform.GetChild(i).GetComponent<MeshRenderer>().material.shader = Shader.Find("Unlit/Transparent");
                    }
                }
            }
        }
        // This changes the shared skybox material itself, not a per-scene copy.
        RenderSettings.skybox.shader = Shader.Find("Skybox/Procedural");
        Transform TFmode = this.transform.parent;
        for (int i = 0; i < TFmode.childCount; i++)
        {
            GameObject MyGO = TFmode.GetChild(i).gameObject;
            // House objects use Zhuan when there is no camera controller or the view is inside,
            // and ZhuanDiffuse otherwise.
            if (MyGO.layer == LayerMask.NameToLayer("House"))                                           //如果这个物体是图片层
            {
                if (CameraOrbitController == null)
                {
                    MyGO.GetComponent<MeshRenderer>().material.shader = Shader.Find("MyShader/Zhuan");
                }
                else if (CameraOrbitController.RotationType == CameraRotationType.Inside)
                {
                    MyGO.GetComponent<MeshRenderer>().material.shader = Shader.Find("MyShader/Zhuan");
                }
                else
                    MyGO.GetComponent<MeshRenderer>().material.shader = Shader.Find("MyShader/ZhuanDiffuse");

                // For a child named Floor01, this looks for a direct child of ModeParent named
                // Floor01_z.
                GameObject ZhuanFengGo = GetGameObject(MyGO.name + "_z");
                if (ZhuanFengGo != null)                                                                //找得到转缝的Go
                {
                    HaveZhuanFeng.Add(MyGO.name, new ZhuanFeng(0, 0, ""));                              //设置转缝表，直接加吧
                    MyGO.GetComponent<MeshRenderer>().material.SetFloat("_OpenZF", 1);                  //设置开启转缝
                    // Copies the joint object's _MainTex tiling into _ZhuanFeng; a tiling of (4,
                    // 4) on Floor01_z makes the joint texture repeat 4×4 on Floor01.
                    MyGO.GetComponent<MeshRenderer>().material.SetTextureScale("_ZhuanFeng", ZhuanFengGo.GetComponent<MeshRenderer>().material.GetTextureScale("_MainTex"));   //设置缩放比例
                }
                else if (MyGO.GetComponent<MeshRenderer>().material.GetFloat("_OpenZF") == 1)       //否则如果打开了转缝
                {
                    // A material that already has _OpenZF set to 1 is recorded even without a _z
                    // object.
                    HaveZhuanFeng.Add(MyGO.name, new ZhuanFeng(0, 0, ""));
                }
            }
            else
            {
                // Every child that is not on the House layer keeps its own shaders and has them
                // looked up again by name, down through all its descendants.
                SetShader(TFmode.GetChild(i));                                                         //进入材质初始化
            }
        }
        // This pass runs after the first because the first pass reads tiling from these objects;
        // Destroy is deferred to the end of the frame, so childCount stays stable during the loop.
        for (int i = 0; i < TFmode.childCount; i++)
        {
            GameObject MyGO = TFmode.GetChild(i).gameObject;
            if (MyGO.layer == LayerMask.NameToLayer("ZhuanFeng"))
            {
                Destroy(MyGO);
            }
        }
    }

    /// <summary>
    /// 递归设置材质
    /// </summary>
    /// <param name="Target"></param>
    void SetShader(Transform Target)
    {
        if (Target.GetComponent<MeshRenderer>() != null)                                            //如果是渲染类型
        {
            // The materials property returns per-renderer copies. Assigning each copy the shader
            // found under its current name makes it use the shader resolved now.
            Material[] MaterialList = Target.GetComponent<MeshRenderer>().materials;                //刷新自己的材质
            for (int j = 0; j < MaterialList.Length; j++)
            {
                MaterialList[j].shader = Shader.Find(MaterialList[j].shader.name);
            }
        }
        // Depth-first recursion covers every descendant, including children of objects that have
        // no MeshRenderer.
        for (int i = 0; i < Target.childCount; i++)
        {
            SetShader(Target.GetChild(i));
        }
    }

    void OnDestroy()
    {
        // ModeClass is left as it is; Unity's overloaded == makes the destroyed instance compare
        // equal to null, so the next scene's Start still claims the static slot.
        this.Shadow = null;
        this.Reflection = null;
        FloorReflectionGO = null;
        WallReflectionGO = null;
        ShadowGO = null;
        Floor_zf = null;
        Wall_zf = null;
    }
}
