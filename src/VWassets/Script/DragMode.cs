/*
 * Controls one placed product whose child "Zhuan" carries the material, with the main texture's
 * pixel size setting the product's size at 1000 pixels per unit. UpdateSize turns DefaultScale,
 * the ZhuanFeng flag, ZFIndex and the UV lock into the object's scale and the material's tiling;
 * the size setters and property setters all end by calling it. Update reads mouse or single-touch
 * input each frame. A press on this product's collider selects it and, in move mode, starts
 * dragging it over wall and floor surfaces. Release timing separates single clicks, which rotate
 * 45 degrees in rotate mode, from double clicks, which store this instance in ModeBase and open
 * the settings window. SetUp applies the same surface placement for a hit supplied by other code.
 */
using UnityEngine;

public class DragMode : MonoBehaviour
{
    Ray ray;
    RaycastHit hit;

    bool IsMove;
    float TempTime;
    /// <summary>
    /// Gap taken off width and height when ZhuanFeng is off; Start raises it to 0.0015 outside
    /// panoramic mode.
    /// </summary>
    float CutWidth = 0.0005f;

    /// <summary>
    /// Selects the size step in GetZhuanFengSize (1 to 5, anything else gives 0); UpdateSize passes
    /// it by ref to ZFController unless a plan is loading.
    /// </summary>
    [System.NonSerialized]
    public int ZFIndex = 0;
    [System.NonSerialized]
    public int ZFColorIndex = 0;
    public string ChamferId;
    /// <summary>
    /// Set to the product that was last double-clicked, just before the settings window opens.
    /// </summary>
    public static DragMode ModeBase;
    /// <summary>
    /// Full product size with width in x and height in z; zero means unset, and Start then fills it
    /// from the texture.
    /// </summary>
    public Vector3 DefaultScale = Vector3.zero;
    /// <summary>
    /// Normal of the last surface placed on; the product is only re-oriented when this changes.
    /// </summary>
    Vector3 OldhitNormal;

    /// <summary>
    /// User rotation in 45 degree steps added by Click, wrapping from 360 back to 0, and reapplied
    /// whenever the product lands on a new surface.
    /// </summary>
    public float Angle = 0;
    private bool _isLockUV = false;

    /// <summary>
    /// The setter reruns UpdateSize so tiling follows the lock at once.
    /// </summary>
    public bool IsLockUV
    {
        get { return _isLockUV; }
        set
        {
            _isLockUV = value;
            UpdateSize();
        }
    }
    private bool isZhuanFeng = true;
    public bool IsZhuanFeng
    {
        get { return isZhuanFeng; }
        set
        {
            isZhuanFeng = value;
            UpdateSize();
        }
    }

    /// <summary>
    /// When true, presses do not start a move and clicks do not rotate.
    /// </summary>
    public bool IsLockPosition = false;
    /// <summary>
    /// While true, UpdateSize sends the stored ZFIndex, ZFColorIndex and ChamferId to ZFController
    /// instead of passing them by ref; Start clears it after the first UpdateSize.
    /// </summary>
    public bool IsLoadPlan = false;

