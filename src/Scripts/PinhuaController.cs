/*
 * Drives an editor for configurable floor pieces of three kinds: two frame types built from
 * Zhuanjiao, Bodaxian, Bodaxian2 and Huapian textures, and a monomer type made of textured
 * materials. CreatPinHua loads a preview object from an asset bundle, or ManagePinhuaUI clones one
 * already placed, and SetPinhuaUI fills the panels from it. Texture, width, rotation and cut edits
 * go to the preview (UIPinhua) and are mirrored into the button images, which SavePinhua reads
 * back. SavePinhua either writes the result onto the placed object being edited (PinhuaMode) or
 * arms CreatPinhua so that the next left click on the floor places a new copy. Placed pieces and
 * their 120x120 thumbnails are kept in PinhuaList and keyed by object name.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;

//品画管理
public class PinhuaController : MonoBehaviour
{
    /// <summary>
    /// Cut setting for frame pieces, set by DaWenLiCut_Change; SavePinhua passes it to
    /// SetDaZhuanCut and LoadAssetBundle copies it into IsDaZhuanCut on new pieces.
    /// </summary>
    public bool DaZhuanBoDaXian = false;//品画大转波打线切换

    /// <summary>
    /// SetPinhuaUI sets this toggle from the loaded piece's IsDaZhuanCut, so the panel matches the
    /// piece being edited.
    /// </summary>
    public Toggle DaZhuanCutToggle; //品画大转波打线切换UI开关

    /// <summary>
    /// The four textures below are filled from the button images by SavePinhua and consumed by
    /// LoadAssetBundle when a new piece is placed; they are how the textures cross from the save
    /// click to the later floor click.
    /// </summary>
    [NonSerialized]
    public Texture2D Zhuanjiao;//转角材质

    [NonSerialized]
    public Texture2D Bodaxian;//波打线材质

    [NonSerialized]
    public Texture2D Bodaxian2;//波打线2材质

    /// <summary>
    /// Huapian slot of the same handoff; DeletePinhua, ClearDefault and OnDestroy set all four back
    /// to null.
    /// </summary>
    [NonSerialized]
    public Texture2D Huapian;//划片材质

    /// <summary>
    /// Width and height are typed by the user; save and placement divide them by 1000 before
    /// writing w and h, so an entry of 1200 becomes 1.2.
    /// </summary>
    public InputField WidthInput;

    public InputField HeightInput;

    /// <summary>
    /// Texture slot buttons of the frame panel, matched by object name ("ZhuanJiao", "Huapian",
    /// "BoDaXian01", "BoDaXian02") in SetPinhuaUI and cleared in DeletePinhua.
    /// </summary>
    public RectTransform[] PinhuaUITextureList;//品画UI按钮列表

    public GameObject DefaultPanel;//默认品画UI

    public GameObject MonomerPanel;//单体品画UI

    /// <summary>
    /// The four slot buttons below each have a "ProductImage" child whose RawImage texture holds
    /// that slot's current texture; SavePinhua reads textures from these images, not from the
    /// preview.
    /// </summary>
    public RectTransform ZhuanjiaoBtn;

    public RectTransform BodaxianBtn;

    public RectTransform Bodaxian2Btn;

    public RectTransform HuapianBtn;

    [NonSerialized]
    public bool IsChangeTexture = false;

    /// <summary>
    /// The preview object under PinhuaObject that the panels edit; set at the end of SetPinhuaUI
    /// and destroyed after a save or placement.
    /// </summary>
    [NonSerialized]
    public GameObject UIPinhua;

    /// <summary>
    /// Static handle to the first instance, set in Awake.
    /// </summary>
    public static PinhuaController UserController;

    [NonSerialized]
    public GameObject PinhuaMode;

    /// <summary>
    /// Shows PinhuaCamera's render target; GetRTPixelsPinhuaImage reads the same render texture for
    /// thumbnails.
    /// </summary>
    public RawImage PinhuaUIObject;

    /// <summary>
    /// Name of the chosen frame slot; ChangeTexture switches on it, so it has to equal one of the
    /// slot button names.
    /// </summary>
    private string TextureName = string.Empty;

    /// <summary>
    /// Set by SavePinhua when a new piece is ready; LateUpdate places a piece on a floor click only
    /// while it is true, and LoadAssetBundle clears it.
    /// </summary>
    public bool CreatPinhua = false;

    /// <summary>
    /// Holds one toggle per textured material of a monomer preview; each child is named with its
    /// material index, which is how SavePinhua, LoadAssetBundle and ILoadProduct map a button back
    /// to a material.
    /// </summary>
    public RectTransform ButtonList;

    /// <summary>
    /// Typed diameter, divided by 1000 into PinhuaMonomer.Diameter.
    /// </summary>
    public InputField DiameterInput;

    /// <summary>
    /// Material index of the selected monomer button, updated by MonomerButton_ValueChange; 0 until
    /// a button reports a change.
    /// </summary>
    private int MonomerIndex;
    public List<PinhuaData> PinhuaList; //品画列表

    /// <summary>
    /// Last Bodaxian width picked in ChangeBoDaXianWidth; given to new previews and copied straight
    /// into newly placed frame pieces.
    /// </summary>
    private float BodaxianWidth = 0.15f;

    private void Awake()
    {
        // Only the first instance registers itself and creates PinhuaList.
        if (UserController == null)
        {
            UserController = GetComponent<PinhuaController>();
            PinhuaList = new List<PinhuaData>();
        }
    }
    void Start()
    {
        // Points the preview image at the camera's render texture and makes ZhuanjiaoBtn's slot
        // the default target of ChangeTexture until another slot toggle is turned on.
        PinhuaUIObject.texture = PublicModeClass.UserMode.PinhuaCamera.targetTexture;
        TextureName = ZhuanjiaoBtn.name;
    }

    private void OnDestroy()
    {
        // Drops the texture references and the preview image's link to the render texture when the
        // controller goes away.
        Zhuanjiao = null;
        Bodaxian = null;
        Bodaxian2 = null;
        Huapian = null;
        PinhuaUIObject.texture = null;
    }

    public void RotationHP()
    {
        // Steps the preview's Angle through a fixed cycle 0 → 0.786 → 1.57 → 2.355 → 0. The checks
        // run in order on the old value, and any value not in the cycle becomes 0. Monomer
        // previews are left unchanged.
        switch (UIPinhua.GetComponent<PinhuaTypeObject>().Type)
        {
            case PinhuaType.oneBodaxian:
                float Angle = UIPinhua.GetComponent<PinhuaChildPosition>().Angle;
                float nextAngle = 0;
                // Only the first assignment matching the old value changes nextAngle, because each
                // test reads Angle, not nextAngle; for 0.786 the result is 1.57.
                if (Angle == 0) nextAngle = 0.786f;
                if (Angle == 0.786f) nextAngle = 1.57f;
                if (Angle == 1.57f) nextAngle = 2.355f;
                if (Angle == 2.355f) nextAngle = 0f;
                UIPinhua.GetComponent<PinhuaChildPosition>().Angle = nextAngle;
                break;
            case PinhuaType.twoBodaxian:
                float Angle2 = UIPinhua.GetComponent<Pinhua2ChildPosition>().Angle;
                float nextAngle2 = 0;
                if (Angle2 == 0) nextAngle2 = 0.786f;
                if (Angle2 == 0.786f) nextAngle2 = 1.57f;
                if (Angle2 == 1.57f) nextAngle2 = 2.355f;
                if (Angle2 == 2.355f) nextAngle2 = 0f;
                UIPinhua.GetComponent<Pinhua2ChildPosition>().Angle = nextAngle2;
                break;
        }
    }

    //波打线宽度改变
    public void ChangeBoDaXianWidth(Toggle Tog)
    {
        // The width comes from the toggle's object name, so a toggle named "0.2" gives 0.2; a name
        // that is not a number makes float.Parse throw.
        if (Tog.isOn)
        {
            BodaxianWidth = float.Parse(Tog.name);
            if (UIPinhua != null)
            {
                // Either frame component may be present, so each is checked before the width is
                // forwarded to the preview.
                if (UIPinhua.GetComponent<PinhuaChildPosition>() != null)
                    UIPinhua.GetComponent<PinhuaChildPosition>().BodaxianWidth = BodaxianWidth;
                else if (UIPinhua.GetComponent<Pinhua2ChildPosition>() != null)
                    UIPinhua.GetComponent<Pinhua2ChildPosition>().BodaxianWidth = BodaxianWidth;
            }
        }
    }


    //品画UI按钮换贴图
    public void TextureChange(Toggle Tog)
    {
        // Runs on every value change of a slot toggle, but only the toggle being turned on sets
        // TextureName, so switching slots leaves the new slot's name.
        if (Tog.isOn)
            TextureName = Tog.name;
    }

    //品画正在使用的贴图改变
    public void ChangeTexture()
    {
        // Puts TextureController's selected texture into the current slot of the preview and
        // mirrors it into the matching button image, so a later SavePinhua picks it up.
        if (UIPinhua != null)
        {
            switch (UIPinhua.GetComponent<PinhuaTypeObject>().Type)
            {
                case PinhuaType.oneBodaxian:
                    // Frame slots get the texture scaled by ImageTool.ZoomPinHuaTexture; for this
                    // one-Bodaxian type, a TextureName of "BoDaXian02" matches no case and nothing
                    // changes.
                    switch (TextureName)
                    {
                        case "ZhuanJiao":
                            UIPinhua.GetComponent<PinhuaChildPosition>().Zhuanjiao = ImageTool.ZoomPinHuaTexture(TextureController.UserTexture.SelectTexture);
                            ZhuanjiaoBtn.FindChild("ProductImage").GetComponent<RawImage>().texture = UIPinhua.GetComponent<PinhuaChildPosition>().Zhuanjiao;
                            break;
                        case "Huapian":
                            UIPinhua.GetComponent<PinhuaChildPosition>().Huapian = ImageTool.ZoomPinHuaTexture(TextureController.UserTexture.SelectTexture);
                            HuapianBtn.FindChild("ProductImage").GetComponent<RawImage>().texture = UIPinhua.GetComponent<PinhuaChildPosition>().Huapian;
                            break;
                        case "BoDaXian01":
                            UIPinhua.GetComponent<PinhuaChildPosition>().Bodaxian = ImageTool.ZoomPinHuaTexture(TextureController.UserTexture.SelectTexture);
                            BodaxianBtn.FindChild("ProductImage").GetComponent<RawImage>().texture = UIPinhua.GetComponent<PinhuaChildPosition>().Bodaxian;
                            break;
                    }
                    break;
                case PinhuaType.twoBodaxian:
                    switch (TextureName)
                    {
                        case "ZhuanJiao":
                            UIPinhua.GetComponent<Pinhua2ChildPosition>().Zhuanjiao = ImageTool.ZoomPinHuaTexture(TextureController.UserTexture.SelectTexture);
                            ZhuanjiaoBtn.FindChild("ProductImage").GetComponent<RawImage>().texture = UIPinhua.GetComponent<Pinhua2ChildPosition>().Zhuanjiao;
                            break;
                        case "Huapian":
                            UIPinhua.GetComponent<Pinhua2ChildPosition>().Huapian = ImageTool.ZoomPinHuaTexture(TextureController.UserTexture.SelectTexture);
                            HuapianBtn.FindChild("ProductImage").GetComponent<RawImage>().texture = UIPinhua.GetComponent<Pinhua2ChildPosition>().Huapian;
                            break;
                        case "BoDaXian01":
                            UIPinhua.GetComponent<Pinhua2ChildPosition>().Bodaxian = ImageTool.ZoomPinHuaTexture(TextureController.UserTexture.SelectTexture);
                            BodaxianBtn.FindChild("ProductImage").GetComponent<RawImage>().texture = UIPinhua.GetComponent<Pinhua2ChildPosition>().Bodaxian;
                            break;
                        case "BoDaXian02":
                            UIPinhua.GetComponent<Pinhua2ChildPosition>().Bodaxian2 = ImageTool.ZoomPinHuaTexture(TextureController.UserTexture.SelectTexture);
                            Bodaxian2Btn.FindChild("ProductImage").GetComponent<RawImage>().texture = UIPinhua.GetComponent<Pinhua2ChildPosition>().Bodaxian2;
                            break;
                    }
                    break;
                case PinhuaType.monomer:
                    // Monomer pieces change the material at MonomerIndex and show that material's
                    // texture on the button named by the same index.
                    UIPinhua.GetComponent<PinhuaMonomer>().ChangeTexture(MonomerIndex, TextureController.UserTexture.SelectTexture);
                    ButtonList.FindChild(MonomerIndex.ToString()).transform.FindChild("ProductImage").GetComponent<RawImage>().texture = UIPinhua.GetComponent<MeshRenderer>().materials[MonomerIndex].mainTexture;
                    // Fits the button image into an 80x80 box keeping the selected texture's
                    // aspect: 300x600 gives 40x80, 600x300 gives 80x40, and a square texture gives
                    // 80x80.
                    if (TextureController.UserTexture.SelectTexture.width > TextureController.UserTexture.SelectTexture.height)
                    {
                        ButtonList.FindChild(MonomerIndex.ToString()).transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80f, 80f * TextureController.UserTexture.SelectTexture.height / TextureController.UserTexture.SelectTexture.width);
                    }
                    else if (TextureController.UserTexture.SelectTexture.width < TextureController.UserTexture.SelectTexture.height)
                    {
                        ButtonList.FindChild(MonomerIndex.ToString()).transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80f * TextureController.UserTexture.SelectTexture.width / TextureController.UserTexture.SelectTexture.height, 80f);
                    }
                    else
                    {
                        ButtonList.FindChild(MonomerIndex.ToString()).transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80f, 80f);
                    }
                    break;
            }
        }
    }

    //保存品画
    public void SavePinhua()
    {
        // Two paths: with PinhuaMode set, the edited values are written onto that placed object;
        // without it, the values are stashed and CreatPinhua is armed for placement on the next
        // floor click.
        if (UIPinhua == null) return;
        if (PinhuaMode != null)
        {
            if (UIPinhua.GetComponent<PinhuaTypeObject>().Type != PinhuaType.monomer)
            {
                // Width and height must both be filled in, or nothing is written; the preview is
                // still destroyed afterwards.
                if (UIPinhua != null && WidthInput.text != string.Empty && HeightInput.text != string.Empty)
                {
                    // Textures come from the slot button images, which ChangeTexture and
                    // SetPinhuaUI keep in step with the preview.
                    Zhuanjiao = ZhuanjiaoBtn.FindChild("ProductImage").GetComponent<RawImage>().texture as Texture2D;
                    Bodaxian = BodaxianBtn.FindChild("ProductImage").GetComponent<RawImage>().texture as Texture2D;
                    // Bodaxian2 is replaced only when its button shows a texture; otherwise the
                    // field keeps its earlier value.
                    if (Bodaxian2Btn.FindChild("ProductImage").GetComponent<RawImage>().texture != null)
                        Bodaxian2 = Bodaxian2Btn.FindChild("ProductImage").GetComponent<RawImage>().texture as Texture2D;
                    Huapian = HuapianBtn.FindChild("ProductImage").GetComponent<RawImage>().texture as Texture2D;
                    switch (UIPinhua.GetComponent<PinhuaTypeObject>().Type)
                    {
                        case PinhuaType.oneBodaxian:
                            // Width and height come from the inputs divided by 1000, while Angle
                            // and BodaxianWidth come from the preview rather than the controller
                            // fields.
                            PinhuaMode.GetComponent<PinhuaChildPosition>().w = float.Parse(WidthInput.text) / 1000f;
                            PinhuaMode.GetComponent<PinhuaChildPosition>().h = float.Parse(HeightInput.text) / 1000f;
                            PinhuaMode.GetComponent<PinhuaChildPosition>().Zhuanjiao = Zhuanjiao;
                            PinhuaMode.GetComponent<PinhuaChildPosition>().Bodaxian = Bodaxian;
                            PinhuaMode.GetComponent<PinhuaChildPosition>().Huapian = Huapian;
                            PinhuaMode.GetComponent<PinhuaChildPosition>().Angle = UIPinhua.GetComponent<PinhuaChildPosition>().Angle;
                            PinhuaMode.GetComponent<PinhuaChildPosition>().BodaxianWidth = UIPinhua.GetComponent<PinhuaChildPosition>().BodaxianWidth;
                            PinhuaMode.GetComponent<PinhuaChildPosition>().SetDaZhuanCut(DaZhuanBoDaXian);
                            break;
                        case PinhuaType.twoBodaxian:
                            PinhuaMode.GetComponent<Pinhua2ChildPosition>().w = float.Parse(WidthInput.text) / 1000f;
                            PinhuaMode.GetComponent<Pinhua2ChildPosition>().h = float.Parse(HeightInput.text) / 1000f;
                            PinhuaMode.GetComponent<Pinhua2ChildPosition>().Zhuanjiao = Zhuanjiao;
                            PinhuaMode.GetComponent<Pinhua2ChildPosition>().Bodaxian = Bodaxian;
                            PinhuaMode.GetComponent<Pinhua2ChildPosition>().Bodaxian2 = Bodaxian2;
                            PinhuaMode.GetComponent<Pinhua2ChildPosition>().Huapian = Huapian;
                            PinhuaMode.GetComponent<Pinhua2ChildPosition>().Angle = UIPinhua.GetComponent<Pinhua2ChildPosition>().Angle;
                            PinhuaMode.GetComponent<Pinhua2ChildPosition>().BodaxianWidth = UIPinhua.GetComponent<Pinhua2ChildPosition>().BodaxianWidth;
                            PinhuaMode.GetComponent<Pinhua2ChildPosition>().SetDaZhuanCut(DaZhuanBoDaXian);
                            break;
                    }
                    // Finds the list entry by object name and replaces it with a new thumbnail
                    // from the preview camera, then tells the management UI to show the new image
                    // under the same name.
                    for (int i = 0; i < PinhuaList.Count; i++)
                    {
                        if (PinhuaList[i].PinhuaObject.name == PinhuaMode.name)
                        {
                            PinhuaList[i] = new PinhuaData(GetRTPixelsPinhuaImage(PublicModeClass.UserMode.PinhuaCamera.GetComponent<Camera>().targetTexture), PinhuaMode);
                            UIController.UIObject.UpdateManagePinhuaImage(PinhuaMode.name, PinhuaList[i].Image);
                            break;
                        }
                    }
                }
            }
            else
            {
                // Monomer edit: each button's image goes into the material whose index is the
                // button's name, then the diameter is set in the same /1000 scale.
                if (DiameterInput.text != string.Empty)
                {
                    for (int i = 0; i < ButtonList.childCount; i++)
                    {
                        PinhuaMode.GetComponent<MeshRenderer>().materials[int.Parse(ButtonList.GetChild(i).name)].mainTexture = ButtonList.GetChild(i).transform.FindChild("ProductImage").GetComponent<RawImage>().texture;
                    }
                    PinhuaMode.GetComponent<PinhuaMonomer>().Diameter = float.Parse(DiameterInput.text) / 1000f;
                    for (int i = 0; i < PinhuaList.Count; i++)
                    {
                        if (PinhuaList[i].PinhuaObject.name == PinhuaMode.name)
                        {
                            PinhuaList[i] = new PinhuaData(GetRTPixelsPinhuaImage(PublicModeClass.UserMode.PinhuaCamera.GetComponent<Camera>().targetTexture), PinhuaMode);
                            UIController.UIObject.UpdateManagePinhuaImage(PinhuaMode.name, PinhuaList[i].Image);
                            break;
                        }
                    }
                }
            }
            // The preview is discarded after an edit; PinhuaMode still points at the edited
            // object.
            Destroy(UIPinhua);
        }
        else
        {
            // New-piece path: only captures the slot textures and arms placement, leaving the
            // preview alive because LoadAssetBundle reads its type, name and settings when the
            // floor is clicked.
            if (UIPinhua.GetComponent<PinhuaTypeObject>().Type != PinhuaType.monomer)
            {
                if (UIPinhua != null && WidthInput.text != string.Empty && HeightInput.text != string.Empty)
                {
                    Zhuanjiao = ZhuanjiaoBtn.FindChild("ProductImage").GetComponent<RawImage>().texture as Texture2D;
                    Bodaxian = BodaxianBtn.FindChild("ProductImage").GetComponent<RawImage>().texture as Texture2D;
                    if (Bodaxian2Btn.FindChild("ProductImage").GetComponent<RawImage>().texture != null)
                        Bodaxian2 = Bodaxian2Btn.FindChild("ProductImage").GetComponent<RawImage>().texture as Texture2D;
                    Huapian = HuapianBtn.FindChild("ProductImage").GetComponent<RawImage>().texture as Texture2D;
                    CreatPinhua = true;
                }
            }
            else
            {
                if (DiameterInput.text != string.Empty)
                {
                    CreatPinhua = true;
                }
            }
        }
    }

    void LateUpdate()
    {
        // Placement waits for a left click whose ray from the main camera hits, within 100 units,
        // a collider tagged "floor" while CreatPinhua is set.
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, 100f))
            {

                if (hit.collider.tag == "floor" && CreatPinhua)
                {
                    StartCoroutine(LoadAssetBundle(hit));
                }
            }
        }
    }

    /// <summary>
    /// Builds the placed piece from the same kind of bundle as the preview and copies in the saved
    /// state. Frame pieces load "ph01" or "ph02", and monomer pieces load the bundle named after
    /// the preview. The asset inside has the same name as the bundle. The preview's type is read
    /// first, so UIPinhua must still exist when this runs.
    /// </summary>
    IEnumerator LoadAssetBundle(RaycastHit hit)
    {
        GameObject Pinhua = null;
        WWW LoadBundle = null;
        switch (UIPinhua.GetComponent<PinhuaTypeObject>().Type)
        {
            case PinhuaType.oneBodaxian:
                LoadBundle = new WWW(@"file://" + GlobalClass.EscapeURL(GlobalClass.GetAssetBunlde_Path() + "/ph01"));
                yield return LoadBundle;
                if (string.IsNullOrEmpty(LoadBundle.error))
                {
                    // Unload(false) frees the bundle but keeps the instantiated object and its
                    // assets.
                    Pinhua = Instantiate(LoadBundle.assetBundle.LoadAsset("ph01")) as GameObject;
                    LoadBundle.assetBundle.Unload(false);
                    // The "*" plus instance ID suffix makes each placed name unique; PinhuaList
                    // lookups and the management UI both key on this name.
                    Pinhua.name = "ph01*" + Pinhua.GetInstanceID();
                    // Dimensions come from the inputs, textures from the fields SavePinhua filled,
                    // and ZF, chamfer and angle from the preview, while BodaxianWidth and the cut
                    // flag come from the controller.
                    Pinhua.GetComponent<PinhuaChildPosition>().w = float.Parse(WidthInput.text) / 1000f;
                    Pinhua.GetComponent<PinhuaChildPosition>().h = float.Parse(HeightInput.text) / 1000f;
                    Pinhua.GetComponent<PinhuaChildPosition>().Zhuanjiao = Zhuanjiao;
                    Pinhua.GetComponent<PinhuaChildPosition>().Bodaxian = Bodaxian;
                    Pinhua.GetComponent<PinhuaChildPosition>().Huapian = Huapian;
                    Pinhua.GetComponent<PinhuaChildPosition>().ZFIndex = UIPinhua.GetComponent<PinhuaChildPosition>().ZFIndex;
                    Pinhua.GetComponent<PinhuaChildPosition>().ZFColorIndex = UIPinhua.GetComponent<PinhuaChildPosition>().ZFColorIndex;
                    Pinhua.GetComponent<PinhuaChildPosition>().ChamferId = UIPinhua.GetComponent<PinhuaChildPosition>().ChamferId;
                    Pinhua.GetComponent<PinhuaChildPosition>().Angle = UIPinhua.GetComponent<PinhuaChildPosition>().Angle;
                    Pinhua.GetComponent<PinhuaChildPosition>().BodaxianWidth = BodaxianWidth;
                    Pinhua.GetComponent<PinhuaChildPosition>().IsDaZhuanCut = DaZhuanBoDaXian;
                    // Raised 0.001 above the hit point and flattened to 0.001 in Y; Initialize
                    // runs last so it sees every field set above.
                    Pinhua.transform.position = new Vector3(hit.point.x, hit.point.y + 0.001f, hit.point.z);
                    Pinhua.transform.localScale = new Vector3(1f, 0.001f, 1f);
                    Pinhua.GetComponent<PinhuaChildPosition>().Initialize();
                }
                break;
            case PinhuaType.twoBodaxian:
                LoadBundle = new WWW(@"file://" + GlobalClass.EscapeURL(GlobalClass.GetAssetBunlde_Path() + "/ph02"));
                yield return LoadBundle;
                if (string.IsNullOrEmpty(LoadBundle.error))
                {
                    Pinhua = Instantiate(LoadBundle.assetBundle.LoadAsset("ph02")) as GameObject;
                    LoadBundle.assetBundle.Unload(false);
                    Pinhua.name = "ph02*" + Pinhua.GetInstanceID();
                    Pinhua.GetComponent<Pinhua2ChildPosition>().w = float.Parse(WidthInput.text) / 1000f;
                    Pinhua.GetComponent<Pinhua2ChildPosition>().h = float.Parse(HeightInput.text) / 1000f;
                    Pinhua.GetComponent<Pinhua2ChildPosition>().Zhuanjiao = Zhuanjiao;
                    Pinhua.GetComponent<Pinhua2ChildPosition>().Bodaxian = Bodaxian;
                    Pinhua.GetComponent<Pinhua2ChildPosition>().Bodaxian2 = Bodaxian2;
                    Pinhua.GetComponent<Pinhua2ChildPosition>().Huapian = Huapian;
                    Pinhua.GetComponent<Pinhua2ChildPosition>().ZFIndex = UIPinhua.GetComponent<Pinhua2ChildPosition>().ZFIndex;
                    Pinhua.GetComponent<Pinhua2ChildPosition>().ZFColorIndex = UIPinhua.GetComponent<Pinhua2ChildPosition>().ZFColorIndex;
                    Pinhua.GetComponent<Pinhua2ChildPosition>().ChamferId = UIPinhua.GetComponent<Pinhua2ChildPosition>().ChamferId;
                    Pinhua.GetComponent<Pinhua2ChildPosition>().Angle = UIPinhua.GetComponent<Pinhua2ChildPosition>().Angle;
                    Pinhua.GetComponent<Pinhua2ChildPosition>().BodaxianWidth = BodaxianWidth;
                    Pinhua.GetComponent<Pinhua2ChildPosition>().IsDaZhuanCut = DaZhuanBoDaXian;
                    Pinhua.transform.position = new Vector3(hit.point.x, hit.point.y + 0.001f, hit.point.z);
                    Pinhua.transform.localScale = new Vector3(1f, 0.001f, 1f);
                    Pinhua.GetComponent<Pinhua2ChildPosition>().Initialize();
                }
                break;
            case PinhuaType.monomer:
                // A monomer bundle is located by the preview's name, which CreatPinhuaUI or
                // ManagePinhuaUI set to the bundle name without any suffix.
                LoadBundle = new WWW(@"file://" + GlobalClass.EscapeURL(GlobalClass.GetAssetBunlde_Path() + "/" + UIPinhua.name));
                yield return LoadBundle;
                if (string.IsNullOrEmpty(LoadBundle.error))
                {
                    Pinhua = Instantiate(LoadBundle.assetBundle.LoadAsset(UIPinhua.name)) as GameObject;
                    LoadBundle.assetBundle.Unload(false);
                    Pinhua.name = UIPinhua.name + "*" + Pinhua.GetInstanceID();
                    // Button names are material indices, so the button textures go onto the
                    // matching materials of the new piece.
                    for (int i = 0; i < ButtonList.childCount; i++)
                    {
                        Pinhua.GetComponent<MeshRenderer>().materials[int.Parse(ButtonList.GetChild(i).name)].mainTexture = ButtonList.GetChild(i).transform.FindChild("ProductImage").GetComponent<RawImage>().texture;
                    }
                    Pinhua.GetComponent<PinhuaMonomer>().Diameter = float.Parse(DiameterInput.text) / 1000f;
                    // Monomer pieces sit 0.01 above the hit point and keep the prefab's scale.
                    Pinhua.transform.position = new Vector3(hit.point.x, hit.point.y + 0.01f, hit.point.z);
                }
                break;
        }
        // PinhuaMode becomes the new piece, or null if the load failed. The list only grows on
        // success, and the preview is destroyed in either case.
        PinhuaMode = Pinhua;
        CreatPinhua = false;
        if (Pinhua != null) PinhuaList.Add(new PinhuaData(GetRTPixelsPinhuaImage(PublicModeClass.UserMode.PinhuaCamera.GetComponent<Camera>().targetTexture), Pinhua));
        Destroy(UIPinhua);

    }

    /// <summary>
    /// 将渲染图利用RenderTextrue截成Texture2D
    /// </summary>
    /// <param name="rt">目标RenderTextrue</param>
    /// <returns>Texture2D</returns>
    private Texture2D GetRTPixelsPinhuaImage(RenderTexture rt)
    {
        // ReadPixels copies from the active render texture, so rt is made active for the copy and
        // then released. A 512x512 target gives a 512x512 Texture2D, which Apply uploads and
        // ImageTool then scales to the 120x120 thumbnail.
        RenderTexture.active = rt;
        int width = rt.width;
        int height = rt.height;
        Texture2D t2d = new Texture2D(width, height, TextureFormat.ARGB32, false);
        t2d.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        RenderTexture.active = null;
        t2d.anisoLevel = 16;
        t2d.filterMode = FilterMode.Trilinear;
        t2d.Apply();
        return ImageTool.ZoomTextureByTexture(t2d, 120, 120, false, false);
    }

    //大转波打线改变
    public void DaWenLiCut_Change(Toggle Tog)
    {
        // Stores the flag for later saves and placements and applies it at once to whichever frame
        // component the preview has.
        DaZhuanBoDaXian = Tog.isOn;
        if (UIPinhua != null)
        {
            if (UIPinhua.GetComponent<PinhuaChildPosition>() != null)
                UIPinhua.GetComponent<PinhuaChildPosition>().SetDaZhuanCut(DaZhuanBoDaXian);
            else if (UIPinhua.GetComponent<Pinhua2ChildPosition>() != null)
                UIPinhua.GetComponent<Pinhua2ChildPosition>().SetDaZhuanCut(DaZhuanBoDaXian);
        }
    }

    //初始化默认品画UI
    public void ClearDefault()
    {
        // Forgets the stashed slot textures; the button images are left as they are.
        Zhuanjiao = null;
        Bodaxian = null;
        Bodaxian2 = null;
        Huapian = null;
    }

    //初始化单体品画UI
    public void ClearMonomer()
    {
        // Removes all monomer material buttons.
        ClearList(ButtonList);
    }


    //创建单体品画按钮
    public void CreatMonomerButtonList()
    {

        // Rebuilds the buttons from the preview's materials, so UIPinhua must be set before this
        // is called, as SetPinhuaUI does.
        ClearList(ButtonList);
        for (int i = 0; i < UIPinhua.GetComponent<MeshRenderer>().materials.Length; i++)
        {
            // Only materials using the "Unlit/Texture" shader get a button; the button's name is
            // the material index, so indices may skip values.
            if (UIPinhua.GetComponent<MeshRenderer>().materials[i].shader.name == "Unlit/Texture")
            {
                Texture2D image = UIPinhua.GetComponent<MeshRenderer>().materials[i].mainTexture as Texture2D;
                GameObject MonomerBtn = Instantiate(Resources.Load("Prefabs/MonomerUIBtnBase")) as GameObject;
                MonomerBtn.name = i.ToString();
                MonomerBtn.transform.SetParent(ButtonList, false);
                MonomerBtn.transform.localScale = new Vector3(1f, 1f, 1f);
                MonomerBtn.transform.FindChild("ProductImage").GetComponent<RawImage>().texture = image;
                // Sizes the button to fit 80x80 with the image's aspect, so a 200x100 texture
                // gives an 80x40 button.
                if (image.width > image.height)
                {
                    MonomerBtn.GetComponent<RectTransform>().sizeDelta = new Vector2(80f, 80f * image.height / image.width);
                }
                else if (image.width < image.height)
                {
                    MonomerBtn.GetComponent<RectTransform>().sizeDelta = new Vector2(80f * image.width / image.height, 80f);
                }
                else
                {
                    MonomerBtn.GetComponent<RectTransform>().sizeDelta = new Vector2(80f, 80f);
                }

                //=====================group===================
                MonomerBtn.GetComponent<Toggle>().group = ButtonList.GetComponent<ToggleGroup>();
                // Selecting a button records its material index in MonomerIndex for ChangeTexture.
                MonomerBtn.GetComponent<ToggleValueChange>().ValueChange += new ToggleValueChange.ToggleValueChangeEventHandler(MonomerButton_ValueChange);
                // ClearList detached the old children, so childCount is 1 only for the first
                // button added here, which starts selected.
                if (ButtonList.childCount == 1)
                    MonomerBtn.GetComponent<Toggle>().isOn = true;
                else
                    MonomerBtn.GetComponent<Toggle>().isOn = false;
                image = null;
            }
        }
        Resources.UnloadUnusedAssets();
    }

    //单体品画按钮事件
    private void MonomerButton_ValueChange(Toggle Tog)
    {
        // The toggle's name is the material index given in CreatMonomerButtonList.
        MonomerIndex = int.Parse(Tog.name);
    }


    //品画按钮调用该方法创建品画UI
    public void CreatPinHua(string name)
    {
        // Stopping every coroutine cancels any pending bundle or product load that would otherwise
        // act on the preview being replaced.
        StopAllCoroutines();
        StartCoroutine(CreatPinhuaUI(name));
    }

    private IEnumerator CreatPinhuaUI(string PinhuaName)
    {
        // Disarms placement and clears PinhuaMode so the new preview counts as a new piece for
        // SavePinhua.
        CreatPinhua = false;
        if (UIPinhua != null)
            Destroy(UIPinhua);
        PinhuaMode = null;
        WWW LoadAsset = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetAssetBunlde_Path() + "/" + PinhuaName));
        yield return LoadAsset;
        if (string.IsNullOrEmpty(LoadAsset.error))
        {
            GameObject go = Instantiate(LoadAsset.assetBundle.LoadAsset(PinhuaName)) as GameObject;
            LoadAsset.assetBundle.Unload(false);
            // The instance keeps the bare bundle name; LoadAssetBundle later uses this name to
            // find the monomer bundle.
            go.name = PinhuaName;
            // UpdateZF true makes the preview take ZF, color and chamfer settings from
            // ZFController instead of an existing piece.
            SetPinhuaUI(go, true);
        }
        else
        {
            Debug.Log(LoadAsset.error + "\n" + GlobalClass.GetAssetBunlde_Path() + "/" + PinhuaName);
            UguiMessageBox.Show("提示", "缺少文件，加载失败");
        }
    }

    //从管理界面选择
    public void ManagePinhuaUI(string PinhuaName)
    {
        // Finds the placed piece by its unique name and clones it as the preview; PinhuaMode
        // points at the original so SavePinhua writes the edits back to it.
        for (int i = 0; i < PinhuaList.Count; i++)
        {
            if (PinhuaList[i].PinhuaObject.name == PinhuaName)
            {
                CreatPinhua = false;
                if (UIPinhua != null)
                    Destroy(UIPinhua);
                PinhuaMode = null;
                GameObject go = Instantiate(PinhuaList[i].PinhuaObject);
                go.name = PinhuaName;
                PinhuaMode = PinhuaList[i].PinhuaObject;
                SetPinhuaUI(go);
                break;
            }
        }
    }

    private void SetPinhuaUI(GameObject go, bool UpdateZF = false)
    {
        // The preview sits at the origin of PinhuaObject, flattened to 0.01 in Y.
        go.transform.SetParent(PublicModeClass.UserMode.PinhuaObject);
        go.transform.localPosition = new Vector3(0f, 0f, 0f);
        go.transform.localScale = new Vector3(1f, 0.01f, 1f);
        switch (go.GetComponent<PinhuaTypeObject>().Type)
        {
            case PinhuaType.oneBodaxian:
                // Each frame type has a fixed camera zoom, while monomer pieces read theirs from
                // PinhuaTypeObject.PinhuaCameraSize.
                PublicModeClass.UserMode.PinhuaCamera.orthographicSize = 0.6f;
                DefaultPanel.SetActive(true);
                MonomerPanel.SetActive(false);
                // The inputs are filled from the piece's own w and h before those are overwritten
                // with preview values, so a placed w of 0.6 shows as 600.
                WidthInput.text = (go.GetComponent<PinhuaChildPosition>().w * 1000f).ToString();
                HeightInput.text = (go.GetComponent<PinhuaChildPosition>().h * 1000f).ToString();
                for (int i = 0; i < PinhuaUITextureList.Length; i++)
                {

                    PinhuaUITextureList[i].gameObject.SetActive(true);
                    switch (PinhuaUITextureList[i].name)
                    {
                        // The ZhuanJiao slot starts selected and each slot shows the piece's
                        // texture; the one-Bodaxian type hides the BoDaXian02 slot.
                        case "ZhuanJiao":
                            PinhuaUITextureList[i].GetComponent<Toggle>().isOn = true;
                            PinhuaUITextureList[i].FindChild("ProductImage").GetComponent<RawImage>().texture = go.GetComponent<PinhuaChildPosition>().Zhuanjiao;
                            break;
                        case "Huapian":
                            PinhuaUITextureList[i].FindChild("ProductImage").GetComponent<RawImage>().texture = go.GetComponent<PinhuaChildPosition>().Huapian;
                            break;
                        case "BoDaXian01":
                            PinhuaUITextureList[i].FindChild("ProductImage").GetComponent<RawImage>().texture = go.GetComponent<PinhuaChildPosition>().Bodaxian;
                            break;
                        case "BoDaXian02":
                            PinhuaUITextureList[i].gameObject.SetActive(false);
                            break;
                    }
                }
                // The preview is always drawn at 0.8 by 0.8 whatever its real size; the real size
                // lives in the inputs.
                go.GetComponent<PinhuaChildPosition>().w = 0.8f;
                go.GetComponent<PinhuaChildPosition>().h = 0.8f;
                // A new piece takes the current ZFController settings and the controller's
                // Bodaxian width, while an edited piece copies them from PinhuaMode, which
                // ManagePinhuaUI set before this call.
                if (UpdateZF)
                {
                    go.GetComponent<PinhuaChildPosition>().ZFIndex = ZFController.Init.ZhuanfengIndex;
                    go.GetComponent<PinhuaChildPosition>().ZFColorIndex = ZFController.Init.ZhuanfengColorIndex;
                    go.GetComponent<PinhuaChildPosition>().ChamferId = ZFController.Init.ChamferZFId;
                    go.GetComponent<PinhuaChildPosition>().BodaxianWidth = BodaxianWidth;
                }
                else
                {
                    go.GetComponent<PinhuaChildPosition>().ZFIndex = PinhuaMode.GetComponent<PinhuaChildPosition>().ZFIndex;
                    go.GetComponent<PinhuaChildPosition>().ZFColorIndex = PinhuaMode.GetComponent<PinhuaChildPosition>().ZFColorIndex;
                    go.GetComponent<PinhuaChildPosition>().ChamferId = PinhuaMode.GetComponent<PinhuaChildPosition>().ChamferId;
                    go.GetComponent<PinhuaChildPosition>().BodaxianWidth = PinhuaMode.GetComponent<PinhuaChildPosition>().BodaxianWidth;
                }
                // Initialize runs after every field is set.
                go.GetComponent<PinhuaChildPosition>().Initialize();
                DaZhuanCutToggle.isOn = go.GetComponent<PinhuaChildPosition>().IsDaZhuanCut;
                UIPinhua = go;
                break;
            case PinhuaType.twoBodaxian:
                PublicModeClass.UserMode.PinhuaCamera.orthographicSize = 1.4f;
                DefaultPanel.SetActive(true);
                MonomerPanel.SetActive(false);
                WidthInput.text = (go.GetComponent<Pinhua2ChildPosition>().w * 1000f).ToString();
                HeightInput.text = (go.GetComponent<Pinhua2ChildPosition>().h * 1000f).ToString();
                for (int i = 0; i < PinhuaUITextureList.Length; i++)
                {
                    PinhuaUITextureList[i].gameObject.SetActive(true);
                    switch (PinhuaUITextureList[i].name)
                    {
                        case "ZhuanJiao":
                            PinhuaUITextureList[i].GetComponent<Toggle>().isOn = true;
                            PinhuaUITextureList[i].FindChild("ProductImage").GetComponent<RawImage>().texture = go.GetComponent<Pinhua2ChildPosition>().Zhuanjiao;
                            break;
                        case "Huapian":
                            PinhuaUITextureList[i].FindChild("ProductImage").GetComponent<RawImage>().texture = go.GetComponent<Pinhua2ChildPosition>().Huapian;
                            break;
                        case "BoDaXian01":
                            PinhuaUITextureList[i].FindChild("ProductImage").GetComponent<RawImage>().texture = go.GetComponent<Pinhua2ChildPosition>().Bodaxian;
                            break;
                        case "BoDaXian02":
                            PinhuaUITextureList[i].FindChild("ProductImage").GetComponent<RawImage>().texture = go.GetComponent<Pinhua2ChildPosition>().Bodaxian2;
                            break;
                    }
                }
                // The two-Bodaxian preview uses a fixed 2.4 by 2.4 size, and, like the
                // one-Bodaxian branch, keeps all four slots visible after first enabling them.
                go.GetComponent<Pinhua2ChildPosition>().w = 2.4f;
                go.GetComponent<Pinhua2ChildPosition>().h = 2.4f;
                if (UpdateZF)
                {
                    go.GetComponent<Pinhua2ChildPosition>().BodaxianWidth = BodaxianWidth;
                    go.GetComponent<Pinhua2ChildPosition>().ZFIndex = ZFController.Init.ZhuanfengIndex;
                    go.GetComponent<Pinhua2ChildPosition>().ZFColorIndex = ZFController.Init.ZhuanfengColorIndex;
                    go.GetComponent<Pinhua2ChildPosition>().ChamferId = ZFController.Init.ChamferZFId;
                }
                else
                {
                    go.GetComponent<Pinhua2ChildPosition>().ZFIndex = PinhuaMode.GetComponent<Pinhua2ChildPosition>().ZFIndex;
                    go.GetComponent<Pinhua2ChildPosition>().ZFColorIndex = PinhuaMode.GetComponent<Pinhua2ChildPosition>().ZFColorIndex;
                    go.GetComponent<Pinhua2ChildPosition>().ChamferId = PinhuaMode.GetComponent<Pinhua2ChildPosition>().ChamferId;
                    go.GetComponent<Pinhua2ChildPosition>().BodaxianWidth = PinhuaMode.GetComponent<Pinhua2ChildPosition>().BodaxianWidth;
                }
                go.GetComponent<Pinhua2ChildPosition>().Initialize();
                DaZhuanCutToggle.isOn = go.GetComponent<Pinhua2ChildPosition>().IsDaZhuanCut;
                UIPinhua = go;
                break;
            case PinhuaType.monomer:
                // When editing, the diameter comes from the placed piece, otherwise from the
                // freshly loaded prefab.
                if (PinhuaMode != null)
                    DiameterInput.text = (PinhuaMode.GetComponent<PinhuaMonomer>().Diameter * 1000f).ToString();
                else
                    DiameterInput.text = (go.GetComponent<PinhuaMonomer>().Diameter * 1000f).ToString();
                PublicModeClass.UserMode.PinhuaCamera.orthographicSize = go.GetComponent<PinhuaTypeObject>().PinhuaCameraSize;
                DefaultPanel.SetActive(false);
                MonomerPanel.SetActive(true);
                // UIPinhua is assigned before the button list is built because
                // CreatMonomerButtonList reads its materials.
                UIPinhua = go;
                CreatMonomerButtonList();
                break;
        }
    }

    //删除品画
    public void DeletePinhua()
    {
        // Works only on a placed piece opened for editing; the list entry is found by reference.
        if (PinhuaMode == null) return;
        int index = 0;

        for (int i = 0; i < PinhuaList.Count; i++)
        {
            if (PinhuaList[i].PinhuaObject == PinhuaMode)
            {
                index = i;
                break;
            }
        }

        // Removes the management UI entry by name before the object is destroyed, then resets the
        // stored textures and slot images.
        UIController.UIObject.DeletePinhua(PinhuaMode.name);
        Destroy(PinhuaMode);
        Destroy(UIPinhua);

        PinhuaMode = null;
        Zhuanjiao = null;
        Bodaxian = null;
        Bodaxian2 = null;
        Huapian = null;
        for (int i = 0; i < PinhuaUITextureList.Length; i++)
        {
            PinhuaUITextureList[i].FindChild("ProductImage").GetComponent<RawImage>().texture = null;
        }
        // List removal and button clearing come last, after the UI and objects are gone.
        PinhuaList.RemoveAt(index);
        ClearMonomer();
    }

    //清除列表里的子对象
    void ClearList(RectTransform List)
    {
        // Destroy only takes effect at the end of the frame, so DetachChildren removes the
        // children from the list at once, leaving childCount at 0 for code that rebuilds the list
        // straight away.
        for (int i = 0; i < List.childCount; i++)
        {
            Destroy(List.GetChild(i).gameObject);
        }
        List.DetachChildren();
        Resources.UnloadUnusedAssets();
    }

    //随机贴图
    public void RandomTexture()
    {

        // Shuffles the preview's monomer textures among the material indices that
        // PinhuaMonomer.GetTextures reports.
        if (UIPinhua != null)
        {
            List<int> index;
            List<Texture2D> TextureList = UIPinhua.GetComponent<PinhuaMonomer>().GetTextures(out index);
            List<Texture2D> RandomList = new List<Texture2D>();


            // With fewer than two textures there is nothing to swap, and with exactly two they are
            // swapped directly.
            if (index.Count < 2)
                return;

            if (index.Count == 2)
            {
                RandomList.Add(TextureList[1]);
                RandomList.Add(TextureList[0]);
            }
            else if (index.Count > 2)
            {
                // Draws without replacement: each pick is taken out of TextureList, so with three
                // textures the draws come from 3, then 2, then 1, giving a permutation.
                for (int i = 0; i < index.Count; i++)
                {
                    int randomIndex = UnityEngine.Random.Range(0, TextureList.Count);
                    RandomList.Add(TextureList[randomIndex]);
                    TextureList.RemoveAt(randomIndex);
                }
            }

            // The i-th shuffled texture goes to material index[i] and to the button of that name,
            // sized to fit 80x80 by its aspect.
            for (int i = 0; i < index.Count; i++)
            {
                UIPinhua.GetComponent<PinhuaMonomer>().ChangeTexture(index[i], RandomList[i]);
                ButtonList.Find(index[i].ToString()).transform.FindChild("ProductImage").GetComponent<RawImage>().texture = RandomList[i];

                if (RandomList[i].width > RandomList[i].height)
                {
                    ButtonList.Find(index[i].ToString()).transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80f, 80f * RandomList[i].height / RandomList[i].width);
                }
                else if (RandomList[i].width < RandomList[i].height)
                {
                    ButtonList.Find(index[i].ToString()).transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80f * RandomList[i].width / RandomList[i].height, 80f);
                }
                else
                {
                    ButtonList.Find(index[i].ToString()).transform.FindChild("ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80f, 80f);
                }
            }
        }
    }

    //选择产品更换材质
    public void SelectProduct()
    {
        // The viewer is given the number of material buttons; its callback receives the chosen
        // product ids.
        ProductViewer.Show(ButtonList.childCount, new UnityAction<ArrayList>(SelectProduct_CallBack));
    }

    private void SelectProduct_CallBack(ArrayList Items)
    {
        // Started by name, and also stopped by the StopAllCoroutines in CreatPinHua.
        StartCoroutine("ILoadProduct", Items);
    }

    //从库中加载产品贴图
    IEnumerator ILoadProduct(ArrayList Items)
    {
        // The i-th chosen product is paired with the i-th button in list order, and that button's
        // name gives the material index.
        for (int i = 0; i < Items.Count; i++)
        {
            int Index = int.Parse(ButtonList.GetChild(i).name);
            string ProductId = Items[i].ToString();

            foreach (XmlNode node in GlobalClass.ProductNodes)
            {
                // Looks up the product node whose "cid" matches, then loads the file named by its
                // "puthumb" attribute from the product folder.
                if (node.Attributes["cid"].Value == ProductId)
                {
                    WWW LoadTexture = new WWW(@"file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["puthumb"].Value));
                    yield return LoadTexture;
                    if (string.IsNullOrEmpty(LoadTexture.error))
                    {
                        Texture2D texture = LoadTexture.texture;
                        // The texture is named after the product id before it goes onto the
                        // material and the button image.
                        texture.name = node.Attributes["cid"].Value;
                        UIPinhua.GetComponent<PinhuaMonomer>().ChangeTexture(Index, texture);
                        ButtonList.FindChild(Index + "/ProductImage").GetComponent<RawImage>().texture = texture;
                        if (texture.width > texture.height)
                        {
                            ButtonList.FindChild(Index + "/ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80f, 80f * texture.height / texture.width);
                        }
                        else if (texture.width < texture.height)
                        {
                            ButtonList.FindChild(Index + "/ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80f * texture.width / texture.height, 80f);
                        }
                        else
                        {
                            ButtonList.FindChild(Index + "/ProductImage").GetComponent<RectTransform>().sizeDelta = new Vector2(80f, 80f);
                        }
                    }
                    // The search stops at the first matching node, even if its load failed.
                    break;
                }
            }
        }
        // Releases assets no longer referenced after the textures have been swapped.
        Resources.UnloadUnusedAssets();
    }
}
