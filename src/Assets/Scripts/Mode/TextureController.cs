/*
 * Applies the selected tile texture to scene surfaces and lets the user shift, rotate or drag
 * paving with the left mouse button. A texture arrives through SetSelectTexture, which, for public
 * products, resizes the convention camera's render target and refreshes the convention texture. A
 * click on a House-layer surface then goes from Update into SetNewTex, which picks the texture and
 * tiling from the surface's tag, the product type and the paving method. Each applied paving
 * stores a snapshot before and after the change in ProZhuan and NextZhuan, which UndoModePaving
 * and ReductionModePaving restore. Update carries MoveGO and the drag state across the press, hold
 * and release frames of the button.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using ZXing;

/// <summary>
/// 铺贴贴图控制。
/// </summary>
public class TextureController : MonoBehaviour
{
    /// <summary>
    /// SetNewTex only builds a texture for Standard and Irregular paving, and SetSelectTexture
    /// opens the irregular dialog only for Irregular.
    /// </summary>
    public PavingMethod PavingType;
    //平铺效果贴图
    public Texture2D SelectTexture;
    //选择贴图的名字
    public string SelectTextureName = String.Empty;

    //平铺材质的宽
    public int width;
    //平铺材质的高
    public int height;

    //坐标射线
    private Ray ray;
    //射线击中信息
    private RaycastHit hit;

    //存储自己
    public static TextureController UserTexture;

    /// <summary>
    /// While true, a click picks an object so its position or texture offset can be dragged, and
    /// clicks no longer apply the texture or create products.
    /// </summary>
    [NonSerialized]
    public bool IsMove;
    /// <summary>
    /// While true, a click turns the hit object or its shader angle one step instead of applying
    /// the texture.
    /// </summary>
    [NonSerialized]
    public bool IsRotate;

    /// <summary>
    /// Only scales the mouse-driven offset on non-floor surfaces; floor offsets follow the ray hit
    /// point instead.
    /// </summary>
    public float speed = 2f;
    /// <summary>
    /// offsetX and offsetY add up mouse movement while the button is held and go back to zero on
    /// release, so each drag starts from oldMainTextureOffset.
    /// </summary>
    private float offsetX;
    private float offsetY;

    //个性贴图名字
    private string TexName;
    //偏移量
    private Vector2 offset;

    //模式类型定义
    public ProductModel PM;
    /// <summary>
    /// Keyed by object name, holding the convention width and height scale last applied to objects
    /// listed in HaveZhuanFeng; an existing key is overwritten, not added twice.
    /// </summary>
    public Hashtable ZFScaleList = new Hashtable(); //转角百分比计算

    //传回值
    private Vector2 TempScale;

    /// <summary>
    /// Snapshot taken just before the latest paving change; UndoModePaving puts it back. Only one
    /// level is kept, because each new paving replaces it.
    /// </summary>
    public object ProZhuan;
    /// <summary>
    /// Snapshot taken just after the latest paving change, which ReductionModePaving puts back.
    /// </summary>
    public object NextZhuan;

    // Use this for initialization
    void Awake()
    {
        // The static reference is whichever instance ran Awake last.
        UserTexture = this;
    }

    void OnDestroy()
    {
        // Drops the references to the texture and both snapshots when the component is destroyed.
        SelectTexture = null;
        ProZhuan = null;
        NextZhuan = null;
    }

    /// <summary>
    /// Counter appended to "Product" to name each created product; it only grows.
    /// </summary>
    [NonSerialized]
    public int Index;
    /// <summary>
    /// Material offset at the moment a move drag began; drag deltas are added to this value, not to
    /// the current offset.
    /// </summary>
    Vector2 oldMainTextureOffset;
    Vector3 MoveGOPosition;
    /// <summary>
    /// Object picked for moving or highlighted during a product drag; cleared on mouse release.
    /// </summary>
    GameObject MoveGO;
    /// <summary>
    /// Maps an object name to the string built from the last paving applied to it, so re-applying
    /// an identical paving is skipped.
    /// </summary>
    Dictionary<string, string> PavingProperties = new Dictionary<string, string>();
    /// <summary>
    /// Vector3.zero means no drag start point yet; the first held frame stores the hit point here
    /// and later frames measure movement from it.
    /// </summary>
    Vector3 OldMovePosition = Vector3.zero;

    /// <summary>
    /// Makes Tex the current selection. SelectTextureName must already hold the wanted name,
    /// because it is copied onto the texture here. For public products, the render target is
    /// rebuilt only when w or h differ from the stored size.
    /// </summary>
    public void SetSelectTexture(Texture2D Tex, int w, int h)
    {
        // 取消转墙选择
        UIController.UIObject.QuanjingBtn.isOn = false;

        // Clearing the field before UnloadUnusedAssets lets the previous texture be released if
        // nothing else holds it.
        SelectTexture = null;
        Resources.UnloadUnusedAssets();

        SelectTexture = Tex;
        SelectTexture.name = SelectTextureName;

        //如果产品为公共产品，重新获取并生成数据
        //width,height为新的贴图高宽
        if (LoadProduct.LoadProductObject.ProductType == "public")
        {
            if (width != w || height != h)
            {
                width = w;
                height = h;

                //计算高分屏系数
                float Scale = Screen.height / 768f;
                // Taller screens get a larger target. Example: width 800, height 600 and both
                // scales 1 give rw 400 and rh 300, which are squared to 400 and then clamped to
                // 300..1200.
                if (Scale > 1)
                {
                    // The convention width and height scales take part here, unlike in the branch
                    // for screens 768 pixels high or less.
                    int rw = Mathf.FloorToInt(width * ConventionController.UserConvention.WidthScale * 0.5f);
                    int rh = Mathf.FloorToInt(height * ConventionController.UserConvention.HeightScale * 0.5f);
                    // The target is made square from the larger of the two sides.
                    if (rw > rh) rh = rw;
                    else rw = rh;
                    if (rw > 1200) { rw = 1200; rh = 1200; }
                    if (rw < 300) { rw = 300; rh = 300; }
                    PublicModeClass.UserMode.ConventionCamera.GetComponent<Camera>().targetTexture = new RenderTexture(rw, rh, 0, RenderTextureFormat.ARGB32);
                }
                else
                {
                    // Example: w 800 and h 600 give 400 and 300, squared to 400, which lies within
                    // the 200..800 clamp.
                    int rw = Mathf.FloorToInt(width * 0.5f);
                    int rh = Mathf.FloorToInt(height * 0.5f);
                    if (rw > rh) rh = rw;
                    else rw = rh;
                    if (rw > 800) { rw = 800; rh = 800; }
                    if (rw < 200) { rw = 200; rh = 200; }
                    PublicModeClass.UserMode.ConventionCamera.GetComponent<Camera>().targetTexture = new RenderTexture(rw, rh, 0, RenderTextureFormat.ARGB32);
                }

                // A newly made render texture gets anisotropic and trilinear filtering.
                PublicModeClass.UserMode.ConventionCamera.GetComponent<Camera>().targetTexture.anisoLevel = 16;
                PublicModeClass.UserMode.ConventionCamera.GetComponent<Camera>().targetTexture.filterMode = FilterMode.Trilinear;
            }

            // Runs on every selection of a public product, even when the size is unchanged.
            ConventionController.UserConvention.setModeTexture();

            if (PavingType == PavingMethod.Irregular && PM == ProductModel.Show)
            {
                // The part of the name before the first '@' and the series name exclude some
                // products from irregular paving; those get a notice instead.
                if (SelectTextureName.Split('@')[0] != "组合铺贴" && LoadProduct.LoadProductObject.XilieName != "ZJBDX")
                {
                    //只有在不规则块连接的时候才能弹出不规则铺贴操作框
                    if (!CutController.UserCut.IsCut && !CombinationClass.CmbObject.IsChangeTexture && !PinhuaController.UserController.IsChangeTexture)
                        UIController.UIObject.Irregular_Show();

                    // The irregular texture is rebuilt even when the dialog stays closed.
                    IrregularController.UserIrregular.SetTexture();
                }
                else
                {
                    UguiNoticeBox.Show("组合及转角波导线自定义产品不能应用于不规则铺贴");
                    // The irregular operation is cancelled unless a pinhua texture change is in
                    // progress.
                    if (!PinhuaController.UserController.IsChangeTexture)
                        UIController.UIObject.Irregular_Canel();
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Guards come first: a click is ignored while a pinhua is being created, panorama mode is
        // on, the pointer is over UI, or a wave-line controller instance exists.
        if (Input.GetMouseButtonDown(0))
        {
            //拼花渲染时不响应
            //全景演示模式不响应
            //直接返回
            if (PinhuaController.UserController.CreatPinhua || UIController.UIObject.QuanjingBtn.isOn || IPointerOverUI.Instance.IsPointerOverUIObject() || DrawWaveLineController.Init != null) { return; }

            //两种模式
            //1:仅仅是直接替换样式效果
            //2:在场景拖动一定大小创建对应样式

            //射线是从摄像机出发，物理射线，距离100米
            ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            //检测到物体
            if (Physics.Raycast(ray, out hit, 100f, 1 << LayerMask.NameToLayer("Pinhua")))
            {
                // The Pinhua layer is tested before the House layer, so a pinhua piece in front of
                // a surface takes the click.
                if (hit.collider.tag == "pinhua")
                {
                    if (IsRotate)
                    {
                        // The y rotation toggles between 0 and 90; any angle of 90 or more goes
                        // back to 0.
                        if (hit.transform.rotation.eulerAngles.y >= 90)
                            hit.collider.transform.rotation = Quaternion.Euler(hit.collider.transform.eulerAngles.x, 0, 0);
                        else
                            hit.collider.transform.rotation = Quaternion.Euler(hit.collider.transform.eulerAngles.x, 90, 0);
                    }

                    if (IsMove)
                    {
                        MoveGO = hit.collider.gameObject;
                        // The start position is kept so the held-button branch can add the drag
                        // movement to it.
                        MoveGOPosition = MoveGO.transform.position;
                    }
                }
            }
            else if (Physics.Raycast(ray, out hit, 100f, 1 << LayerMask.NameToLayer("House")))
            {
                //场景模式：替换贴图
                //如果铺贴模式为标准铺贴或者局部铺贴，则使用替换铺贴
                //如果铺贴模式为创建铺贴，则使用创意铺贴
                if (PM == ProductModel.Show)
                {
                    // Border-line objects can't be moved or rotated here, but they still reach
                    // SetNewTex below.
                    if (hit.collider.tag != "bodaxian")
                    {
                        //平/旋转功能，获取选中物体
                        if (IsMove)
                        {
                            MoveGO = hit.collider.gameObject;
                            // Later drag frames add their offsets to this starting offset.
                            oldMainTextureOffset = hit.collider.GetComponent<Renderer>().material.mainTextureOffset;

                            //初始化
                            MouseMoveClass.Initialize();
                        }
                        else if (IsRotate)
                        {
                            //每次增加45度，到135度后归零
                            float ro = hit.collider.GetComponent<Renderer>().material.GetFloat("_Angle");
                            // Steps through 0, 0.7854, 1.571 and 2.356 radians (0, 45, 90 and 135
                            // degrees). These are exact float comparisons, so a value outside this
                            // set yields r = 0.
                            float r = 0;
                            if (ro == 0f)
                                r = 0.7854f;
                            if (ro == 0.7854f)
                                r = 1.571f;
                            if (ro == 1.571f)
                                r = 2.356f;
                            if (ro == 2.356f)
                                r = 0;
                            hit.collider.GetComponent<Renderer>().material.SetFloat("_Angle", r);
                        }
                    }

                    // A plain click in Show mode applies the selected texture to the hit surface,
                    // including border lines.
                    if (!IsMove && !IsRotate)
                        SetNewTex(hit.collider.tag, hit.collider.gameObject);
                }
                else if (PM == ProductModel.Creat)
                {
                    //创建铺贴
                    if (!IsMove && !IsRotate)
                    {
                        if (SelectTexture == null)
                        {
                            // Nothing is created until a texture has been selected.
                            return;
                        }

                        if (hit.collider.tag == "wall" || hit.collider.tag == "floor" || hit.collider.tag == "beijingqiang")
                        {
                            // A new product base is created next to the mode objects. Its "Zhuan"
                            // child shows the selected texture, and its DragMode takes over from
                            // the hit point.
                            GameObject GO = Instantiate(Resources.Load("Prefabs/ProductModeBase")) as GameObject;
                            GO.transform.SetParent(ModeStaticClass.ModeClass.transform.parent);
                            GO.transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material.SetTexture("_MainTex", SelectTexture);
                            GO.name = "Product" + Index;
                            Index++;
                            //拖动
                            GO.GetComponent<DragMode>().SetUp(hit);
                        }
                    }
                    else
                    {
                        UguiNoticeBox.Show("要创建创意铺贴，请先关闭移动和旋转功能");
                    }
                }
            }
        }
        else if (Input.GetMouseButton(0))
        {
            // During a product drag, the House-layer object under the cursor is highlighted. The
            // previous one goes back to white, so only one object is tinted at a time.
            if (ProductDrag.IsDrag)
            {
                ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                //检测到物体
                if (Physics.Raycast(ray, out hit, 100f, 1 << LayerMask.NameToLayer("House")))
                {
                    if (hit.collider != null)
                    {
                        if (MoveGO != null)
                        {
                            // The highlight moves only when the cursor reaches a different object.
                            if (hit.collider.gameObject != MoveGO)
                            {
                                MoveGO.GetComponent<MeshRenderer>().material.color = Color.white;
                                MoveGO = hit.collider.gameObject;
                                MoveGO.GetComponent<MeshRenderer>().material.color = GlobalClass.SelectModeColor;
                            }
                        }
                        else
                        {
                            MoveGO = hit.collider.gameObject;
                            MoveGO.GetComponent<MeshRenderer>().material.color = GlobalClass.SelectModeColor;
                        }
                    }
                    else if (MoveGO != null)
                    {
                        MoveGO.GetComponent<MeshRenderer>().material.color = Color.white;
                        MoveGO = null;
                    }
                }
                else if (MoveGO != null)
                {
                    // When the ray leaves the House layer, the highlight is dropped, so
                    // EndProductDrag has no target.
                    MoveGO.GetComponent<MeshRenderer>().material.color = Color.white;
                    MoveGO = null;
                }
            }
            else
            {
                //拼花渲染时不响应
                //全景演示模式不响应
                //如果为拖动功能+并且模型类型
                if (PinhuaController.UserController.CreatPinhua || UIController.UIObject.QuanjingBtn.isOn || IPointerOverUI.Instance.IsPointerOverUIObject()) { return; }

                // Only moving needs the held button; rotation happens once, on the press.
                if (IsMove)
                {
                    ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    //检测到物体
                    if (Physics.Raycast(ray, out hit, 100f, 1 << LayerMask.NameToLayer("House")))
                    {
                        //==MoveGO.layer即:只有按下开始移动的部件的情况下进入此处
                        if (MoveGO != null)
                        {
                            // A pinhua piece moves its transform; surfaces in Show mode move their
                            // texture offset instead.
                            if (MoveGO.layer == LayerMask.NameToLayer("Pinhua"))
                            {
                                //计算X/Z平移方向正负(因为构件是动态构件)
                                if (OldMovePosition == Vector3.zero)
                                    OldMovePosition = hit.point;
                                else
                                {
                                    Vector3 Went = hit.point;
                                    // The movement is measured from the first held-frame hit, not
                                    // from the previous frame, and is added to the position stored
                                    // on the press.
                                    Vector3 DirectionWent = Went - OldMovePosition;

                                    //各个方向平移距离值
                                    Vector3 XYZMovement = DirectionWent + MoveGOPosition;

                                    Rect rect = new Rect(0, 0, Screen.width, Screen.height);
                                    Vector3 point = Camera.main.WorldToScreenPoint(XYZMovement);
                                    // The move is applied only if the new position projects inside
                                    // the screen rectangle; otherwise the piece stays at its last
                                    // accepted position.
                                    if (rect.Contains(point))
                                    {
                                        //赋值
                                        MoveGO.transform.position = new Vector3(XYZMovement.x, MoveGO.transform.position.y, XYZMovement.z);
                                    }
                                }
                            }
                            else if (PM == ProductModel.Show)
                            {
                                //获得选择构件角度
                                float ra = MoveGO.GetComponent<Renderer>().material.GetFloat("_Angle");
                                if (hit.collider.gameObject.tag == "floor")
                                {
                                    //计算X/Z平移方向正负(因为构件是动态构件)
                                    if (OldMovePosition == Vector3.zero)
                                        OldMovePosition = MoveGO.transform.parent.InverseTransformPoint(hit.point);
                                    else
                                    {
                                        // Works in the parent's local space, so the delta matches
                                        // the surface's own axes.
                                        Vector3 Went = MoveGO.transform.parent.InverseTransformPoint(hit.point);
                                        Vector3 DirectionWent = Went - OldMovePosition;
                                        // Rotates the local x/z delta by the shader angle so the
                                        // texture follows the cursor. Example: ra 1.571 and a
                                        // delta of (1, 0) give about (0, 1).
                                        Vector2 offset = new Vector2(DirectionWent.x * Mathf.Cos(ra) - DirectionWent.z * Mathf.Sin(ra), DirectionWent.x * Mathf.Sin(ra) + DirectionWent.z * Mathf.Cos(ra));

                                        //赋值
                                        Vector2 Scale = MoveGO.GetComponent<Renderer>().material.mainTextureScale;
                                        // Multiplying by the tiling keeps the texture under the
                                        // cursor. Example: tiling 2 turns a delta of 0.1 into an
                                        // offset of 0.2.
                                        offset = new Vector2(offset.x * Scale.x, offset.y * Scale.y);
                                        MoveGO.GetComponent<Renderer>().material.mainTextureOffset = oldMainTextureOffset + offset;
                                    }
                                }
                                else
                                {
                                    // Non-floor surfaces use mouse-axis movement, built up over
                                    // the frames, and not ray hits.
                                    offsetX -= MouseMoveClass.MoveX() * Time.deltaTime * speed;
                                    offsetY -= MouseMoveClass.MoveY() * Time.deltaTime * speed;

                                    Vector2 offset = new Vector2(offsetX * Mathf.Cos(ra) - offsetY * Mathf.Sin(ra), offsetX * Mathf.Sin(ra) + offsetY * Mathf.Cos(ra));
                                    MoveGO.GetComponent<Renderer>().material.mainTextureOffset = oldMainTextureOffset + offset;
                                }

                                Vector2 old = MoveGO.GetComponent<Renderer>().material.mainTextureScale;
                                Vector2 scale = MoveGO.GetComponent<Renderer>().material.GetTextureScale("_ZhuanFeng");
                                // The _ZhuanFeng offset is the main offset scaled by the ratio of
                                // the two tilings, so both layers stay aligned. Example: main
                                // tiling 2, _ZhuanFeng tiling 4 and main offset 0.1 give 0.2.
                                float cs = scale.x / old.x;
                                float cy = scale.y / old.y;
                                Vector2 oste = new Vector2(MoveGO.GetComponent<Renderer>().material.mainTextureOffset.x * cs, MoveGO.GetComponent<Renderer>().material.mainTextureOffset.y * cy);
                                MoveGO.GetComponent<Renderer>().material.SetTextureOffset("_ZhuanFeng", oste);
                            }
                        }
                    }
                }
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            // Resetting here makes the next drag start fresh.
            OldMovePosition = Vector3.zero;
            offsetX = 0;
            offsetY = 0;

            if (MoveGO != null)
            {
                // A created product or pinhua piece may have no MeshRenderer, so the colour reset
                // is guarded.
                if (MoveGO.GetComponent<MeshRenderer>() != null)
                {
                    MoveGO.GetComponent<MeshRenderer>().material.color = Color.white;
                }
                MoveGO = null;
            }
        }
    }

    /// <summary>
    /// Applies the selected texture to the object highlighted during a product drag, if there is
    /// one.
    /// </summary>
    public void EndProductDrag()
    {
        if (MoveGO != null)
        {
            MoveGO.GetComponent<MeshRenderer>().material.color = Color.white;
            SetNewTex(MoveGO.tag, MoveGO);
        }
    }

    /// <summary>
    /// 设置新的贴图。
    /// </summary>
    /// <param name="_target"></param>
    void SetNewTex(string _tag, GameObject _target)
    {
        //设置波导模型范围
        if (_tag == "bodaxian")
        {
            // Border lines get their texture through their own controller and skip the recording
            // and undo below.
            BodaxianController.Init.ChangeTexture(_target, SelectTexture);
            return;
        }

        // COT is the texture to apply. wh and hh are its scale factors, wwidth and wheight its
        // size, and CN is the start of the paving string.
        Texture2D COT = null;
        float wh = 0f;
        float hh = 0f;
        int wwidth = 0;
        int wheight = 0;
        string CN = string.Empty;

        //若不为异形铺贴
        if (LoadProduct.LoadProductObject.ProductType == "public")
        {
            //设置每种铺贴方式的数量和贴图
            if (PavingType == PavingMethod.Standard)
            {
                // Uses the cached convention texture and builds it only when there is none.
                if (ConventionController.UserConvention.ConventionTexture != null)
                {
                    COT = ConventionController.UserConvention.ConventionTexture;
                }
                else
                {
                    COT = ConventionController.UserConvention.CreatConventionTexture();
                }

                if (COT != null)
                {
                    // For objects in HaveZhuanFeng, the current scales are stored in ZFScaleList
                    // before SetZhuanFeng runs.
                    TempScale = new Vector2(ConventionController.UserConvention.WidthScale, ConventionController.UserConvention.HeightScale);
                    if (ModeStaticClass.ModeClass.HaveZhuanFeng.Contains(_target.name))
                    {
                        if (!ZFScaleList.Contains(_target.name))
                            ZFScaleList.Add(_target.name, TempScale);
                        else
                            ZFScaleList[_target.name] = TempScale;

                        ZFController.Init.SetZhuanFeng(_target);

                        // _OpenZF becomes 0 when ModeNoZhuanFeng is false and 1 when it is true.
                        if (!ConventionController.UserConvention.ModeNoZhuanFeng)
                            _target.GetComponent<MeshRenderer>().material.SetFloat("_OpenZF", 0);
                        else
                            _target.GetComponent<MeshRenderer>().material.SetFloat("_OpenZF", 1);
                    }
                    wh = ConventionController.UserConvention.WidthScale;
                    hh = ConventionController.UserConvention.HeightScale;
                    wwidth = width;
                    wheight = height;
                }
                else
                    return;
            }
            else
            {
                if (PavingType == PavingMethod.Irregular)
                {
                    COT = IrregularController.UserIrregular.IrregularTexture;
                    // The irregular paving string starts CN, so a changed irregular layout counts
                    // as a new paving even with the same texture.
                    CN = IrregularController.UserIrregular.IrregularCN;
                    if (COT != null)
                    {
                        if (ModeStaticClass.ModeClass.HaveZhuanFeng.Contains(_target.name))
                            _target.GetComponent<MeshRenderer>().material.SetFloat("_OpenZF", 0);

                        // Irregular paving uses one scale for both axes.
                        wh = IrregularController.UserIrregular.SizeScaleValue;
                        hh = IrregularController.UserIrregular.SizeScaleValue;
                        wwidth = IrregularController.UserIrregular.Width;
                        wheight = IrregularController.UserIrregular.Height;
                    }
                    else
                        return;
                }
            }
        }

        //使用字典存储值（避免铺贴相同的过程）
        //记录铺贴情况
        if (!PavingProperties.ContainsKey(_target.name))
            PavingProperties.Add(_target.name, string.Empty);

        // Each tag accepts only matching product types: wall and floor take public products,
        // yaoxian takes yaoxian products, and beijingqiang takes public or beijingqiang products.
        // Any other pairing shows a notice and records nothing.
        switch (_tag)
        {
            case "wall":
            case "floor":
            {
                if (LoadProduct.LoadProductObject.ProductType == "public")
                {
                    // Tiling is 1000 divided by the scaled tile size. Example: wwidth 600 and wh 1
                    // give about 1.667 repeats.
                    float newWidth = 1000 / (wwidth * wh);
                    float newHeight = 1000 / (wheight * hh);

                    // The paving string combines object, convention mode, texture name and tiling.
                    // An identical string means the same paving is already applied, so nothing
                    // changes and undo stays as it was.
                    CN += _target.name + ConventionController.UserConvention.CvMode.name + COT.name + new Vector2(newWidth, newHeight).ToString();
                    if (CN != PavingProperties[_target.name])
                    {
                        // The before snapshot is taken before PavingProperties is updated, so it
                        // keeps the old paving string for undo.
                        ProZhuan = RecordModePaving(_target, true);
                        PavingProperties[_target.name] = CN;
                        // Repeat wrapping is needed for tilings above 1 to repeat the tile.
                        COT.wrapMode = TextureWrapMode.Repeat;

                        _target.GetComponent<MeshRenderer>().material.mainTexture = COT;
                        _target.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(newWidth, newHeight);
                        if (ModeStaticClass.ModeClass.HaveZhuanFeng.Contains(_target.name))
                        {
                            // The _ZhuanFeng tiling uses the selected texture's stored size, not
                            // the irregular size.
                            float nwidth = 1000f / width;
                            float nheight = 1000f / height;
                            _target.GetComponent<MeshRenderer>().material.SetTextureScale("_ZhuanFeng", new Vector2(nwidth, nheight));
                        }
                        // Once both snapshots exist, undo becomes available and redo is turned
                        // off.
                        NextZhuan = RecordModePaving(_target, true);

                        //回退/重做按钮状态更改
                        UIController.UIObject.ChexiaoBtn.interactable = true;
                        UIController.UIObject.HuanyuanBtn.interactable = false;
                    }
                }
                else
                {
                    UguiNoticeBox.Show("当前产品不可用于所选位置");
                }
                break;
            }
            case "yaoxian":
            {
                if (LoadProduct.LoadProductObject.ProductType == "yaoxian")
                {
                    // Texture name and pixel size make the paving string, so the same image at the
                    // same size is skipped.
                    CN += _target.name + SelectTexture.name + new Vector2(SelectTexture.width, SelectTexture.height).ToString();
                    if (CN != PavingProperties[_target.name])
                    {
                        ProZhuan = RecordModePaving(_target, true);
                        PavingProperties[_target.name] = CN;

                        // The repeat count comes from the original texture width, taken before
                        // zooming. Example: width 500 gives 2 repeats.
                        float newWidth = 1000f / SelectTexture.width;
                        //贴图压缩
                        _target.GetComponent<MeshRenderer>().material.mainTexture = ImageTool.ZoomPinHuaTexture(SelectTexture);
                        // The prefix is added only when the texture has a name.
                        if (_target.GetComponent<MeshRenderer>().material.mainTexture.name != string.Empty)
                            _target.GetComponent<MeshRenderer>().material.mainTexture.name = "腰线@@" + _target.GetComponent<MeshRenderer>().material.mainTexture.name;
                        _target.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(newWidth, 1);
                        if (ModeStaticClass.ModeClass.HaveZhuanFeng.Contains(_target.name))
                        {
                            float nwidth = 1000f / width;
                            _target.GetComponent<MeshRenderer>().material.SetTextureScale("_ZhuanFeng", new Vector2(nwidth, 1));
                        }
                        // The object height follows the texture height in pixels. Example: height
                        // 120 gives y scale 1.2.
                        float h = SelectTexture.height / 100f;
                        _target.GetComponent<Transform>().localScale = new Vector3(_target.GetComponent<Transform>().localScale.x,
                            h, _target.GetComponent<Transform>().localScale.z);
                        NextZhuan = RecordModePaving(_target, true);

                        //回退/重做按钮状态更改
                        UIController.UIObject.ChexiaoBtn.interactable = true;
                        UIController.UIObject.HuanyuanBtn.interactable = false;
                    }
                }
                else
                {
                    UguiNoticeBox.Show("当前产品不可用于所选位置");
                }
                break;
            }
            case "beijingqiang":
            {
                if (LoadProduct.LoadProductObject.ProductType == "public")
                {
                    float wd = 0f;
                    float hd = 0f;
                    // The surface's width is its x extent when that is over 1, otherwise its z
                    // extent, so walls along either axis are measured.
                    if (_target.GetComponent<MeshRenderer>().bounds.size.x > 1)
                    {
                        // Example: bounds 3.2 by 2.6 give 3200 by 2600; with wwidth 800 and wh 1,
                        // that is 4 tiles across.
                        wd = _target.GetComponent<MeshRenderer>().bounds.size.x * 1000f;
                        hd = _target.GetComponent<MeshRenderer>().bounds.size.y * 1000f;
                    }
                    else
                    {
                        wd = _target.GetComponent<MeshRenderer>().bounds.size.z * 1000f;
                        hd = _target.GetComponent<MeshRenderer>().bounds.size.y * 1000f;
                    }

                    float newWidth = wd / (wwidth * wh);
                    float newHeight = hd / (wheight * hh);

                    // Unlike the wall and floor case, wrapping is set before the duplicate check,
                    // so it is changed even when the paving is skipped.
                    COT.wrapMode = TextureWrapMode.Repeat;

                    CN += _target.name + ConventionController.UserConvention.CvMode.name + COT.name + new Vector2(newWidth, newHeight).ToString();
                    if (CN != PavingProperties[_target.name])
                    {
                        //计算铺贴数量
                        ProZhuan = RecordModePaving(_target, true);
                        PavingProperties[_target.name] = CN;

                        _target.GetComponent<MeshRenderer>().material.mainTexture = COT;
                        _target.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(newWidth, newHeight);
                        if (ModeStaticClass.ModeClass.HaveZhuanFeng.Contains(_target.name))
                        {
                            // The _ZhuanFeng tiling uses the stored selection size against the
                            // same measured bounds.
                            float nwidth = wd / width;
                            float nheight = hd / height;
                            _target.GetComponent<MeshRenderer>().material.SetTextureScale("_ZhuanFeng", new Vector2(nwidth, nheight));
                        }
                        NextZhuan = RecordModePaving(_target, true);

                        //回退/重做按钮状态更改
                        UIController.UIObject.ChexiaoBtn.interactable = true;
                        UIController.UIObject.HuanyuanBtn.interactable = false;
                    }
                }
                else if (LoadProduct.LoadProductObject.ProductType == "beijingqiang")
                {
                    // Width and height are added to the name as plain text, not as a vector.
                    CN += _target.name + SelectTexture.name + SelectTexture.width + SelectTexture.height;
                    if (CN != PavingProperties[_target.name])
                    {
                        ProZhuan = RecordModePaving(_target, true);
                        PavingProperties[_target.name] = CN;

                        _target.GetComponent<MeshRenderer>().material.mainTexture = SelectTexture;
                        if (_target.GetComponent<MeshRenderer>().material.mainTexture.name != string.Empty)
                            _target.GetComponent<MeshRenderer>().material.mainTexture.name = "背景墙@@" + _target.GetComponent<MeshRenderer>().material.mainTexture.name;

                        // A background-wall product is stretched once over the surface, with
                        // tiling 1 by 1.
                        _target.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1, 1);
                        // _OpenZF is turned to 0 for this product type.
                        if (ModeStaticClass.ModeClass.HaveZhuanFeng.Contains(_target.name))
                            _target.GetComponent<MeshRenderer>().material.SetFloat("_OpenZF", 0);
                        NextZhuan = RecordModePaving(_target, true);

                        //回退/重做按钮状态更改
                        UIController.UIObject.ChexiaoBtn.interactable = true;
                        UIController.UIObject.HuanyuanBtn.interactable = false;
                    }
                }
                else
                {
                    UguiNoticeBox.Show("当前产品不可用于所选位置");
                }
                break;
            }
        }

        // Releases textures that the old paving no longer uses.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Snapshots the object's renderer state. When IsTexture is false, the texture, local scale and
    /// paving string are not captured. The object's name must already be a key in PavingProperties.
    /// </summary>
    public ModePaving RecordModePaving(GameObject mode, bool IsTexture)
    {
        ModePaving M = new ModePaving();
        M.ModeName = mode.name;
        if (IsTexture)
        {
            M.ModeLocalScale = mode.transform.localScale;
            M.ModeTexture = mode.GetComponent<MeshRenderer>().material.mainTexture;
            M.PavingPropertie = PavingProperties[mode.name];
        }
        // Tiling and offsets for both the main and _ZhuanFeng textures are always recorded, so a
        // restore puts back any drag offset too.
        M.Meshenable = mode.GetComponent<MeshRenderer>().enabled;
        M.Tiling = mode.GetComponent<MeshRenderer>().material.mainTextureScale;
        M.Offset = mode.GetComponent<MeshRenderer>().material.mainTextureOffset;
        M.ZFTiling = mode.GetComponent<MeshRenderer>().material.GetTextureScale("_ZhuanFeng");
        M.ZFOffset = mode.GetComponent<MeshRenderer>().material.GetTextureOffset("_ZhuanFeng");

        return M;
    }

    /// <summary>
    /// Puts back the before snapshot on the object found by name under the mode's parent, including
    /// its paving string, so reapplying the same paving is not skipped.
    /// </summary>
    public void UndoModePaving()
    {
        if (ProZhuan != null)
        {
            ModePaving X = (ModePaving)ProZhuan;
            // The object is looked up by name, so it must still exist under that parent with an
            // unchanged name.
            GameObject GO = ModeStaticClass.ModeClass.transform.parent.Find(X.ModeName).gameObject;
            GO.GetComponent<MeshRenderer>().material.mainTexture = X.ModeTexture;
            GO.GetComponent<MeshRenderer>().enabled = X.Meshenable;
            GO.GetComponent<MeshRenderer>().material.mainTextureScale = X.Tiling;
            GO.GetComponent<MeshRenderer>().material.mainTextureOffset = X.Offset;
            GO.GetComponent<MeshRenderer>().material.SetTextureScale("_ZhuanFeng", X.ZFTiling);
            GO.GetComponent<MeshRenderer>().material.SetTextureOffset("_ZhuanFeng", X.ZFOffset);
            GO.transform.localScale = X.ModeLocalScale;
            PavingProperties[X.ModeName] = X.PavingPropertie;
        }
    }

    /// <summary>
    /// Reapplies the after snapshot from NextZhuan in the same way as undo, restoring the state the
    /// last paving produced.
    /// </summary>
    public void ReductionModePaving()
    {
        if (ProZhuan != null)
        {
            ModePaving X = (ModePaving)NextZhuan;
            GameObject GO = ModeStaticClass.ModeClass.transform.parent.Find(X.ModeName).gameObject;
            GO.GetComponent<MeshRenderer>().material.mainTexture = X.ModeTexture;
            GO.GetComponent<MeshRenderer>().enabled = X.Meshenable;
            GO.GetComponent<MeshRenderer>().material.mainTextureScale = X.Tiling;
            GO.GetComponent<MeshRenderer>().material.mainTextureOffset = X.Offset;
            GO.GetComponent<MeshRenderer>().material.SetTextureScale("_ZhuanFeng", X.ZFTiling);
            GO.GetComponent<MeshRenderer>().material.SetTextureOffset("_ZhuanFeng", X.ZFOffset);
            GO.transform.localScale = X.ModeLocalScale;
            // Restoring the paving string keeps the duplicate check in step with what the object
            // shows.
            PavingProperties[X.ModeName] = X.PavingPropertie;
        }
    }
}
