/*
 * Arranges a tiled floor piece from named child meshes: a centre piece of size w by h, four square
 * corners of side BodaxianWidth, and four edge strips of that width along its sides. It also sets
 * each material's texture tiling from these sizes and the textures' pixel counts. Initialize must
 * run first, since it finds the children, swaps shaders, applies the ZFController settings,
 * assigns textures and lays everything out. After that, SetDaZhuanCut and Update re-run the
 * layout, with Update polling the public fields every frame so that changes to w, h, Angle,
 * BodaxianWidth or the three textures take effect.
 */
using UnityEngine;

public class PinhuaChildPosition : MonoBehaviour {
    public Transform leftup;
    public Transform rightup;
    public Transform leftbottom;
    public Transform rightbottom;

    public Transform centen;
    public Transform centenup;
    public Transform centenbottom;
    public Transform centenleft;
    public Transform centenright;
    public Transform centenzf;

    public float w; //宽度
    public float h; //高度
    public Texture2D Zhuanjiao;
    public Texture2D Bodaxian;
    public Texture2D Huapian;
    public float BodaxianWidth = 0.15f;
    public bool IsDaZhuanCut;
    public float Angle;
    /// <summary>
    /// NonSerialized keeps these two indices out of Unity serialization. Initialize passes them by
    /// value to ZFController, while SetZhuanFeng passes them by ref so ZFController can overwrite
    /// them and ChamferId.
    /// </summary>
    [System.NonSerialized]
    public int ZFIndex;//折覆的Index
    [System.NonSerialized]
    public int ZFColorIndex;//折覆颜色的index
    public string ChamferId = string.Empty;

    public void Initialize()
    {
        // Every child but centenzf must exist under these exact names, since the rest of this
        // method and CalculationOfposition use them without null checks.
        leftup = transform.FindChild("leftup");
        rightup = transform.FindChild("rightup");
        leftbottom = transform.FindChild("leftbottom");
        rightbottom = transform.FindChild("rightbottom");

        centen = transform.FindChild("centen");
        centenup = transform.FindChild("centenup");
        centenbottom = transform.FindChild("centenbottom");
        centenleft = transform.FindChild("centenleft");
        centenright = transform.FindChild("centenright");
        centenzf = transform.FindChild("centenzf");
        if (centenzf != null)
        {
            // Destroy is deferred to the end of the frame, so centenzf still appears in the child
            // loop below and gets its shader reassigned like the rest.
            Destroy(centenzf.gameObject);
        }
        centen.localScale = new Vector3(w, 0.01f, h);
        // Reading .material gives each renderer its own material instance, so the shader and
        // tiling changes here and later affect only this piece. The centre gets MyShader/PHZhuan,
        // and every other child is rebound to whatever Shader.Find returns for its current shader
        // name, so each child needs a MeshRenderer.
        for (int i = 0; i < this.transform.childCount; i++)
        {
            if (this.transform.GetChild(i).name == "centen")
            {
                this.transform.GetChild(i).GetComponent<MeshRenderer>().material.shader = Shader.Find("MyShader/PHZhuan");
            }
            else
            {
                this.transform.GetChild(i).GetComponent<MeshRenderer>().material.shader = Shader.Find(this.transform.GetChild(i).GetComponent<MeshRenderer>().material.shader.name);
            }
        }

        Material m = centen.GetComponent<MeshRenderer>().material;
        // The centre material is used only after its shader swap, so the settings land on the
        // PHZhuan shader.
        ZFController.Init.SetZhuanFeng(m, ZFIndex, ZFColorIndex, ChamferId);//设置折覆

        SetTexture();
        CalculationOfposition();
    }

    public void SetDaZhuanCut(bool _isDaZhuanCut)
    {
        IsDaZhuanCut = _isDaZhuanCut;
        CalculationOfposition();
    }