    void Start()
    {
        if (!ModeStaticClass.ModeClass.IsPanoramic)        
            CutWidth = 0.0015f;        
        // A 1024 by 512 texture gives DefaultScale (1.024, 1, 0.512).
        if (DefaultScale == Vector3.zero)
            DefaultScale = new Vector3(GetMainTextureWidth(), 1, GetMainTextureHeight());
        UpdateSize();
        IsLoadPlan = false;
        // The name must be "Product" followed by an integer, or Parse throws. Each index lifts the
        // Zhuan child by 0.00005 along world up, so Product3 sits 0.00015 higher than Product0.
        int n = System.Int32.Parse(name.Replace("Product", string.Empty));
        transform.FindChild("Zhuan").transform.position+= Vector3.up * 0.00005f*n;
    }
    /// <summary>
    /// Last hit point on the House layer; while the surface normal is unchanged, the product moves
    /// by the difference between successive hit points.
    /// </summary>
    Vector3 OldHitPoint;
    public void SetWidth(float Width)
    {
        DefaultScale = new Vector3(Width, DefaultScale.y, DefaultScale.z);
        UpdateSize();
    }
    /// <summary>
    /// Restores width from the texture and returns it so callers can show the value; ResetHeight
    /// does the same for z.
    /// </summary>
    public float ResetWidth()
    {
        float w = GetMainTextureWidth();
        DefaultScale.x = w;
        UpdateSize();
        return w;
    }
    public float ResetHeight()
    {
        float h = GetMainTextureHeight();
        DefaultScale.z = h;
        UpdateSize();
        return h;
    }
    public void SetHeight(float Height)
    {
        DefaultScale = new Vector3(DefaultScale.x, DefaultScale.y, Height);
        UpdateSize();
    }
    /// <summary>
    /// Without ZhuanFeng, the gap size and CutWidth are subtracted from the size and the result is
    /// rounded to three decimals. With ZhuanFeng, the full DefaultScale is used. Tiling is size
    /// over texture size: 1.2 wide on a 0.6-wide texture repeats twice, while a locked UV stretches
    /// one copy.
    /// </summary>
    public void UpdateSize()
    {
        if (!isZhuanFeng)
        {
            float zhuan_size = GetZhuanFengSize();
            Material mat = transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material;
            mat.SetFloat("_OpenZF", 0);
            if (!IsLockUV)
            {
                mat.mainTextureScale= new Vector2(DefaultScale.x / GetMainTextureWidth(), DefaultScale.z / GetMainTextureHeight());
            }
            else
            {
                mat.mainTextureScale = Vector2.one;
            }

            // Example: width 0.6, ZFIndex 1, 512-pixel texture and CutWidth 0.0015 gives 0.6 −
            // 0.002 − 0.0015 = 0.5965 before rounding.
            float width = float.Parse((DefaultScale.x - zhuan_size - CutWidth).ToString("0.000"));
            // The height loses the gap scaled by height over width, so a 512 by 256 texture takes
            // off half as much.
            float height = float.Parse((DefaultScale.z - zhuan_size * GetMainTextureWScaleH() - CutWidth).ToString("0.000"));
            transform.localScale = new Vector3(width, DefaultScale.y, height);
        }
        else
        {
            Material mat = transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material;
            // The ref overload lets ZFController write the index, colour and chamfer values back
            // into this component.
            if (!IsLoadPlan)  { ZFController.Init.SetZhuanFeng(mat, ref ZFIndex, ref ZFColorIndex, ref ChamferId); }
            else
                ZFController.Init.SetZhuanFeng(mat, ZFIndex, ZFColorIndex, ChamferId);
            // _OpenZF switches the shader's ZhuanFeng layer on here and off in the other branch.
            mat.SetFloat("_OpenZF", 1);
            if (!_isLockUV)
            {
                mat.mainTextureScale = new Vector2(DefaultScale.x / GetMainTextureWidth(), DefaultScale.z / GetMainTextureHeight());
                // The _ZhuanFeng texture tiles by the same ratio as the main texture, so both stay
                // aligned.
                mat.SetTextureScale("_ZhuanFeng", new Vector2(DefaultScale.x / GetMainTextureWidth(), DefaultScale.z / GetMainTextureHeight()));
            }
            else
            {
                mat.mainTextureScale = Vector2.one;
                mat.SetTextureScale("_ZhuanFeng", Vector2.one);
            }
            transform.localScale = DefaultScale;
        }
    }

    /// <summary>
    /// Returns height divided by width: 512 by 256 gives 0.5.
    /// </summary>
    float GetMainTextureWScaleH()
    {
        return (float)transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material.mainTexture.height / (float)transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material.mainTexture.width;
    }

    float GetMainTextureWidth()
    {
        // At 1000 pixels per unit, a 1024-pixel-wide texture measures 1.024.
        return (float)transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material.mainTexture.width/1000.0f;
    }

