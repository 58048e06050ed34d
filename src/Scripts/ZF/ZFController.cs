/*
 * Keeps the current ZhuanFeng texture index, color index and chamfer choice, and writes them into
 * materials through the _ZhuanFeng, _ZFColor and _Chamfer shader properties. Panel toggles change
 * this state: their names are parsed as indexes, and a chosen chamfer entry loads and caches its
 * large texture. SetZhuanFeng applies the state to one object or material, and SetAllZhuanFeng to
 * every object in ModeStaticClass.ModeClass.HaveZhuanFeng, which maps object names to ZhuanFeng
 * records. ZhuanfengList[0] serves as the _Chamfer texture whenever no chamfer applies, and
 * chamfer entries are built lazily the first time the Chamfer tab opens.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;

public class ZFController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance only; later instances leave it pointing at the first.
    /// </summary>
    public static ZFController Init;
    [System.NonSerialized]
    public int ZhuanfengIndex = 1;
    [System.NonSerialized]
    public int ZhuanfengColorIndex;
    [Header("普通砖缝列表")]
    public Texture2D[] ZhuanfengList;
    //砖缝颜色类
    public Color[] ZhuanfengColor;
    //功能面板
    [Header("功能面板")]
    public RectTransform UIWindow;
    [Header("倒角砖缝列表")]
    public RectTransform ChamferList;
    //倒角对象Id
    public string ChamferZFId = string.Empty;
    //倒角贴图
    private Texture2D ChamferZF;
    //是否开启倒角
    private bool OpenChamfer;
    public Toggle ZFBtn;//打开功能菜单按钮

    void Awake()
    {
        if (Init == null)
        {
            Init = this;
        }
    }

    // Use this for initialization
    void Start()
    {
        //载入砖缝数据。
        GlobalClass.LoadChamferZFData();
        RestZhuanFeng();
    }

    //显示
    public RectTransform Show()
    {
        UIWindow.gameObject.SetActive(true);
        // The window is activated before the tween so the slide to x 0 and the y from
        // UIController.GetPanelPosY is visible.
        UIWindow.DOAnchorPos(new Vector2(0, UIController.GetPanelPosY()), UIController.UIObject.AnimSpeed);
        return UIWindow;
    }

    //关闭
    public void Close()
    {
        // Deactivation and resetting ZFBtn wait until the slide to y 700 finishes.
        UIWindow.DOAnchorPos(new Vector2(0, 700), UIController.UIObject.AnimSpeed).OnComplete(() =>
        {
            UIWindow.gameObject.SetActive(false);
            ZFBtn.isOn = false;
        });
    }

    //重置砖缝
    private void RestZhuanFeng()
    {
        //剔除贴图上砖缝。
        for (int Index = 0; Index < ZhuanfengList.Length; Index++)
        {
            // A bias of -1 makes sampling favor more detailed mip levels, keeping the thin lines
            // in these textures sharper at a distance.
            ZhuanfengList[Index].mipMapBias = -1;
        }
        //未从存档载入时重新设置砖缝数据。
        if (!PlanController.IsLoadPlan)
        {
            //设置所有物体的砖缝
            Hashtable NewZF = new Hashtable();
            // Results go into a new Hashtable that replaces HaveZhuanFeng afterward, because
            // changing a Hashtable while enumerating its Keys throws. Every listed object gets the
            // current indexes and ZhuanfengList[0] as _Chamfer, whatever OpenChamfer holds.
            foreach (string a in ModeStaticClass.ModeClass.HaveZhuanFeng.Keys)
            {
                // Renderer.material returns this renderer's own material instance, so the change
                // reaches only this object.
                Material _mold = ModeStaticClass.ModeClass.GetGameObject(a).GetComponent<MeshRenderer>().material;
                _mold.SetTexture("_ZhuanFeng", ZhuanfengList[ZhuanfengIndex]);
                _mold.SetColor("_ZFColor", ZhuanfengColor[ZhuanfengColorIndex]);
                _mold.SetTexture("_Chamfer", ZhuanfengList[0]);
                NewZF.Add(a, new ZhuanFeng(ZhuanfengIndex, ZhuanfengColorIndex, string.Empty));
            }
            // Clear empties the old table itself, so any other reference to it also sees it empty.
            ModeStaticClass.ModeClass.HaveZhuanFeng.Clear();
            ModeStaticClass.ModeClass.HaveZhuanFeng = NewZF;
        }
    }
    /// <summary>
    /// 定义砖缝里面的值发生变化
    /// </summary>
    public void ZhuanfengSize_Change(Toggle Tog)
    {
        if (Tog.isOn)
        {
            // Toggle names must be integer strings, or int.Parse throws, and must be valid
            // ZhuanfengList indexes, which are only checked when a texture is applied; turning a
            // toggle off changes nothing.
            ZhuanfengIndex = int.Parse(Tog.name);
        }
    }

    /// <summary>
    /// 设置物体砖缝
    /// </summary>
    public void SetZhuanFeng(GameObject Target)
    {
        Material _mold = Target.GetComponent<MeshRenderer>().material;
        //设置砖缝贴图
        _mold.SetTexture("_ZhuanFeng", ZhuanfengList[ZhuanfengIndex]);
        //设置砖缝颜色
        _mold.SetColor("_ZFColor", ZhuanfengColor[ZhuanfengColorIndex]);
        //是否设置倒角砖缝
        if (OpenChamfer)
        {
            _mold.SetTexture("_Chamfer", ChamferZF);
            // The indexer adds or overwrites the entry under Target.name, so the record is keyed
            // by the object's current name.
            ModeStaticClass.ModeClass.HaveZhuanFeng[Target.name] = new ZhuanFeng(ZhuanfengIndex, ZhuanfengColorIndex, ChamferZFId);
        }
        else
        {
            _mold.SetTexture("_Chamfer", ZhuanfengList[0]);
            ModeStaticClass.ModeClass.HaveZhuanFeng[Target.name] = new ZhuanFeng(ZhuanfengIndex, ZhuanfengColorIndex, string.Empty);
        }
    }
    
    /// <summary>
    /// 设置砖缝
    /// </summary>
    public void SetZhuanFeng(Material Target, ref int ZFIndex, ref int ColorIndex, ref string ChamferId)
    {
        //设置砖缝贴图
        Target.SetTexture("_ZhuanFeng", ZhuanfengList[ZhuanfengIndex]);
        //设置砖缝颜色
        Target.SetColor("_ZFColor", ZhuanfengColor[ZhuanfengColorIndex]);

        // This overload writes nothing to HaveZhuanFeng; the caller gets the applied indexes and
        // chamfer id back through the ref parameters.
        ZFIndex = ZhuanfengIndex;
        ColorIndex = ZhuanfengColorIndex;

        //是否设置倒角砖缝
        if (OpenChamfer)
        {
            // An empty ChamferId is the no-chamfer marker that the overload below reads.
            ChamferId = ChamferZFId;
            Target.SetTexture("_Chamfer", ChamferZF);
        }
        else
        {
            ChamferId = string.Empty;
            Target.SetTexture("_Chamfer", ZhuanfengList[0]);
        }
    }
    /// <summary>
    /// 设置物体砖缝
    /// </summary>
    public void SetZhuanFeng(Material Target, int _ZFIndex, int _ColorIndex, string _ChamferId)
    {
        //设置砖缝贴图
        Target.SetTexture("_ZhuanFeng", ZhuanfengList[_ZFIndex]);
        //设置砖缝颜色
        Target.SetColor("_ZFColor", ZhuanfengColor[_ColorIndex]);

        // Restores stored values: an empty id uses ZhuanfengList[0], and an id equal to
        // ChamferZFId reuses the cached texture; any other id, such as a stored "5" while "3" is
        // selected, loads its own texture without changing ChamferZFId or ChamferZF.
        if (_ChamferId != string.Empty)
        {
            if (_ChamferId == ChamferZFId && ChamferZF != null)
            {
                Target.SetTexture("_Chamfer", ChamferZF);
            }
            else
            {
                Target.SetTexture("_Chamfer", LoadChamferTexture(_ChamferId));
            }
        }
        else
        {
            Target.SetTexture("_Chamfer", ZhuanfengList[0]);
        }
    }
    //设置砖缝颜色
    public void ZhuanfengColor_Change(Toggle Tog)
    {
        if (Tog.isOn)
        {
            // Besides storing the index, the chosen color goes to the ZhuanFengColor of
            // ConventionController.UserConvention and IrregularController.UserIrregular.
            ConventionController.UserConvention.ZhuanFengColor = ZhuanfengColor[int.Parse(Tog.name)];
            IrregularController.UserIrregular.ZhuanFengColor = ZhuanfengColor[int.Parse(Tog.name)];
            ZhuanfengColorIndex = int.Parse(Tog.name);
        }
    }

    //从新设置整个场景物体砖缝
    public void SetAllZhuanFeng()
    {
        // Applies the current settings to every recorded object, replacing any per-object choices,
        // using the same rebuild-then-swap pattern as RestZhuanFeng.
        Hashtable NewZF = new Hashtable();
        foreach (string a in ModeStaticClass.ModeClass.HaveZhuanFeng.Keys)
        {
            Material _mold = ModeStaticClass.ModeClass.GetGameObject(a).GetComponent<MeshRenderer>().material;
            _mold.SetTexture("_ZhuanFeng", ZhuanfengList[ZhuanfengIndex]);
            _mold.SetColor("_ZFColor", ZhuanfengColor[ZhuanfengColorIndex]);

            if (OpenChamfer)
            {
                _mold.SetTexture("_Chamfer", ChamferZF);
                NewZF.Add(a, new ZhuanFeng(ZhuanfengIndex, ZhuanfengColorIndex, ChamferZFId));
            }
            else
            {
                _mold.SetTexture("_Chamfer", ZhuanfengList[0]);
                NewZF.Add(a, new ZhuanFeng(ZhuanfengIndex, ZhuanfengColorIndex, string.Empty));
            }
        }

        //刷新拼花下面物体的砖缝
        for (int i = 0; i < ModeStaticClass.ModeClass.ModeParent.childCount; i++)
        {
            // Only direct children of ModeParent are checked; each one with a DragMode gets
            // UpdateSize after the materials change.
            if (ModeStaticClass.ModeClass.ModeParent.GetChild(i).GetComponent<DragMode>() != null)
            {
                ModeStaticClass.ModeClass.ModeParent.GetChild(i).GetComponent<DragMode>().UpdateSize();
            }
        }
        ModeStaticClass.ModeClass.HaveZhuanFeng.Clear();
        ModeStaticClass.ModeClass.HaveZhuanFeng = NewZF;
    }

    void OnDestroy()
    {
        for (int i = 0; i < ZhuanfengList.Length; i++)
        {
            ZhuanfengList[i] = null;
        }
        ChamferZF = null;
    }

    /// <summary>
    /// 当是否开启倒角砖缝修改时
    /// </summary>
    public void OpenChamfer_ValueChange(Toggle Tog)
    {
        // OpenChamfer follows the toggle first; with no cached chamfer texture the toggle is
        // switched back off and a message box asks the user to pick a chamfer.
        OpenChamfer = Tog.isOn;
        if (Tog.isOn)
        {
            if (ChamferZF != null)
            {
                Tog.transform.Find("Label").GetComponent<Text>().text = "关闭倒角";
            }
            else
            {
                Tog.isOn = false;
                UguiMessageBox.Show("提示", "请先设置一款倒角");
            }
        }
        else
        {
            Tog.transform.Find("Label").GetComponent<Text>().text = "开启倒角";
        }
    }

    //选项卡改变时
    public void ChangeType(Toggle Tog)
    {
        // The active tab cannot be clicked off; it becomes clickable again once another toggle
        // turns it off.
        Tog.interactable = !Tog.isOn;

        if (Tog.isOn)
        {
            // Only the names "Default" and "Chamfer" switch panels.
            switch (Tog.name)
            {
                //显示普通砖缝
                case "Default":
                    UIWindow.Find("DefaultPanel").gameObject.SetActive(true);
                    UIWindow.Find("ChamferPanel").gameObject.SetActive(false);
                    break;
                case "Chamfer":
                    UIWindow.Find("DefaultPanel").gameObject.SetActive(false);
                    UIWindow.Find("ChamferPanel").gameObject.SetActive(true);
                    //判断是否初始化
                    if (ChamferList.childCount == 0)
                    {
                        // An empty ChamferList means the entries were never built; the coroutine
                        // is started by its name.
                        StartCoroutine("ILoadChamfer");
                    }
                    break;
            }
        }
    }

    IEnumerator ILoadChamfer()
    {
        // Waits one frame, so building starts after the panel has been shown.
        yield return null;

        // The prefab is loaded once and copied for each entry in GlobalClass.ChamferZFList.
        Object ChamferBase = Resources.Load("ZF/ChamferBase");
        for (int i = 0; i < GlobalClass.ChamferZFList.Count; i++)
        {
            ChamferZFData data = GlobalClass.ChamferZFList[i];
            GameObject go = Instantiate(ChamferBase) as GameObject;
            // Naming the object by Id lets ChangeChamfer read the id back from Tog.name.
            go.name = data.Id;
            go.transform.Find("Label").GetComponent<Text>().text = data.Title;
            // The thumbnail comes from Src; the large BigImage texture is loaded only when an
            // entry is selected.
            go.transform.Find("Background").GetComponent<Image>().sprite = ImageTool.LoadSpritByPath(data.Src, true);
            go.transform.SetParent(ChamferList, false);
            // The shared ToggleGroup keeps one entry selected, and ChangeChamfer receives each
            // value change.
            go.GetComponent<Toggle>().group = ChamferList.GetComponent<ToggleGroup>();
            go.GetComponent<ToggleValueChange>().ValueChange += ChangeChamfer;
        }
    }

    //当倒角改变时
    void ChangeChamfer(Toggle Tog)
    {
        if (Tog.isOn)
        {
            // Only the id and cached texture change here; objects keep their look until
            // SetZhuanFeng or SetAllZhuanFeng runs.
            ChamferZFId = Tog.name;
            ChamferZF = LoadChamferTexture(Tog.name);
        }
    }

    //加载倒角砖缝
    private Texture2D LoadChamferTexture(string Id)
    {
        // Looks up Id in GlobalClass.ChamferZFList and loads that entry's BigImage as an RGBA32
        // texture.
        ChamferZFData data = SearchTool.SearchData(GlobalClass.ChamferZFList, Id);
        return ImageTool.LoadTexture2DByPath(data.BigImage, TextureFormat.RGBA32, true, -1f, true);
    }
}
