/*
 * Builds a rectangular floor piece out of child tiles: a center field sized w by h, a square
 * corner tile at each corner, three border strips along each side, and a BoxCollider on the root
 * that covers all of it. Initialize finds the children by name, removes any old centenzf child,
 * sets shaders, hands the center material to ZFController, assigns textures and then runs the
 * layout. CalculationOfposition sets each child's scale, position and texture tiling from w, h,
 * BodaxianWidth and the pixel sizes of the textures, multiplied by ImageTool.PinhuaScale. Each
 * frame, Update compares the children with the public fields and redoes the textures or the layout
 * when they differ. It does nothing while centen is null.
 */
using UnityEngine;

public class Pinhua2ChildPosition : MonoBehaviour
{
    /// <summary>
    /// 左上转角
    /// </summary>
    public Transform leftup;
    /// <summary>
    /// 右上
    /// </summary>
    public Transform rightup;
    /// <summary>
    /// 左下
    /// </summary>
    public Transform leftbottom;
    /// <summary>
    /// 右下
    /// </summary>
    public Transform rightbottom;
    /// <summary>
    /// 中间
    /// </summary>
    public Transform centen;
    /// <summary>
    /// 中间
    /// </summary>
    public Transform centenupleft;
    /// <summary>
    /// 中间
    /// </summary>
    public Transform centenupcenten;
    /// <summary>
    /// 中间
    /// </summary>
    public Transform centenupright;
    /// <summary>
    /// 中间
    /// </summary>
    public Transform centenbottomleft;
    /// <summary>
    /// 中间
    /// </summary>
    public Transform centenbottomcenten;
    /// <summary>
    /// 中间
    /// </summary>
    public Transform centenbottomright;
    /// <summary>
    /// 中间
    /// </summary>
    public Transform centenleftup;
    /// <summary>
    /// 中间
    /// </summary>
    public Transform centenleftcenten;
    /// <summary>
    /// 中间
    /// </summary>
    public Transform centenleftbottom;
    /// <summary>
    /// 中间
    /// </summary>
    public Transform centenrightup;
    /// <summary>
    /// 中间
    /// </summary>
    public Transform centenrightcenten;
    /// <summary>
    /// 中间
    /// </summary>
    public Transform centenrightbottom;
    /// <summary>
    /// 中间
    /// </summary>
    public Transform centenzf;

    public static LayerMask huapianLayer;

    /// <summary>
    /// 宽度--Get的方法会用到
    /// </summary>
    public float w;
    /// <summary>
    /// 高度--Get的方法会用到
    /// </summary>
    public float h;
    /// <summary>
    /// 转角图片
    /// </summary>
    public Texture2D Zhuanjiao;
    /// <summary>
    /// Thickness of the border strips and side length of the square corner tiles, in local units.
    /// It is multiplied by 1000 and divided by a texture's pixel size to get tiling. For example,
    /// 0.15 * 1000 / 300 px = 0.5 repeats when PinhuaScale is 1.
    /// </summary>
    public float BodaxianWidth = 0.15f;

    /// <summary>
    /// 波打线横图片
    /// </summary>
    public Texture2D Bodaxian;
    /// <summary>
    /// 波打线竖图片
    /// </summary>
    public Texture2D Bodaxian2;
    /// <summary>
    /// 花片图片
    /// </summary>
    public Texture2D Huapian;
    /// <summary>
    /// 花片角度
    /// </summary>
    public float Angle;

    /// <summary>
    /// 是否开启大转角切除
    /// </summary>
    public bool IsDaZhuanCut;

    /// <summary>
    /// Not serialized, so the value is not stored with the scene or prefab. Initialize passes it to
    /// ZFController by value. SetZhuanFeng passes it by ref, so that call can write a new value
    /// back.
    /// </summary>
    [System.NonSerialized]
    public int ZFIndex;
    [System.NonSerialized]
    public int ZFColorIndex;

    /// <summary>
    /// Passed to ZFController together with ZFIndex and ZFColorIndex, by value in Initialize and by
    /// ref in SetZhuanFeng.
    /// </summary>
    public string ChamferId = string.Empty;