    /// <summary>
    /// 计算定位数据
    /// </summary>
    void CalculationOfposition()
    {
        //定位数据  
        centen.localScale = new Vector3(w, 0.01f, h);

        #region 计算 四个角度边框的尺寸,大小边框等高

        // With IsDaZhuanCut the corner texture repeats by its pixel size: BodaxianWidth 0.15 on a
        // 300-pixel Zhuanjiao gives 0.15×1000/300 = 0.5, times PinhuaScale. Otherwise the texture
        // is stretched once over the corner.
        float BodaxianscaleX, BodaxianScaleY;
        if (IsDaZhuanCut)
        {
            BodaxianscaleX = (BodaxianWidth * 1000.0f) / Zhuanjiao.width * ImageTool.PinhuaScale();
            BodaxianScaleY = (BodaxianWidth * 1000.0f) / Zhuanjiao.height * ImageTool.PinhuaScale();
        }
        else
        {
            BodaxianscaleX = 1;
            BodaxianScaleY = 1;
        }
        leftup.localScale = new Vector3(BodaxianWidth, leftup.localScale.y, BodaxianWidth);
        leftup.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2( BodaxianscaleX, BodaxianScaleY);
        // Each corner sits half a corner plus half the centre away on both axes, so it touches the
        // centre's corner: w 1 and BodaxianWidth 0.15 give x = -(0.15+1)/2 = -0.575.
        leftup.localPosition = new Vector3(-(leftup.localScale.x + centen.localScale.x) / 2.0f, 0, (leftup.localScale.z + centen.localScale.z) / 2.0f);
        rightup.localScale = new Vector3(BodaxianWidth, rightup.localScale.y, BodaxianWidth);
        rightup.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2( BodaxianscaleX, BodaxianScaleY);
        rightup.localPosition = new Vector3((rightup.localScale.x + centen.localScale.x) / 2.0f, 0, (rightup.localScale.z + centen.localScale.z) / 2.0f);

        leftbottom.localScale = new Vector3(BodaxianWidth, leftbottom.localScale.y, BodaxianWidth);
        leftbottom.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(BodaxianscaleX, BodaxianScaleY);
        leftbottom.localPosition = new Vector3(-(leftbottom.localScale.x + centen.localScale.x) / 2.0f, 0, -(leftbottom.localScale.z + centen.localScale.z) / 2.0f);

        rightbottom.localScale = new Vector3(BodaxianWidth, rightbottom.localScale.y, BodaxianWidth);
        rightbottom.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(BodaxianscaleX, BodaxianScaleY);
        rightbottom.localPosition = new Vector3((rightbottom.localScale.x + centen.localScale.x) / 2.0f, 0, -(rightbottom.localScale.z + centen.localScale.z) / 2.0f);

        centen.localPosition = new Vector3(0, 0, 0);

        #endregion

        #region 计算中间花片的尺寸

        float Chuizhiscale, Shuipingscale;

        // A Huapian whose name contains Default repeats once per 0.8 units, so a centre 1.6 wide
        // tiles it 2 times; other textures tile by pixel size, as the corners do.
        if (Huapian.name.Contains("Default"))
        {
            Chuizhiscale = (centen.localScale.x) / 0.800f;
            Shuipingscale = (centen.localScale.z) / 0.800f;
        }
        else
        {
            Chuizhiscale = (centen.localScale.x * 1000.0f) / Huapian.width*ImageTool.PinhuaScale();
            Shuipingscale = (centen.localScale.z * 1000.0f) / Huapian.height*ImageTool.PinhuaScale();
        }
        centen.GetComponent<Renderer>().material.mainTextureScale = new Vector2(Chuizhiscale, Shuipingscale);
        // Update compares this _Angle value with Angle each frame to decide whether to lay out
        // again.
        centen.GetComponent<MeshRenderer>().material.SetFloat("_Angle", Angle);
        #endregion

        #region 计算波打线
        // The top strip spans the centre's width and sits just above it in z. Its texture repeats
        // along its length, and across its BodaxianWidth only with IsDaZhuanCut.
        centenup.localScale = new Vector3(centen.localScale.x, centenup.localScale.y, BodaxianWidth);
        centenup.localPosition = new Vector3(0, 0, (centenup.localScale.z + centen.localScale.z) / 2.0f);
        if (IsDaZhuanCut)
        {
            if (Bodaxian.name.Contains("Default"))
            {
                Chuizhiscale = (centenup.localScale.x) / 0.800f;
                Shuipingscale = (BodaxianWidth * 1000.0f) / Bodaxian.height * ImageTool.PinhuaScale();
            }
            else
            {
                Chuizhiscale = centenup.localScale.x * 1000.0f / Bodaxian.width * ImageTool.PinhuaScale();
                Shuipingscale = (BodaxianWidth * 1000.0f) / Bodaxian.height * ImageTool.PinhuaScale();
            }
        }
        else
        {
            if (Bodaxian.name.Contains("Default"))
            {
                Chuizhiscale = (centenup.localScale.x) / 0.800f;
                Shuipingscale = 1;
            }
            else
            {
                Chuizhiscale = (centenup.localScale.x * 1000.0f) / Bodaxian.width * ImageTool.PinhuaScale();
                Shuipingscale = 1;
            }
        }

        centenup.GetComponent<Renderer>().material.mainTextureScale = new Vector2(Chuizhiscale, Shuipingscale);

        centenbottom.localScale = new Vector3(centen.localScale.x, centenbottom.localScale.y, BodaxianWidth);
        centenbottom.localPosition = new Vector3(0, 0, -(centenbottom.localScale.z + centen.localScale.z) / 2.0f);
        // The bottom strip has the same length as the top one, so it reuses the top's tiling
        // values unchanged.
        centenbottom.GetComponent<Renderer>().material.mainTextureScale = new Vector2(Chuizhiscale, Shuipingscale);

        // The left strip's x scale takes the centre's z size as its length, while its x offset
        // uses its own z scale, BodaxianWidth, so it sits flush beside the centre.
        centenleft.localScale = new Vector3(centen.localScale.z, centenleft.localScale.y, BodaxianWidth);
        centenleft.localPosition = new Vector3(-(centenleft.localScale.z + centen.localScale.x) / 2.0f, 0, 0);
        if (IsDaZhuanCut)
        {
            if (Bodaxian.name.Contains("Default"))
            {
                Chuizhiscale = (centenleft.localScale.x) / 0.800f;
                Shuipingscale = (BodaxianWidth * 1000.0f) / Bodaxian.height * ImageTool.PinhuaScale();
            }
            else
            {
                Chuizhiscale = (centenleft.localScale.x * 1000.0f) / Bodaxian.width * ImageTool.PinhuaScale();
                Shuipingscale = (BodaxianWidth * 1000.0f) / Bodaxian.height * ImageTool.PinhuaScale();
            }
        }
        else
        {
            if (Bodaxian.name.Contains("Default"))
            {
                Chuizhiscale = (centenleft.localScale.x) / 0.800f;
                Shuipingscale = 1;
            }
            else
            {
                Chuizhiscale = (centenleft.localScale.x * 1000.0f) / Bodaxian.width * ImageTool.PinhuaScale();
                Shuipingscale =1;
            }
        }
        centenleft.GetComponent<Renderer>().material.mainTextureScale = new Vector2(Chuizhiscale, Shuipingscale);

        centenright.localScale = new Vector3(centen.localScale.z, centenright.localScale.y, BodaxianWidth);
        centenright.localPosition = new Vector3((centenright.localScale.z + centen.localScale.x) / 2.0f, 0, 0);
        centenright.GetComponent<Renderer>().material.mainTextureScale = new Vector2(Chuizhiscale, Shuipingscale);

        // The collider covers the centre plus one corner width on each side: w 1, h 2 and width
        // 0.15 give 1.3 by 2.3.
        this.GetComponent<BoxCollider>().size = new Vector3(centen.localScale.x + leftup.localScale.x * 2.0f, 0.01f, centen.localScale.z + leftup.localScale.z * 2.0f);

        #endregion
    }