    float GetMainTextureHeight()
    {
        return (float)transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material.mainTexture.height/1000.0f;
    }

    /// <summary>
    /// A base size per index (0.002, 0.004, 0.006, 0.01, 0.015) is scaled by texture width over
    /// 512: index 3 on a 1024-pixel texture gives 0.012.
    /// </summary>
    float GetZhuanFengSize()
    {
        float f = 0;
        switch (ZFIndex)
        {
            case 1:
                f = 0.002f * (float)transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material.mainTexture.width / 512.0f;
                break;
            case 2:
                f = 0.004f * (float)transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material.mainTexture.width / 512.0f;
                break;
            case 3:
                f = 0.006f * (float)transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material.mainTexture.width / 512.0f;
                break;
            case 4:
                f = 0.01f * (float)transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material.mainTexture.width / 512.0f;
                break;
            case 5:
                f = 0.015f * (float)transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material.mainTexture.width / 512.0f;
                break;
            default:
                f = 0;
                break;
        }
        return f;
    }

    void Double_Click()
    {
        ModeBase = this;
        UIController.UIObject.ShowSetCreatWindows();
    }

    int ClickCount;
    void Update()
    {
        // Input is ignored while the pointer is over UI, except that a release there still ends a
        // move.
        if (!IPointerOverUI.Instance.IsPointerOverUIObject())
        {
            if (Input.GetMouseButtonDown(0))
            {
                ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit, 100f, 1 << LayerMask.NameToLayer("Pinhua")))
                {
                    // Only a "huapian" collider whose parent has this object's name counts, so
                    // each product reacts only to its own collider.
                    if (hit.collider.tag == "huapian" && hit.collider.transform.parent.name == name)
                    {
                        // The highlight lasts until the button is released, when white is
                        // restored.
                        transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material.color = GlobalClass.SelectModeColor;
                        // TempTime marks the first press of a click sequence; a second quick press
                        // keeps it.
                        if (ClickCount == 0)
                        {
                            TempTime = Time.time;
                        }
                        ClickCount++;
                        if (TextureController.UserTexture.IsMove)
                        {
                            // Returning here also skips recording OldHitPoint for this frame.
                            if (IsLockPosition)
                                return;

                            UIController.UIObject.QuanjingBtn.isOn = false;
                            IsMove = true;
                        }
                    }
                }
                // Records where the drag starts on the house so the first move frame has a delta.
                if (Physics.Raycast(ray, out hit, 100f, 1 << LayerMask.NameToLayer("House")))
                {
                    OldHitPoint = hit.point;
                }
            }
            if (Input.GetMouseButtonUp(0))
            {
                ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit, 100f, 1 << LayerMask.NameToLayer("Pinhua")))
                {
                    if (hit.collider.tag == "huapian" && hit.collider.transform.parent.name == name)
                    {
                        if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                        {
                            // Press at 10.0 and release at 10.1: ClickCount is 1 and Click runs at
                            // 10.25. A second press before then makes it 2, so that Click does
                            // nothing; releasing by 10.3 calls Double_Click and resets the count,
                            // and the next Click also does nothing. A release after 0.3 s calls
                            // Click at once.
                            if (Time.time - TempTime <= 0.3f)
                            {
                                if (ClickCount == 2)
                                {
                                    Double_Click();
                                    ClickCount = 0;
                                }
                                Invoke("Click", 0.15f);
                            }
                            else
                            {
                                Click();
                                ClickCount = 0;
                            }
                        }
                        else
                        {
                            // On mobile the same timing applies, but only with exactly one touch;
                            // otherwise the sequence is dropped.
                            if (Input.touchCount == 1)
                            {
                                if (Time.time - TempTime <= 0.3f)
                                {
                                    if (ClickCount == 2)
                                    {
                                        Double_Click();
                                        ClickCount = 0;
                                    }
                                    Invoke("Click", 0.15f);
                                }
                                else
                                {
                                    Click();
                                    ClickCount = 0;
                                }
                            }
                            else
                            {
                                ClickCount = 0;
                            }
                        }
                    }
                    else
                    {
                        ClickCount = 0;
                    }
                }
                else
                {
                    ClickCount = 0;
                }
                // Every release ends moving and clears the highlight, whatever the ray hit.
                IsMove = false;
                transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material.color = Color.white;
            }
            if (Input.GetMouseButton(0) && IsMove)
            {
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    // With two or more touches the product is not moved.
                    if (Input.touchCount > 1)
                    {
                        return;
                    }
                }

                ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit, 100f, 1 << LayerMask.NameToLayer("House")))
                {
                    // Only wall, floor and beijingqiang surfaces accept the product; other House
                    // colliders leave it still.
                    if (hit.collider.tag == "wall" || hit.collider.tag == "floor" || hit.collider.tag == "beijingqiang")
                    {
                        // On a new surface the product snaps to the hit, turns its up to the
                        // normal and spins about that axis by GetAngle plus Angle. On the same
                        // surface it moves by the hit-point delta, keeping its offset from the
                        // pointer.
                        if (OldhitNormal != hit.normal)
                        {
                            transform.position = hit.point;
                            transform.up = hit.normal;
                            transform.rotation = (this.transform.rotation) * Quaternion.AngleAxis(GetAngle(hit.normal) + Angle, Vector3.up);
                            OldhitNormal = hit.normal;
                        }
                        else
                        {
                            transform.position = transform.position + (hit.point - OldHitPoint);
                        }
                        OldHitPoint = hit.point;
                    }
                }
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            IsMove = false;
            transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material.color = Color.white;
        }
    }

    void Click()
    {
        // Acts only when exactly one click is pending and rotate mode is on; 315 plus 45 wraps
        // Angle to 0.
        if (ClickCount == 1)
        {
            if (TextureController.UserTexture.IsRotate)
            {
                if (IsLockPosition)
                    return;

                Angle += 45;
                if (Angle == 360)
                    Angle = 0;
                transform.Rotate(Vector3.up * 45);
            }
            ClickCount = 0;
        }
    }
    /// <summary>
    /// 根据法线获取角度
    /// </summary>
    /// <param name="n">法线向量</param>
    /// <returns>角度</returns>
    float GetAngle(Vector3 n) {
        // Horizontal normals in three quadrants get signed angles from forward: (−0.707,0,−0.707)
        // gives 45, (0.707,0,−0.707) gives −45 and (−0.707,0,0.707) gives −45.
        if (n.x<0&&n.z<0&&n.y==0) { return Vector3.Angle(Vector3.forward, -n); }
        if (n.x > 0 && n.z < 0 && n.y == 0) { return -Vector3.Angle(Vector3.forward, -n); }
        if (n.x < 0 && n.z > 0 && n.y == 0) { return -Vector3.Angle(Vector3.forward, n); }
        // Normals with a y part and zero x or z, such as the floor's (0,1,0), need no extra spin.
        if ((n.y!=0&&n.x==0)||(n.y!=0&&n.z==0)) {
            return 0;
        }
        float r = Vector3.Angle(Vector3.forward, n);
        // Other normals use their plain angle, so (0.707,0,0.707) gives 45, while (1,0,0) at 90
        // and (0,0,−1) at 180 give 0.
        if (r == 90 || r == 180 || r == 270 || r == 360)
        {
            return 0; 
        }
        return r;
    }

    /// <summary>
    /// Applies the drag placement rule to a hit supplied by the caller; the same-surface case
    /// relies on OldHitPoint from the previous call.
    /// </summary>
    public void SetUp(RaycastHit hit)
    {
        if (OldhitNormal != hit.normal)
        {
            transform.position = hit.point;
            transform.up = hit.normal;
            transform.rotation = (this.transform.rotation) * Quaternion.AngleAxis(GetAngle(hit.normal) + Angle, Vector3.up);
            OldhitNormal = hit.normal;
        }
        else
        {
            transform.position = transform.position + (hit.point - OldHitPoint);
        }
        OldHitPoint = hit.point;
    }
}