    /// <summary>
    /// Must run before the piece is used. Every named child except centenzf has to exist, because
    /// FindChild returns null for a missing name and the later calls on it would throw. Set w, h
    /// and the textures before calling this, since the layout at the end reads them.
    /// </summary>
    public void Initialize()
    {
        //转角
        leftup = this.transform.FindChild("leftup");
        rightup = this.transform.FindChild("rightup");
        leftbottom = this.transform.FindChild("leftbottom");
        rightbottom = this.transform.FindChild("rightbottom");
        //波打线
        centen = this.transform.FindChild("centen");
        // The twelve border strips are named by side and then by position along that side. Each
        // side has two end pieces and one middle piece.
        centenupleft = this.transform.FindChild("centenupleft");
        centenupcenten = this.transform.FindChild("centenupcenten");
        centenupright = this.transform.FindChild("centenupright");
        centenbottomleft = this.transform.FindChild("centenbottomleft");
        centenbottomcenten = this.transform.FindChild("centenbottomcenten");
        centenbottomright = this.transform.FindChild("centenbottomright");
        centenleftup = this.transform.FindChild("centenleftup");
        centenleftcenten = this.transform.FindChild("centenleftcenten");
        centenleftbottom = this.transform.FindChild("centenleftbottom");
        centenrightup = this.transform.FindChild("centenrightup");
        centenrightcenten = this.transform.FindChild("centenrightcenten");
        centenrightbottom = this.transform.FindChild("centenrightbottom");
        //转缝
        centenzf = transform.FindChild("centenzf");
        // centenzf is optional and is removed if present. Destroy only takes effect at the end of
        // the frame, so the child is still counted by childCount in the loop below and also needs
        // a MeshRenderer.
        if (centenzf != null)
        {
            Destroy(centenzf.gameObject);
        }

        //用Get来设置空间的宽高
        centen.localScale = new Vector3(w, 0.01f, h);
        // Reading Renderer.material gives each child its own material instance. The shader changes
        // below therefore affect only this piece.
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).name == "centen")
            {
                // The center field gets the PHZhuan shader. Shader.Find returns null if that
                // shader is not available at runtime.
                transform.GetChild(i).GetComponent<MeshRenderer>().material.shader = Shader.Find("MyShader/PHZhuan");
            }
            else
            {
                // Every other child has its current shader looked up by name and assigned again on
                // its own material instance.
                transform.GetChild(i).GetComponent<MeshRenderer>().material.shader = Shader.Find(transform.GetChild(i).GetComponent<MeshRenderer>().material.shader.name);
            }
        }
        // Read after the shader loop, so the material handed to ZFController already uses the
        // PHZhuan shader.
        Material zhuanfaMat = centen.GetComponent<MeshRenderer>().material;
        ZFController.Init.SetZhuanFeng(zhuanfaMat, ZFIndex, ZFColorIndex, ChamferId);
        // Textures are assigned before the layout. This way the texture checks in Update already
        // match after Initialize and do not trigger another pass.
        SetTexture();
        CalculationOfposition();
    }

    /// <summary>
    /// Switches how the corners and border strips tile their textures, then lays the piece out
    /// again right away. Update does not compare IsDaZhuanCut, so changing the field directly would
    /// not redo the layout.
    /// </summary>
    public void SetDaZhuanCut(bool _isDaZhuanCut)
    {
        IsDaZhuanCut = _isDaZhuanCut;
        CalculationOfposition();
    }

    /// <summary>
    /// 大小计算
    /// </summary>
    private void CalculationOfposition()
    {
        //用Get来设置空间的宽高
        centen.localScale = new Vector3(w, 0.01f, h);
        //转角
        float scalex;
        float scaley;
        //方波转角
        if (IsDaZhuanCut)
        {
            // With the cut enabled, a corner shows only part of its texture. The share is its
            // width in units * 1000 / texture pixels * PinhuaScale. For example, 0.15 * 1000 / 300
            // = 0.5 of the texture per axis. Without the cut, tiling is 1 and the whole texture is
            // stretched over the corner.
            scalex = BodaxianWidth * 1000 / Zhuanjiao.width * ImageTool.PinhuaScale();
            scaley = BodaxianWidth * 1000 / Zhuanjiao.height * ImageTool.PinhuaScale();
        }
        else
        {
            scalex = 1;
            scaley = 1;
        }
        // Corners are squares of BodaxianWidth on x and z, and their y scale is kept. Each corner
        // is centered half a corner plus half the field away from the middle, so it touches the
        // field's corner from outside. For example, w=2, h=1, width 0.15 puts leftup at (-1.075,
        // 0, 0.575).
        leftup.localScale = new Vector3(BodaxianWidth, leftup.localScale.y, BodaxianWidth);
        leftup.GetComponent<Renderer>().material.mainTextureScale = new Vector2(scalex, scaley);
        leftup.localPosition = new Vector3(-(leftup.localScale.x + centen.localScale.x) / 2, 0, (leftup.localScale.z + centen.localScale.z) / 2);
        rightup.localScale = new Vector3(BodaxianWidth, rightup.localScale.y, BodaxianWidth);
        rightup.GetComponent<Renderer>().material.mainTextureScale = new Vector2(scalex, scaley);
        rightup.localPosition = new Vector3((rightup.localScale.x + centen.localScale.x) / 2, 0, (rightup.localScale.z + centen.localScale.z) / 2);
        leftbottom.localScale = new Vector3(BodaxianWidth, leftbottom.localScale.y, BodaxianWidth);
        leftbottom.GetComponent<Renderer>().material.mainTextureScale = new Vector2(scalex, scaley);
        leftbottom.localPosition = new Vector3(-(leftbottom.localScale.x + centen.localScale.x) / 2, 0, -(leftbottom.localScale.z + centen.localScale.z) / 2);
        rightbottom.localScale = new Vector3(BodaxianWidth, rightbottom.localScale.y, BodaxianWidth);
        rightbottom.GetComponent<Renderer>().material.mainTextureScale = new Vector2(scalex, scaley);
        rightbottom.localPosition = new Vector3((rightbottom.localScale.x + centen.localScale.x) / 2, 0, -(rightbottom.localScale.z + centen.localScale.z) / 2);
        //波打线和花片
        centen.localPosition = new Vector3(0, 0, 0);
        //花片
        if (Huapian.name.Contains("Default"))
        {
            // For a texture whose name contains "Default", the center repeats once per 0.8 units,
            // so w=2 gives 2.5 repeats. Other textures use pixel size: 2 * 1000 / 800 px = 2.5
            // when PinhuaScale is 1.
            scalex = centen.localScale.x / 0.8f;
            scaley = centen.localScale.z / 0.8f;
        }
        else
        {
            scalex = centen.localScale.x * 1000 / Huapian.width * ImageTool.PinhuaScale();
            scaley = centen.localScale.z * 1000 / Huapian.height * ImageTool.PinhuaScale();
        }
        centen.GetComponent<Renderer>().material.mainTextureScale = new Vector2(scalex, scaley);
        // Update compares this material value with Angle each frame, so changing Angle at runtime
        // causes a new layout.
        centen.GetComponent<MeshRenderer>().material.SetFloat("_Angle", Angle);
        //应该是波打线的方向 横向：上下
        if (IsDaZhuanCut)
        {
            // Tiling of the middle strip along the top and bottom. Its length is w/3 when w/3 <
            // 0.8 (w < 2.4), else w - 1.6, and it repeats once per 0.8 units. For example, w=3
            // gives 1.4 / 0.8 = 1.75, and w=1.5 gives 0.5 / 0.8 = 0.625. With the cut, scaley
            // follows the same pixel rule as the corners, using Bodaxian.height.
            scalex = (centen.localScale.x / 3f < 0.8f ? centen.localScale.x / 3f : centen.localScale.x - 0.8f * 2) / 0.8f;
            scaley = BodaxianWidth * 1000 / Bodaxian.height * ImageTool.PinhuaScale();
        }
        else
        {
            scalex = (centen.localScale.x / 3f < 0.8f ? centen.localScale.x / 3f : centen.localScale.x - 0.8f * 2) / 0.8f;
            scaley = 1;
        }
        //上下方波打线
        if (centen.localScale.x / 3f < 0.8f)
        {
            // Narrow case: the three pieces are each w/3 long, centered at -w/3, 0 and +w/3, so
            // together they cover exactly the field's width. The end pieces tile once along their
            // length; only the middle piece uses scalex.
            centenupleft.localScale = new Vector3(centen.localScale.x / 3f, centenupleft.localScale.y, BodaxianWidth);
            centenupleft.localPosition = new Vector3(-centen.localScale.x / 3f, 0, (centenupleft.localScale.z + centen.localScale.z) / 2);
            centenupleft.GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, scaley);
            centenupcenten.localScale = new Vector3(centen.localScale.x / 3f, centenupcenten.localScale.y, BodaxianWidth);
            centenupcenten.localPosition = new Vector3(0, 0, (centenupcenten.localScale.z + centen.localScale.z) / 2);
            centenupcenten.GetComponent<Renderer>().material.mainTextureScale = new Vector2(scalex, scaley);
            centenupright.localScale = new Vector3(centen.localScale.x / 3f, centenupright.localScale.y, BodaxianWidth);
            centenupright.localPosition = new Vector3(centen.localScale.x / 3f, 0, (centenupright.localScale.z + centen.localScale.z) / 2);
            centenupright.GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, scaley);

            centenbottomleft.localScale = new Vector3(centen.localScale.x / 3f, centenbottomleft.localScale.y, BodaxianWidth);
            centenbottomleft.localPosition = new Vector3(-centen.localScale.x / 3f, 0, -(centenbottomleft.localScale.z + centen.localScale.z) / 2);
            centenbottomleft.GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, scaley);
            centenbottomcenten.localScale = new Vector3(centen.localScale.x / 3f, centenbottomcenten.localScale.y, BodaxianWidth);
            centenbottomcenten.localPosition = new Vector3(0, 0, -(centenbottomcenten.localScale.z + centen.localScale.z) / 2);
            centenbottomcenten.GetComponent<Renderer>().material.mainTextureScale = new Vector2(scalex, scaley);
            centenbottomright.localScale = new Vector3(centen.localScale.x / 3f, centenbottomright.localScale.y, BodaxianWidth);
            centenbottomright.localPosition = new Vector3(centen.localScale.x / 3f, 0, -(centenbottomright.localScale.z + centen.localScale.z) / 2);
            centenbottomright.GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, scaley);
        }
        else
        {
            // Wide case: the end pieces are fixed at 0.8 and centered 0.4 in from each edge, and
            // the middle fills the remaining w - 1.6. For example, w=3 gives ends spanning 0.7 to
            // 1.5 on each side and a middle from -0.7 to 0.7. At w=2.4 both cases give three 0.8
            // pieces, so the layout has no jump at the threshold.
            centenupleft.localScale = new Vector3(0.8f, centenupleft.localScale.y, BodaxianWidth);
            centenupleft.localPosition = new Vector3(-(centen.localScale.x / 2 - 0.8f / 2), 0, (centenupleft.localScale.z + centen.localScale.z) / 2);
            centenupleft.GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, scaley);
            centenupcenten.localScale = new Vector3(centen.localScale.x - 0.8f * 2, centenupcenten.localScale.y, BodaxianWidth);
            centenupcenten.localPosition = new Vector3(0, 0, (centenupcenten.localScale.z + centen.localScale.z) / 2);
            centenupcenten.GetComponent<Renderer>().material.mainTextureScale = new Vector2(scalex, scaley);
            centenupright.localScale = new Vector3(0.8f, centenupright.localScale.y, BodaxianWidth);
            centenupright.localPosition = new Vector3(centen.localScale.x / 2 - 0.8f / 2, 0, (centenupright.localScale.z + centen.localScale.z) / 2);
            centenupright.GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, scaley);

            centenbottomleft.localScale = new Vector3(0.8f, centenbottomleft.localScale.y, BodaxianWidth);
            centenbottomleft.localPosition = new Vector3(-(centen.localScale.x / 2 - 0.8f / 2), 0, -(centenbottomleft.localScale.z + centen.localScale.z) / 2);
            centenbottomleft.GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, scaley);
            centenbottomcenten.localScale = new Vector3(centen.localScale.x - 0.8f * 2, centenbottomcenten.localScale.y, BodaxianWidth);
            centenbottomcenten.localPosition = new Vector3(0, 0, -(centenbottomcenten.localScale.z + centen.localScale.z) / 2);
            centenbottomcenten.GetComponent<Renderer>().material.mainTextureScale = new Vector2(scalex, scaley);
            centenbottomright.localScale = new Vector3(0.8f, centenbottomright.localScale.y, BodaxianWidth);
            centenbottomright.localPosition = new Vector3(centen.localScale.x / 2 - 0.8f / 2, 0, -(centenbottomright.localScale.z + centen.localScale.z) / 2);
            centenbottomright.GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, scaley);
        }
        //应该是波打线的方向 竖向：左右
        if (IsDaZhuanCut)
        {
            // Same length and tiling rule for the left and right sides, using h instead of w.
            scalex = (centen.localScale.z / 3f < 0.8f ? centen.localScale.z / 3f : centen.localScale.z - 0.8f * 2) / 0.8f;
            scaley = BodaxianWidth * 1000 / Bodaxian.height * ImageTool.PinhuaScale();
        }
        else
        {
            scalex = (centen.localScale.z / 3f < 0.8f ? centen.localScale.z / 3f : centen.localScale.z - 0.8f * 2) / 0.8f;
            scaley = 1;
        }
        //左右方波打线
        if (centen.localScale.z / 3f < 0.8f)
        {
            // The strip length goes into local scale x, while the pieces are spaced along the
            // parent's z. The x offset uses scale z, the strip width. The layout therefore expects
            // these children to be turned a quarter turn so that their x runs along the side.
            centenleftup.localScale = new Vector3(centen.localScale.z / 3f, centenleftup.localScale.y, BodaxianWidth);
            centenleftup.localPosition = new Vector3(-(centenleftup.localScale.z + centen.localScale.x) / 2, 0, centen.localScale.z / 3f);
            centenleftup.GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, scaley);
            centenleftcenten.localScale = new Vector3(centen.localScale.z / 3f, centenleftcenten.localScale.y, BodaxianWidth);
            centenleftcenten.localPosition = new Vector3(-(centenleftcenten.localScale.z + centen.localScale.x) / 2, 0, 0);
            centenleftcenten.GetComponent<Renderer>().material.mainTextureScale = new Vector2(scalex, scaley);
            centenleftbottom.localScale = new Vector3(centen.localScale.z / 3f, centenleftbottom.localScale.y, BodaxianWidth);
            centenleftbottom.localPosition = new Vector3(-(centenleftbottom.localScale.z + centen.localScale.x) / 2, 0, -centen.localScale.z / 3f);
            centenleftbottom.GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, scaley);

            centenrightup.localScale = new Vector3(centen.localScale.z / 3f, centenrightup.localScale.y, BodaxianWidth);
            centenrightup.localPosition = new Vector3((centenrightup.localScale.z + centen.localScale.x) / 2, 0, centen.localScale.z / 3f);
            centenrightup.GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, scaley);
            centenrightcenten.localScale = new Vector3(centen.localScale.z / 3f, centenrightcenten.localScale.y, BodaxianWidth);
            centenrightcenten.localPosition = new Vector3((centenrightcenten.localScale.z + centen.localScale.x) / 2, 0, 0);
            centenrightcenten.GetComponent<Renderer>().material.mainTextureScale = new Vector2(scalex, scaley);
            centenrightbottom.localScale = new Vector3(centen.localScale.z / 3f, centenrightbottom.localScale.y, BodaxianWidth);
            centenrightbottom.localPosition = new Vector3((centenrightbottom.localScale.z + centen.localScale.x) / 2, 0, -centen.localScale.z / 3f);
            centenrightbottom.GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, scaley);
        }
        else
        {
            // Wide case on the vertical sides: ends of 0.8 centered at ±(h/2 - 0.4), with the
            // middle h - 1.6 long.
            centenleftup.localScale = new Vector3(0.8f, centenleftup.localScale.y, BodaxianWidth);
            centenleftup.localPosition = new Vector3(-(centenleftup.localScale.z + centen.localScale.x) / 2, 0, centen.localScale.z / 2 - 0.8f / 2);
            centenleftup.GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, scaley);
            centenleftcenten.localScale = new Vector3(centen.localScale.z - 0.8f * 2, centenleftcenten.localScale.y, BodaxianWidth);
            centenleftcenten.localPosition = new Vector3(-(centenleftcenten.localScale.z + centen.localScale.x) / 2, 0, 0);
            centenleftcenten.GetComponent<Renderer>().material.mainTextureScale = new Vector2(scalex, scaley);
            centenleftbottom.localScale = new Vector3(0.8f, centenleftbottom.localScale.y, BodaxianWidth);
            centenleftbottom.localPosition = new Vector3(-(centenleftbottom.localScale.z + centen.localScale.x) / 2, 0, -(centen.localScale.z / 2 - 0.8f / 2));
            centenleftbottom.GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, scaley);

            centenrightup.localScale = new Vector3(0.8f, centenrightup.localScale.y, BodaxianWidth);
            centenrightup.localPosition = new Vector3((centenrightup.localScale.z + centen.localScale.x) / 2, 0, centen.localScale.z / 2 - 0.8f / 2);
            centenrightup.GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, scaley);
            centenrightcenten.localScale = new Vector3(centen.localScale.z - 0.8f * 2, centenrightcenten.localScale.y, BodaxianWidth);
            centenrightcenten.localPosition = new Vector3((centenrightcenten.localScale.z + centen.localScale.x) / 2, 0, 0);
            centenrightcenten.GetComponent<Renderer>().material.mainTextureScale = new Vector2(scalex, scaley);
            centenrightbottom.localScale = new Vector3(0.8f, centenrightbottom.localScale.y, BodaxianWidth);
            centenrightbottom.localPosition = new Vector3((centenrightbottom.localScale.z + centen.localScale.x) / 2, 0, -(centen.localScale.z / 2 - 0.8f / 2));
            centenrightbottom.GetComponent<Renderer>().material.mainTextureScale = new Vector2(1, scaley);
        }
        // The collider spans the field plus one corner on each side, with 0.01 height. For
        // example, w=2, h=1, width 0.15 gives 2.3 by 1.3. The root must have a BoxCollider.
        this.transform.GetComponent<BoxCollider>().size = new Vector3(centen.localScale.x + leftup.localScale.x * 2, 0.01f, centen.localScale.z + leftup.localScale.z * 2);
    }

    /// <summary>
    /// 贴图设置
    /// </summary>
    private void SetTexture()
    {
        //贴图重复归位
        Bodaxian.wrapMode = TextureWrapMode.Repeat;
        // Repeat is needed because the center and border tiling values can exceed 1.
        Huapian.wrapMode = TextureWrapMode.Repeat;
        //设置转角贴图
        leftup.GetComponent<Renderer>().material.mainTexture = Zhuanjiao;
        rightup.GetComponent<Renderer>().material.mainTexture = Zhuanjiao;
        leftbottom.GetComponent<Renderer>().material.mainTexture = Zhuanjiao;
        rightbottom.GetComponent<Renderer>().material.mainTexture = Zhuanjiao;
        //设置波打线贴图
        centenupleft.GetComponent<Renderer>().material.mainTexture = Bodaxian;
        centenupcenten.GetComponent<Renderer>().material.mainTexture = Bodaxian2;
        centenupright.GetComponent<Renderer>().material.mainTexture = Bodaxian;
        centenbottomleft.GetComponent<Renderer>().material.mainTexture = Bodaxian;
        centenbottomcenten.GetComponent<Renderer>().material.mainTexture = Bodaxian2;
        centenbottomright.GetComponent<Renderer>().material.mainTexture = Bodaxian;
        centenleftup.GetComponent<Renderer>().material.mainTexture = Bodaxian;
        centenleftcenten.GetComponent<Renderer>().material.mainTexture = Bodaxian2;
        centenleftbottom.GetComponent<Renderer>().material.mainTexture = Bodaxian;
        centenrightup.GetComponent<Renderer>().material.mainTexture = Bodaxian;
        centenrightcenten.GetComponent<Renderer>().material.mainTexture = Bodaxian2;
        centenrightbottom.GetComponent<Renderer>().material.mainTexture = Bodaxian;
        //设置花片贴图
        centen.GetComponent<Renderer>().material.mainTexture = Huapian;
    }


    /// <summary>
    /// Unlike the call in Initialize, this one passes the three values by ref, so ZFController can
    /// update ZFIndex, ZFColorIndex and ChamferId. It is only reached from Update, when the center
    /// texture no longer matches Huapian.
    /// </summary>
    private void SetZhuanFeng()
    {
        Material zhuanfaMat = centen.GetComponent<MeshRenderer>().material;
        ZFController.Init.SetZhuanFeng(zhuanfaMat, ref ZFIndex, ref ZFColorIndex, ref ChamferId);
    }
    void Update()
    {
        if (centen != null)
        {
            // Exact float comparisons with the fields. CalculationOfposition sets each compared
            // value from its field (center scale, _Angle, corner width), so after one pass they
            // match and the layout is not repeated on later frames.
            if (centen.transform.localScale.x != this.w ||
                centen.transform.localScale.z != this.h ||
                 centen.GetComponent<MeshRenderer>().material.GetFloat("_Angle") != this.Angle ||
                leftup.localScale.x != BodaxianWidth)
            {
                CalculationOfposition();
            }
            // A new Huapian reapplies the ZFController setting to the center material, then
            // assigns the textures and redoes the layout.
            if (centen.GetComponent<MeshRenderer>().material.mainTexture != Huapian)
            {
                SetZhuanFeng();
                SetTexture();
                CalculationOfposition();
            }
            // A new corner texture or border texture is detected through these sample renderers,
            // and then all textures and the layout are applied again.
            if (leftup.GetComponent<Renderer>().material.mainTexture != Zhuanjiao
                || centenupleft.GetComponent<Renderer>().material.mainTexture != Bodaxian
                || centenupcenten.GetComponent<Renderer>().material.mainTexture != Bodaxian2)
            {
                SetTexture();
                CalculationOfposition();
            }
        }
    }
}