    //设置贴图
    void SetTexture()
    {
        // Repeat wrapping makes tiling values above 1 repeat the strip and centre textures instead
        // of stretching their edge pixels.
        Bodaxian.wrapMode = TextureWrapMode.Repeat;
        Huapian.wrapMode = TextureWrapMode.Repeat;
        leftup.GetComponent<Renderer>().material.mainTexture = Zhuanjiao;
        rightup.GetComponent<Renderer>().material.mainTexture = Zhuanjiao;
        leftbottom.GetComponent<Renderer>().material.mainTexture = Zhuanjiao;
        rightbottom.GetComponent<Renderer>().material.mainTexture = Zhuanjiao;
        centenup.GetComponent<Renderer>().material.mainTexture = Bodaxian;
        centenbottom.GetComponent<Renderer>().material.mainTexture = Bodaxian;
        centenleft.GetComponent<Renderer>().material.mainTexture = Bodaxian;
        centenright.GetComponent<Renderer>().material.mainTexture = Bodaxian;
        centen.GetComponent<Renderer>().material.mainTexture = Huapian;
    }

    //设置折覆
    void SetZhuanFeng()
    {
        //用花片表面的材质球
        Material material = centen.GetComponent<MeshRenderer>().material;
        // Unlike in Initialize, the ref arguments here let ZFController write back its chosen
        // indices and ChamferId.
        ZFController.Init.SetZhuanFeng(material, ref ZFIndex, ref ZFColorIndex,ref ChamferId);
    }

    void Update()
    {
        // Nothing runs until centen is set, normally by Initialize. Each check compares the live
        // objects against the fields, and because CalculationOfposition writes exactly those
        // values, one change triggers one recompute and then settles.
        if (centen != null)
        {
            if (centen.transform.localScale.x != this.w || centen.transform.localScale.z != this.h || centen.GetComponent<MeshRenderer>().material.GetFloat("_Angle") != Angle || leftup.localScale.x!= BodaxianWidth)
            {
                CalculationOfposition();
            }
            // A new Huapian also reapplies the ZFController settings, then the textures and
            // layout.
            if (centen.GetComponent<MeshRenderer>().material.mainTexture!=Huapian)
            {
                SetZhuanFeng();
                SetTexture();
                CalculationOfposition();
            }
            // Only the corners and the top strip are compared; a new Zhuanjiao or Bodaxian needs
            // just the textures and tiling redone.
            if (leftup.GetComponent<Renderer>().material.mainTexture != Zhuanjiao || centenup.GetComponent<Renderer>().material.mainTexture != Bodaxian)
            {
                SetTexture();
                CalculationOfposition();
            }
        }
    }
}
