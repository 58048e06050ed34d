/*
 * Saves the current room design as a plan folder and rebuilds a scene from such a folder. Saving
 * begins at SavePlan_Click, which needs IsUseProduct to find at least one real product. The
 * SavePlan coroutine then captures a screenshot, and CreatPlanXml writes paving.xml (built by
 * CreatPavingString), plan.xml and one image file per textured object, after which a database row
 * is added. Loading goes through RestorePlan, which Start calls when the static IsLoadPlan and
 * LoadPlanName were set before the scene opened. LoadPlan then replays each plan.xml element in
 * document order for format versions 3.0 and 4.0. Both directions walk the same shared state (the
 * siblings of ModeStaticClass.ModeClass, PinhuaController.UserController.PinhuaList and
 * BodaxianController.Init.BodaxianList), so every attribute name written here must match the one
 * read back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ZXing;
using System.Data;
using Mono.Data.Sqlite;

/// <summary>
/// Scene component that serialises the design to disk and deserialises it again; the save and load
/// paths are written separately, so a field added to one branch of CreatPlanXml needs a matching
/// read in the corresponding LoadPlan branch.
/// </summary>
public class PlanController : MonoBehaviour
{
    /// <summary>
    /// Root of the on-screen UI; SavePlan hides it before the screenshot so it does not appear in
    /// SceneImage.jpg, and only the role "5" branch re-enables it inside this class.
    /// </summary>
    public GameObject WindowsUI;
    /// <summary>
    /// Folder name (not a full path) of the plan to open when the scene starts; RestorePlan joins
    /// it to GlobalClass.GetUserPlan_Path(), and LoadPlan resets it to empty when it finishes.
    /// </summary>
    public static string LoadPlanName;
    /// <summary>
    /// Static flag set outside this class before the scene is opened; Start only restores a plan
    /// while it is true, and LoadPlan clears it at the end so a later Start in the same session
    /// does not load the plan a second time.
    /// </summary>
    public static bool IsLoadPlan = false;
    /// <summary>
    /// Static access point to the component, filled in Awake; only the first instance to wake is
    /// kept, later instances leave it unchanged.
    /// </summary>
    public static PlanController UserPlan;
    private void Awake()
    {
        // Keep the first instance; a second PlanController in the scene does not replace the
        // reference.
        if (UserPlan == null)
        {
            UserPlan = this;
        }
    }
    void Start()
    {
        // Automatic restore on scene start: both the static flag and a non-empty plan name are
        // required, otherwise the scene opens with its default content.
        if (IsLoadPlan && LoadPlanName != string.Empty)
        {
            RestorePlan(LoadPlanName);
        }
    }

    /// <summary>
    /// 创建方案
    /// </summary>
    public void CreatPlanXml(string Dirpath)
    {
        // Writes the complete plan into Dirpath, which must already exist (SavePlan creates it).
        // Produces paving.xml, plan.xml, and a JPG or PNG for each textured object. The texXml
        // fragments are collected in a fixed order: version, reject, House/Pinhua layer objects in
        // child order, index, pinhua list, bodaxian list. LoadPlan replays them in this same
        // document order.
        string FilePath = Dirpath + "/plan.xml";
        // paving.xml is written first and fully independently of plan.xml, so if a later step
        // throws, the product summary file may exist without a matching plan.xml.
        CreatMaterialDetailed(Dirpath);
        ////保存方案中每个贴图材料的详细信息
        string pavXml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><note><scenenumber psbparent='" + PSBLoadProduct.ParentName + "'>" + GlobalClass.OpenSceneName + "</scenenumber>content</note>";

        // All child elements are appended here and later substituted for the "content" placeholder
        // in pavXml; each starts with a newline only for readability, because XmlDocument drops
        // that whitespace on load.
        string texXml = string.Empty;
        // The version element must be the second child of note (after scenenumber) because
        // LoadPlan checks pavnodes[1] to choose between the 3.0 and 4.0 readers; this writer
        // always produces 4.0.
        texXml += "\n<version content='4.0'/>";
        // Reflection depths and the shadow switch from RejectController are stored as plain
        // ToString values; the 4.0 reader parses them back with float.Parse and bool.Parse
        // ("True"/"False").
        texXml += "\n<xml type='reject' floorReflection='" + RejectController.Init.FloorReflectionDepth.ToString() + "' wallReflection='" + RejectController.Init.WallReflectionDepth.ToString() + "' isEnableShadow='" + RejectController.Init.IsEnableShadow.ToString() + "' />";
        ///把每个平面贴图保存到专属文件夹
        Transform ParentTransform = ModeStaticClass.ModeClass.transform.parent;
        // Walks every sibling of the model object; the layer decides the element type: "House"
        // objects become type='zhuan' and "Pinhua" objects become type='housepinhua'; all other
        // layers are ignored.
        for (int i = 0; i < ParentTransform.childCount; i++)
        {
            GameObject temp = ParentTransform.GetChild(i).gameObject;
            // House-layer objects are flat surfaces whose material carries the main texture plus
            // the custom shader properties _Angle, _OpenZF and the _ZhuanFeng texture transform.
            if (temp.layer == LayerMask.NameToLayer("House"))
            {
                #region 背景墙，自由铺贴,下水道
                // Accessing .material returns the renderer's own material instance, so the values
                // read below are the ones currently shown on this object.
                Material mat = temp.GetComponent<MeshRenderer>().material;
                Texture2D tex = mat.mainTexture as Texture2D;
                Vector2 tiling = new Vector2(mat.mainTextureScale.x, mat.mainTextureScale.y);
                Vector2 offset = new Vector2(mat.mainTextureOffset.x, mat.mainTextureOffset.y);
                // _Angle and _OpenZF must exist on the shader; GetFloat returns 0 for a property
                // the shader lacks, which would then be saved as 0.
                float angle = mat.GetFloat("_Angle");
                float openzf = mat.GetFloat("_OpenZF");
                Vector2 zftitling = mat.GetTextureScale("_ZhuanFeng");
                Vector2 zfoffset = mat.GetTextureOffset("_ZhuanFeng");
                // -1 for both indices and an empty chamfer id mean "no ZhuanFeng entry"; the
                // loader only calls SetZhuanFeng when neither index is -1.
                int zfindex = -1;
                int zfcolorindex = -1;
                string chamferzfid = string.Empty;
                // HaveZhuanFeng is keyed by object name and holds ZhuanFeng entries; only objects
                // present in it contribute their stored indices and chamfer id.
                if (ModeStaticClass.ModeClass.HaveZhuanFeng.Contains(temp.name))
                {
                    ZhuanFeng zf = (ZhuanFeng)ModeStaticClass.ModeClass.HaveZhuanFeng[temp.name];
                    zfindex = zf.ZhuanFengIndex;
                    zfcolorindex = zf.ColorIndex;
                    chamferzfid = zf.ZhuanFengId;
                }
                try
                {
                    // Encoding throws if the texture is missing or not readable; the catch below
                    // logs the message and skips this object, so the rest of the plan is still
                    // saved.
                    byte[] bytes = tex.EncodeToJPG();
                    if (bytes.Length > 0)
                    {
                        // The image file is named after the scene object, e.g. object "Floor1"
                        // gives Floor1.jpg; two siblings with the same name would overwrite each
                        // other's file.
                        File.WriteAllBytes(Dirpath + "/" + temp.name + ".jpg", bytes);
                        // Vectors use Unity's formatted ToString, e.g. tiling (2, 3) becomes
                        // "(2.000, 3.000)", which GlobalClass.StringToVector2 reads back;
                        // productname holds the texture name so the product identity survives the
                        // save.
                        texXml += "\n<xml modename='" + temp.name + "' type='zhuan' texturename='" + temp.name + ".jpg' productname='" + tex.name + "' tiling='" + tiling.ToString("0.000") + "' offset='" + offset.ToString("0.000") + "' angle='" + angle.ToString("0.000") + "' openzf='" + openzf.ToString() + "' zftiling='" + zftitling.ToString("0.000") + "' zfoffset='" + zfoffset.ToString("0.000") + "' zfindex='" + zfindex.ToString() + "' zfcolorindex='" + zfcolorindex.ToString() + "' chamferzfid='" + chamferzfid + "'/>";
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.Log(ex.Message);
                }
                #endregion
            }
            else if (temp.layer == LayerMask.NameToLayer("Pinhua"))
            {
                #region 花片
                // Pinhua-layer objects keep their texture on a child called "Zhuan"; FindChild
                // returns null if that child is missing, which would throw outside the try block.
                Material mat = temp.transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material;
                Texture2D tex = mat.mainTexture as Texture2D;
                Vector3 Position = temp.transform.localPosition;
                Vector3 Rotation = temp.transform.localRotation.eulerAngles;
                // The saved scale is DragMode.DefaultScale, not transform.localScale; the loader
                // writes it back into DefaultScale, so DragMode is relied on to apply it.
                Vector3 Scale = temp.GetComponent<DragMode>().DefaultScale;
                DragMode DM = temp.GetComponent<DragMode>();
                try
                {
                    // The texture format picks the file type: RGB24 goes to JPG, ARGB32 or RGBA32
                    // go to PNG so transparency is kept; any other format writes neither a file
                    // nor an XML element.
                    if (tex.format == TextureFormat.RGB24)
                    {
                        byte[] bytes = tex.EncodeToJPG();
                        if (bytes.Length > 0)
                        {
                            File.WriteAllBytes(Dirpath + "/" + temp.name + ".jpg", bytes);
                            // Position is local to the shared parent and written with four
                            // decimals, one more than the other vectors; the loader sets it back
                            // as localPosition after re-parenting.
                            texXml += "\n<xml modename='" + temp.name + "' type='housepinhua' texturename='" + temp.name + ".jpg' productname='" + tex.name + "' position='" + Position.ToString("0.0000") + "' rotation='" + Rotation.ToString("0.000") + "' scale='" + Scale.ToString("0.000") + "' iszhuanfeng='" + DM.IsZhuanFeng.ToString() + "' zfcolorindex='" + DM.ZFColorIndex.ToString() + "' zfindex='" + DM.ZFIndex.ToString() + "' chamferzfid='" + DM.ChamferId + "' angle='" + DM.Angle.ToString("0.000") + "' islockposition='" + DM.IsLockPosition.ToString() + "' islockuv='" + DM.IsLockUV.ToString() + "'/>";
                        }
                    }
                    else if (tex.format == TextureFormat.ARGB32 || tex.format == TextureFormat.RGBA32)
                    {
                        // PNG encoding keeps the alpha channel that JPG would drop.
                        byte[] bytes = tex.EncodeToPNG();
                        if (bytes.Length > 0)
                        {
                            File.WriteAllBytes(Dirpath + "/" + temp.name + ".png", bytes);
                            // Same attribute set as the RGB24 branch except for the .png
                            // texturename, so the loader does not need to know which format was
                            // used.
                            texXml += "\n<xml modename='" + temp.name + "' type='housepinhua' texturename='" + temp.name + ".png' productname='" + tex.name + "' position='" + Position.ToString("0.0000") + "' rotation='" + Rotation.ToString("0.000") + "' scale='" + Scale.ToString("0.000") + "' iszhuanfeng='" + DM.IsZhuanFeng.ToString() + "' zfcolorindex='" + DM.ZFColorIndex.ToString() + "' zfindex='" + DM.ZFIndex.ToString() + "' chamferzfid='" + DM.ChamferId + "' angle='" + DM.Angle.ToString("0.000") + "'  islockposition='" + DM.IsLockPosition.ToString() + "'  islockuv='" + DM.IsLockUV.ToString() + "'/>";
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.Message);
                }
                #endregion
            }
        }
        // Stores the texture controller's Index as an integer; LoadPlan assigns it back directly.
        texXml += "\n<xml type='index' value='" + TextureController.UserTexture.Index.ToString() + "'/>";
        // Second pass over the pinhua list, which is separate from the scene siblings walked
        // above; each entry writes a type='pinhua' element plus its texture files.
        for (int i = 0; i < PinhuaController.UserController.PinhuaList.Count; i++)
        {
            PinhuaData temp = PinhuaController.UserController.PinhuaList[i];
            GameObject ParentObject = temp.PinhuaObject;
            // Names may carry a suffix after '*': "ph01*abc" gives ParentName "ph01", which
            // selects the branch below.
            string ParentName = ParentObject.name.Split('*')[0];
            // ChildName makes file names unique per entry. For example "ph01*abc" gives "abc",
            // while a name without '*' such as "ph01" at index 2 gives "ph012". The loader keeps
            // the full name, so a reloaded plan reuses the same ChildName on its next save.
            string ChildName = ParentObject.name.Contains("*") ? ParentObject.name.Split('*')[1] : ParentObject.name + i;
            // The branch is chosen by the name prefix here, while CreatPavingString and
            // IsUseProduct choose by PinhuaTypeObject.Type, so the two must agree for a given
            // object.
            switch (ParentName)
            {
                case "ph01":
                    #region ClassicFlower
                    PinhuaChildPosition C1 = ParentObject.GetComponent<PinhuaChildPosition>();
                    string ChildData = string.Empty;
                    // Each sub-texture is exported only when IsUseTextrue accepts its name;
                    // skipped parts get no attribute, and the loader then keeps the texture that
                    // comes with the model asset.
                    if (IsUseTextrue(C1.Zhuanjiao.name))
                    {
                        File.WriteAllBytes(Dirpath + "/Zhuanjiao" + ChildName + ".jpg", C1.Zhuanjiao.EncodeToJPG());
                        // Each ChildData fragment begins with a space so it can be concatenated
                        // directly into the element. For ChildName "abc" and a texture named P1,
                        // this writes zhuanjiao='Zhuanjiaoabc.jpg' zjproductname='P1'.
                        ChildData += " zhuanjiao='Zhuanjiao" + ChildName + ".jpg' zjproductname='" + C1.Zhuanjiao.name + "'";
                    }
                    if (IsUseTextrue(C1.Bodaxian.name))
                    {
                        File.WriteAllBytes(Dirpath + "/Bodaxian" + ChildName + ".jpg", C1.Bodaxian.EncodeToJPG());
                        ChildData += " bodaxian='Bodaxian" + ChildName + ".jpg' bdxproductname='" + C1.Bodaxian.name + "'";
                    }
                    if (IsUseTextrue(C1.Huapian.name))
                    {
                        File.WriteAllBytes(Dirpath + "/Huapian" + ChildName + ".jpg", C1.Huapian.EncodeToJPG());
                        ChildData += " huapian='Huapian" + ChildName + ".jpg' hpproductname='" + C1.Huapian.name + "'";
                    }
                    // The entry's preview image is always saved as ChildName.png; the 4.0 reader
                    // loads it through the image attribute.
                    File.WriteAllBytes(Dirpath + "/" + ChildName + ".png", PinhuaController.UserController.PinhuaList[i].Image.EncodeToPNG());

                    float TempAngle = C1.Angle;
                    Vector2 TempWH = new Vector2(C1.w, C1.h);
                    Vector3 TempPosition = ParentObject.transform.position;
                    // Rotation is copied component by component from the world-space Euler angles;
                    // position is world space too, unlike the local position used for housepinhua.
                    Vector3 TempRotation = new Vector3(ParentObject.transform.rotation.eulerAngles.x, ParentObject.transform.rotation.eulerAngles.y, ParentObject.transform.rotation.eulerAngles.z);
                    // size packs w and h into one Vector2 string; angle and bodaxianwidth come
                    // from the PinhuaChildPosition component and are restored onto it before
                    // Initialize is called.
                    texXml += "\n<xml modename='" + ParentObject.name.ToString() + "' image='" + ChildName + ".png'   type='pinhua' dazhuancut='" + C1.IsDaZhuanCut.ToString() + "' zhuanfengindex='" + C1.ZFIndex.ToString() + "' zhuanfengcolorindex='" + C1.ZFColorIndex.ToString() + "' chamferzfid='" + C1.ChamferId + "'" + ChildData + " size='" + TempWH.ToString("0.000") + "' position='" + TempPosition.ToString("0.000") + "' rotation='" + TempRotation.ToString("0.000") + "' angle='" + TempAngle.ToString("0.000") + "' bodaxianwidth='" + C1.BodaxianWidth.ToString() + "'/>";
                    #endregion
                    break;
                case "ph02":
                    #region DoubleBorderFlower
                    Pinhua2ChildPosition C2 = ParentObject.GetComponent<Pinhua2ChildPosition>();
                    string ChildData2 = string.Empty;
                    if (IsUseTextrue(C2.Zhuanjiao.name))
                    {
                        File.WriteAllBytes(Dirpath + "/Zhuanjiao" + ChildName + ".jpg", C2.Zhuanjiao.EncodeToJPG());
                        ChildData2 += " zhuanjiao='Zhuanjiao" + ChildName + ".jpg'  zjproductname='" + C2.Zhuanjiao.name + "'";
                    }
                    if (IsUseTextrue(C2.Bodaxian.name))
                    {
                        File.WriteAllBytes(Dirpath + "/Bodaxian" + ChildName + ".jpg", C2.Bodaxian.EncodeToJPG());
                        ChildData2 += " bodaxian='Bodaxian" + ChildName + ".jpg'  bdxproductname='" + C2.Bodaxian.name + "'";
                    }
                    if (IsUseTextrue(C2.Bodaxian2.name))
                    {
                        File.WriteAllBytes(Dirpath + "/Bodaxian2" + ChildName + ".jpg", C2.Bodaxian2.EncodeToJPG());
                        ChildData2 += " bodaxian2='Bodaxian2" + ChildName + ".jpg' bdx2productname='" + C2.Bodaxian2.name + "'";
                    }
                    if (IsUseTextrue(C2.Huapian.name))
                    {
                        File.WriteAllBytes(Dirpath + "/Huapian" + ChildName + ".jpg", C2.Huapian.EncodeToJPG());
                        ChildData2 += " huapian='Huapian" + ChildName + ".jpg'  hpproductname='" + C2.Huapian.name + "'";
                    }
                    File.WriteAllBytes(Dirpath + "/" + ChildName + ".png", PinhuaController.UserController.PinhuaList[i].Image.EncodeToPNG());

                    float TempAngle2 = C2.Angle;
                    Vector2 TempWH2 = new Vector2(C2.w, C2.h);
                    Vector3 TempPosition2 = ParentObject.transform.position;
                    Vector3 TempRotation2 = new Vector3(ParentObject.transform.rotation.eulerAngles.x, ParentObject.transform.rotation.eulerAngles.y, ParentObject.transform.rotation.eulerAngles.z);
                    texXml += "\n<xml modename='" + ParentObject.name.ToString() + "'  image='" + ChildName + ".png'  type='pinhua' dazhuancut='" + C2.IsDaZhuanCut.ToString() + "' zhuanfengindex='" + C2.ZFIndex.ToString() + "' zhuanfengcolorindex='" + C2.ZFColorIndex.ToString() + "' chamferzfid='" + C2.ChamferId + "'" + ChildData2 + " size='" + TempWH2.ToString("0.000") + "' position='" + TempPosition2.ToString("0.000") + "' rotation='" + TempRotation2.ToString("0.000") + "' angle='" + TempAngle2.ToString("0.000") + "' bodaxianwidth='" + C2.BodaxianWidth.ToString() + "'/>";
                    #endregion
                    break;
                default:
                    #region 组合花,其他拼花
                    string ChildData3 = string.Empty;
                    // For every other pinhua model, each material slot of the renderer is a
                    // candidate texture; the slot index j becomes part of the attribute names.
                    for (int j = 0; j < ParentObject.GetComponent<MeshRenderer>().materials.Length; j++)
                    {
                        // Only materials using the "Unlit/Texture" shader are treated as product
                        // textures; other slots are neither saved nor restored.
                        if (ParentObject.GetComponent<MeshRenderer>().materials[j].shader.name == "Unlit/Texture")
                        {
                            if (IsUseTextrue(ParentObject.GetComponent<MeshRenderer>().materials[j].mainTexture.name))
                            {
                                // The texture passes through ImageTool.ApplyTextureByTexture
                                // before encoding, and the result is saved as ChildName_j.jpg,
                                // e.g. "abc_1.jpg" for slot 1.
                                File.WriteAllBytes(Dirpath + "/" + ChildName + "_" + j.ToString() + ".jpg", ImageTool.ApplyTextureByTexture(ParentObject.GetComponent<MeshRenderer>().materials[j].mainTexture as Texture2D).EncodeToJPG());
                                // Attributes texture-j and productnamej are read back by material
                                // index, so the model's material order must be the same at save
                                // and load time.
                                ChildData3 += " texture-" + j.ToString() + "='" + ChildName + "_" + j.ToString() + ".jpg' productname" + j.ToString() + "='" + ParentObject.GetComponent<MeshRenderer>().materials[j].mainTexture.name + "'";
                            }
                        }
                    }
                    // The preview image goes to ChildName.png, as in the two fixed pinhua types.
                    File.WriteAllBytes(Dirpath + "/" + ChildName + ".png", PinhuaController.UserController.PinhuaList[i].Image.EncodeToPNG());
                    // These models store a single Diameter value as size instead of a width/height
                    // pair, and they write no angle or ZhuanFeng attributes.
                    float TempWH3 = ParentObject.GetComponent<PinhuaMonomer>().Diameter;
                    Vector3 TempPosition3 = ParentObject.transform.position;
                    Vector3 TempRotation3 = new Vector3(ParentObject.transform.rotation.eulerAngles.x, ParentObject.transform.rotation.eulerAngles.y, ParentObject.transform.rotation.eulerAngles.z);
                    texXml += "\n<xml modename='" + ParentObject.name.ToString() + "' image='" + ChildName + ".png'  type='pinhua'" + ChildData3 + " size='" + TempWH3.ToString("0.000") + "' position='" + TempPosition3.ToString("0.000") + "' rotation='" + TempRotation3.ToString("0.000") + "'/>";
                    #endregion
                    break;
            }
        }
        // Bodaxian entries get one JPG each, named by list position, e.g. the third entry writes
        // bodaxian2.jpg; the element itself comes from BodaxianData.GetXMLString.
        for (int i = 0; i < BodaxianController.Init.BodaxianList.Count; i++)
        {
            BodaxianData bodaxian = BodaxianController.Init.BodaxianList[i];
            try
            {
                // An entry whose texture cannot be encoded is logged and skipped, so neither its
                // file nor its XML element is written.
                byte[] ImageBytes = bodaxian.LineTexture.EncodeToJPG();
                if (ImageBytes.Length > 0)
                {
                    // Files are numbered by list index, so the 4.0 reader rebuilds the list by
                    // appending entries in the same document order.
                    File.WriteAllBytes(Dirpath + "/bodaxian" + i.ToString() + ".jpg", ImageBytes);
                    // GetXMLString receives the same index used in the file name, so the element
                    // can refer to bodaxian{i}.jpg.
                    texXml += "\n" + bodaxian.GetXMLString(i);
                }
            }
            catch (System.Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }
        // The collected elements replace the "content" placeholder inside the note element, after
        // the scenenumber element.
        pavXml = pavXml.Replace("content", texXml);
        // plan.xml is written last, after every image file it refers to.
        File.WriteAllText(FilePath, pavXml);
    }
    ///创建具体材料数据
    private void CreatMaterialDetailed(string DirPath)
    {
        // paving.xml sits next to plan.xml in the plan folder and holds only the product summary
        // from CreatPavingString.
        string Filepath = DirPath + "/paving.xml";
        string XmlString = CreatPavingString();
        File.WriteAllText(Filepath, XmlString);
    }
    public string CreatPavingString()
    {
        // Builds a product summary with one element per textured object: objectname, pavingname
        // (category), pavingnum and productnames. Products are joined with '$'. It is public and
        // returns the text, so the same summary can be produced without writing a file.
        string pavXml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><note>content</note>";
        string pavString = string.Empty;

        // Texture names follow a category@number@products pattern, e.g. "Cat@cg01@P1$P2" splits
        // into category "Cat", number "cg01" and products "P1$P2".
        Transform ParentTransform = ModeStaticClass.ModeClass.transform.parent;
        for (int i = 0; i < ParentTransform.childCount; i++)
        {
            GameObject temp = ParentTransform.GetChild(i).gameObject;
            if (temp.layer == LayerMask.NameToLayer("House"))
            {
                // The cast assumes the main texture is a Texture2D; any other texture type would
                // throw here.
                string textName = ((Texture2D)temp.GetComponent<MeshRenderer>().material.mainTexture).name;
                // Splitting on '@' yields the three parts used below; a name without '@' gives a
                // single part, so indices 1 and 2 are only read after the category check.
                string[] texnamesplit = textName.Split('@');
                // Only the five listed category prefixes produce an entry; House-layer objects
                // with any other texture name are left out of the summary.
                if (texnamesplit[0] == "不规则铺贴" || texnamesplit[0] == "组合铺贴" || texnamesplit[0] == "常规铺贴" || texnamesplit[0] == "背景墙" || texnamesplit[0] == "腰线")
                {
                    // The number and product list are copied verbatim from the texture name, so a
                    // multi-product texture keeps its '$'-joined list.
                    pavString += "\n<xml objectname='" + temp.name + "' pavingname='" + texnamesplit[0] + "' pavingnum='" + texnamesplit[1] + "' productnames='" + texnamesplit[2] + "'/>";
                }
            }
            else if (temp.layer == LayerMask.NameToLayer("Pinhua"))//组合花
            {
                // Pinhua-layer objects read their texture from the "Zhuan" child, as in
                // CreatPlanXml.
                string texname = ((Texture2D)temp.transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material.mainTexture).name;
                // An empty texture name produces no entry; otherwise the whole name is stored as
                // the product, with the fixed category label and an empty number.
                if (texname != string.Empty)
                {
                    pavString += "\n<xml objectname='" + temp.name + "' pavingname='创意' pavingnum='' productnames='" + texname + "'/>";
                }
            }
        }
        for (int i = 0; i < BodaxianController.Init.BodaxianList.Count; i++)
        {
            BodaxianData temp = BodaxianController.Init.BodaxianList[i];
            // Bodaxian textures are checked the same way: a name whose first part is the
            // combination category is split into its parts.
            string texname = temp.LineTexture.name;
            string[] texnamesplit = texname.Split('@');
            // Combination names carry their own number and '$'-joined product list, so those are
            // copied directly.
            if (texnamesplit[0] == "组合铺贴")
            {
                pavString += "\n<xml objectname='" + temp.Name + "' pavingname='" + texnamesplit[0] + "' pavingnum='" + texnamesplit[1] + "' productnames='" + texnamesplit[2] + "' />";
            }
            else if (texnamesplit[0] != string.Empty)
            {
                // Any other non-empty name is recorded as a single product under the regular
                // category with the fixed number cg01; the whole texture name, including any '@'
                // parts, becomes productnames.
                pavString += "\n<xml objectname='" + temp.Name + "' pavingname='常规铺贴' pavingnum='cg01' productnames='" + texname + "' />";
            }
        }
        #region 拼花
        // Each pinhua entry becomes one element named Pinhua{i}; every sub-texture contributes
        // zero or more product names to ProductList.
        for (int i = 0; i < PinhuaController.UserController.PinhuaList.Count; i++)
        {
            GameObject PinhuaObject = PinhuaController.UserController.PinhuaList[i].PinhuaObject;
            string productname = string.Empty;
            // Products are collected per pinhua entry and joined with '$' after the switch;
            // duplicates are kept.
            ArrayList ProductList = new ArrayList();//最终存储的产品名称列表
            // Dispatch is by the PinhuaTypeObject component's Type. A type not matched by any case
            // adds no products, but still produces an element with an empty list.
            switch (PinhuaObject.GetComponent<PinhuaTypeObject>().Type)
            {
                case PinhuaType.oneBodaxian:
                    #region 拼花1
                    // Combination textures contribute each '$'-separated product from their third
                    // '@' part, filtered by IsNotDefaultTextrue. Single textures contribute their
                    // whole name when it is not a default.
                    if (PinhuaObject.GetComponent<PinhuaChildPosition>().Zhuanjiao.name.Contains("组合铺贴"))
                    {
                        //组合产品
                        string[] ProductNames = PinhuaObject.GetComponent<PinhuaChildPosition>().Zhuanjiao.name.Split('@')[2].Split('$');
                        // Example: "Cat@n1@P1$Default$P2" adds P1 and P2; the entry containing
                        // "Default" is dropped.
                        for (int j = 0; j < ProductNames.Length; j++)
                        {
                            if (IsNotDefaultTextrue(ProductNames[j]))
                            {
                                ProductList.Add(ProductNames[j]);
                            }
                        }
                    }
                    else if (IsNotDefaultTextrue(PinhuaObject.GetComponent<PinhuaChildPosition>().Zhuanjiao.name))
                    {
                        //单品产品
                        ProductList.Add(PinhuaObject.GetComponent<PinhuaChildPosition>().Zhuanjiao.name);
                    }

                    // Same rule for the Bodaxian texture of a single-border pinhua.
                    if (PinhuaObject.GetComponent<PinhuaChildPosition>().Bodaxian.name.Contains("组合铺贴"))
                    {
                        //组合产品
                        string[] ProductNames = PinhuaObject.GetComponent<PinhuaChildPosition>().Bodaxian.name.Split('@')[2].Split('$');
                        for (int j = 0; j < ProductNames.Length; j++)
                        {
                            if (IsNotDefaultTextrue(ProductNames[j]))
                            {
                                ProductList.Add(ProductNames[j]);
                            }
                        }
                    }
                    else if (IsNotDefaultTextrue(PinhuaObject.GetComponent<PinhuaChildPosition>().Bodaxian.name))
                    {
                        //单品产品
                        ProductList.Add(PinhuaObject.GetComponent<PinhuaChildPosition>().Bodaxian.name);
                    }

                    // Same rule for the Huapian texture.
                    if (PinhuaObject.GetComponent<PinhuaChildPosition>().Huapian.name.Contains("组合铺贴"))
                    {
                        //组合产品
                        string[] ProductNames = PinhuaObject.GetComponent<PinhuaChildPosition>().Huapian.name.Split('@')[2].Split('$');
                        for (int j = 0; j < ProductNames.Length; j++)
                        {
                            if (IsNotDefaultTextrue(ProductNames[j]))
                            {
                                ProductList.Add(ProductNames[j]);
                            }
                        }
                    }
                    else if (IsNotDefaultTextrue(PinhuaObject.GetComponent<PinhuaChildPosition>().Huapian.name))
                    {
                        //单品产品
                        ProductList.Add(PinhuaObject.GetComponent<PinhuaChildPosition>().Huapian.name);
                    }
                    #endregion 
                    break;
                case PinhuaType.twoBodaxian:
                    #region 拼花2
                    // The two-border type adds a second border texture, Bodaxian2, to the same set
                    // of checks.
                    if (PinhuaObject.GetComponent<Pinhua2ChildPosition>().Zhuanjiao.name.Contains("组合铺贴"))
                    {
                        //组合产品
                        string[] ProductNames = PinhuaObject.GetComponent<Pinhua2ChildPosition>().Zhuanjiao.name.Split('@')[2].Split('$');
                        for (int j = 0; j < ProductNames.Length; j++)
                        {
                            if (IsNotDefaultTextrue(ProductNames[j]))
                            {
                                ProductList.Add(ProductNames[j]);
                            }
                        }
                    }
                    else if (IsNotDefaultTextrue(PinhuaObject.GetComponent<Pinhua2ChildPosition>().Zhuanjiao.name))
                    {
                        ProductList.Add(PinhuaObject.GetComponent<Pinhua2ChildPosition>().Zhuanjiao.name);
                    }
                    if (PinhuaObject.GetComponent<Pinhua2ChildPosition>().Bodaxian.name.Contains("组合铺贴"))
                    {
                        //组合产品
                        string[] ProductNames = PinhuaObject.GetComponent<Pinhua2ChildPosition>().Bodaxian.name.Split('@')[2].Split('$');
                        for (int j = 0; j < ProductNames.Length; j++)
                        {
                            if (IsNotDefaultTextrue(ProductNames[j]))
                            {
                                ProductList.Add(ProductNames[j]);
                            }
                        }
                    }
                    else if (IsNotDefaultTextrue(PinhuaObject.GetComponent<Pinhua2ChildPosition>().Bodaxian.name))
                    {
                        //单品产品
                        ProductList.Add(PinhuaObject.GetComponent<Pinhua2ChildPosition>().Bodaxian.name);
                    }

                    // Unlike the other parts, Bodaxian2 is first checked against
                    // IsNotDefaultTextrue on its whole name; only a non-default name is then split
                    // as a combination or added as a single product.
                    if (IsNotDefaultTextrue(PinhuaObject.GetComponent<Pinhua2ChildPosition>().Bodaxian2.name))
                    {
                        if (PinhuaObject.GetComponent<Pinhua2ChildPosition>().Bodaxian2.name.Contains("组合铺贴"))
                        {
                            //组合产品
                            string[] ProductNames = PinhuaObject.GetComponent<Pinhua2ChildPosition>().Bodaxian2.name.Split('@')[2].Split('$');
                            for (int j = 0; j < ProductNames.Length; j++)
                            {
                                if (IsNotDefaultTextrue(ProductNames[j]))
                                {
                                    ProductList.Add(ProductNames[j]);
                                }
                            }
                        }
                        else
                        {
                            ProductList.Add(PinhuaObject.GetComponent<Pinhua2ChildPosition>().Bodaxian2.name);
                        }
                    }
                    if (PinhuaObject.GetComponent<Pinhua2ChildPosition>().Huapian.name.Contains("组合铺贴"))
                    {
                        //组合产品
                        string[] ProductNames = PinhuaObject.GetComponent<Pinhua2ChildPosition>().Huapian.name.Split('@')[2].Split('$');
                        for (int j = 0; j < ProductNames.Length; j++)
                        {
                            if (IsNotDefaultTextrue(ProductNames[j]))
                            {
                                ProductList.Add(ProductNames[j]);
                            }
                        }
                    }
                    else if (IsNotDefaultTextrue(PinhuaObject.GetComponent<Pinhua2ChildPosition>().Huapian.name))
                    {
                        //单品产品
                        ProductList.Add(PinhuaObject.GetComponent<Pinhua2ChildPosition>().Huapian.name);
                    }
                    #endregion
                    break;
                case PinhuaType.monomer:
                    #region 其他拼花
                    // Monomer pinhua use the renderer's material slots, as in CreatPlanXml's
                    // default branch.
                    for (int j = 0; j < PinhuaObject.GetComponent<MeshRenderer>().materials.Length; j++)
                    {
                        // The same "Unlit/Texture" shader filter as the save path decides which
                        // slots count as products.
                        if (PinhuaObject.GetComponent<MeshRenderer>().materials[j].shader.name == "Unlit/Texture")
                        {
                            // Combination textures expand into their '$'-separated products; a
                            // plain non-default name is added whole.
                            if (PinhuaObject.GetComponent<MeshRenderer>().materials[j].mainTexture.name.Contains("组合铺贴"))
                            {
                                //组合产品
                                string[] ProductNames = PinhuaObject.GetComponent<MeshRenderer>().materials[j].mainTexture.name.Split('@')[2].Split('$');
                                for (int k = 0; k < ProductNames.Length; k++)
                                {
                                    if (IsNotDefaultTextrue(ProductNames[k]))
                                    {
                                        ProductList.Add(ProductNames[k]);
                                    }
                                }
                            }
                            else if (IsNotDefaultTextrue(PinhuaObject.GetComponent<MeshRenderer>().materials[j].mainTexture.name))
                            {
                                //单品产品
                                ProductList.Add(PinhuaObject.GetComponent<MeshRenderer>().materials[j].mainTexture.name);
                            }
                        }
                    }
                    #endregion
                    break;

            }
            //统一处理ProductList
            for (int j = 0; j < ProductList.Count; j++)
            {
                // Joins with '$' and no leading separator, e.g. [P1, P2, P3] becomes "P1$P2$P3";
                // an empty list leaves productname empty.
                if (j == 0)
                {
                    productname += ProductList[j].ToString();
                }
                else
                {
                    productname = productname + "$" + ProductList[j].ToString();
                }
            }
            // pavingnum is the model name before '*', so "ph01*abc" is summarised as ph01.
            pavString += "\n<xml objectname='Pinhua" + i.ToString() + "' pavingname='拼花' pavingnum='" + PinhuaObject.name.Split('*')[0] + "'  productnames='" + productname + "'/>";
        }
        #endregion

        // The gathered elements replace the placeholder inside note, and the string is returned
        // without being written.
        pavXml = pavXml.Replace("content", pavString);
        return pavXml;
    }
    /// <summary>
    /// 是否使用贴图
    /// </summary>
    private bool IsUseTextrue(string name)
    {
        // Names containing "Irregular" or "Default" are treated as placeholder textures and are
        // not exported. An empty name passes this check, unlike IsNotDefaultTextrue.
        if (name.Contains("Irregular") || name.Contains("Default"))
        {
            return false;
        }
        else
        {
            return true;
        }
    }
    /// <summary>
    /// 是否不是默认贴图
    /// </summary>
    private bool IsNotDefaultTextrue(string name)
    {
        // Stricter than IsUseTextrue: an empty name also counts as default. Examples: "" gives
        // false, "TileDefault" gives false, "P1" gives true.
        if (name.Contains("Irregular") || name.Contains("Default") || name == string.Empty)
        {
            return false;
        }
        else
        {
            return true;
        }
    }
    /// <summary>
    /// 方案中是否使用了产品
    /// </summary>
    private bool IsUseProduct()
    {
        // Returns true at the first real product found; the scan order is House/Pinhua-layer
        // siblings, then the bodaxian list, then the pinhua list. It returns false only when all
        // three are exhausted.
        bool IfUseProduct = false;

        #region 遍历底纹，腰线，拼花
        #region 平面铺贴推拉门
        Transform ParentTransform = ModeStaticClass.ModeClass.transform.parent;
        // Walks the same siblings as CreatPlanXml, so the gate matches what would be saved.
        for (int i = 0; i < ParentTransform.childCount; i++)
        {
            GameObject temp = ParentTransform.GetChild(i).gameObject;
            if (temp.layer == LayerMask.NameToLayer("House"))
            {
                string textName = ((Texture2D)temp.GetComponent<MeshRenderer>().material.mainTexture).name;
                string[] texnamesplit = textName.Split('@');
                // For the five category prefixes, the '$'-separated product part is checked item
                // by item; one non-default item is enough.
                if (texnamesplit[0] == "不规则铺贴" || texnamesplit[0] == "组合铺贴" || texnamesplit[0] == "常规铺贴" || texnamesplit[0] == "背景墙" || texnamesplit[0] == "腰线")
                {
                    // The third '@' part is re-split on each loop pass; a category name without
                    // two '@' separators would throw here.
                    for (int j = 0; j < texnamesplit[2].Split('$').Length; j++)
                    {
                        if (IsNotDefaultTextrue(texnamesplit[2].Split('$')[j]))
                        {
                            IfUseProduct = true;
                            return IfUseProduct;
                        }
                    }
                }
            }
            else if (temp.layer == LayerMask.NameToLayer("Pinhua"))//组合花
            {
                // Any Pinhua-layer object counts as a product by itself, without checking its
                // texture name.
                IfUseProduct = true;
                return IfUseProduct;
            }
        }
        #endregion
        #region 平面铺贴地台，包边，吊顶
        // For bodaxian entries, a combination texture needs one non-default product; any other
        // texture needs a non-empty, non-default first '@' part.
        for (int i = 0; i < BodaxianController.Init.BodaxianList.Count; i++)
        {
            BodaxianData temp = BodaxianController.Init.BodaxianList[i];
            string texname = temp.LineTexture.name;
            string[] texnamesplit = texname.Split('@');
            if (texnamesplit[0] == "组合铺贴")
            {
                for (int j = 0; j < texnamesplit[2].Split('$').Length; j++)
                {
                    if (IsNotDefaultTextrue(texnamesplit[2].Split('$')[j]))
                    {
                        IfUseProduct = true;
                        return IfUseProduct;
                    }
                }
            }
            else if (texnamesplit[0] != string.Empty && IsNotDefaultTextrue(texnamesplit[0]))
            {
                // The first '@' part is the whole name when there is no '@', so a plain product
                // texture name counts here.
                IfUseProduct = true;
                return IfUseProduct;
            }
        }
        #endregion
        #region 拼花
        // Pinhua entries are checked part by part with the same combination/single rules as
        // CreatPavingString, returning on the first hit.
        for (int i = 0; i < PinhuaController.UserController.PinhuaList.Count; i++)
        {
            GameObject PinhuaObject = PinhuaController.UserController.PinhuaList[i].PinhuaObject;
            // Dispatch again uses PinhuaTypeObject.Type; an unmatched type adds nothing and the
            // loop moves to the next entry.
            switch (PinhuaObject.GetComponent<PinhuaTypeObject>().Type)
            {
                case PinhuaType.oneBodaxian:
                    #region 拼花1
                    if (PinhuaObject.GetComponent<PinhuaChildPosition>().Zhuanjiao.name.Contains("组合铺贴"))
                    {
                        //组合产品
                        string[] ProductNames = PinhuaObject.GetComponent<PinhuaChildPosition>().Zhuanjiao.name.Split('@')[2].Split('$');
                        for (int j = 0; j < ProductNames.Length; j++)
                        {
                            if (IsNotDefaultTextrue(ProductNames[j]))
                            {
                                IfUseProduct = true;
                                return IfUseProduct;
                            }
                        }
                    }
                    else if (IsNotDefaultTextrue(PinhuaObject.GetComponent<PinhuaChildPosition>().Zhuanjiao.name))
                    {
                        IfUseProduct = true;
                        return IfUseProduct;
                    }

                    if (PinhuaObject.GetComponent<PinhuaChildPosition>().Bodaxian.name.Contains("组合铺贴"))
                    {
                        //组合产品
                        string[] ProductNames = PinhuaObject.GetComponent<PinhuaChildPosition>().Bodaxian.name.Split('@')[2].Split('$');
                        for (int j = 0; j < ProductNames.Length; j++)
                        {
                            if (IsNotDefaultTextrue(ProductNames[j]))
                            {
                                IfUseProduct = true;
                                return IfUseProduct;
                            }
                        }
                    }
                    else if (IsNotDefaultTextrue(PinhuaObject.GetComponent<PinhuaChildPosition>().Bodaxian.name))
                    {
                        IfUseProduct = true;
                        return IfUseProduct;
                    }

                    if (PinhuaObject.GetComponent<PinhuaChildPosition>().Huapian.name.Contains("组合铺贴"))
                    {
                        //组合产品
                        string[] ProductNames = PinhuaObject.GetComponent<PinhuaChildPosition>().Huapian.name.Split('@')[2].Split('$');
                        for (int j = 0; j < ProductNames.Length; j++)
                        {
                            if (IsNotDefaultTextrue(ProductNames[j]))
                            {
                                IfUseProduct = true;
                                return IfUseProduct;
                            }
                        }
                    }
                    else if (IsNotDefaultTextrue(PinhuaObject.GetComponent<PinhuaChildPosition>().Huapian.name))
                    {
                        IfUseProduct = true;
                        return IfUseProduct;
                    }
                    #endregion 
                    break;
                case PinhuaType.twoBodaxian:
                    #region 拼花2
                    if (PinhuaObject.GetComponent<Pinhua2ChildPosition>().Zhuanjiao.name.Contains("组合铺贴"))
                    {
                        //组合产品
                        string[] ProductNames = PinhuaObject.GetComponent<Pinhua2ChildPosition>().Zhuanjiao.name.Split('@')[2].Split('$');
                        for (int j = 0; j < ProductNames.Length; j++)
                        {
                            if (IsNotDefaultTextrue(ProductNames[j]))
                            {
                                IfUseProduct = true;
                                return IfUseProduct;
                            }
                        }
                    }
                    else if (IsNotDefaultTextrue(PinhuaObject.GetComponent<Pinhua2ChildPosition>().Zhuanjiao.name))
                    {
                        IfUseProduct = true;
                        return IfUseProduct;
                    }
                    if (PinhuaObject.GetComponent<Pinhua2ChildPosition>().Bodaxian.name.Contains("组合铺贴"))
                    {
                        //组合产品
                        string[] ProductNames = PinhuaObject.GetComponent<Pinhua2ChildPosition>().Bodaxian.name.Split('@')[2].Split('$');
                        for (int j = 0; j < ProductNames.Length; j++)
                        {
                            if (IsNotDefaultTextrue(ProductNames[j]))
                            {
                                IfUseProduct = true;
                                return IfUseProduct;
                            }
                        }
                    }
                    else if (IsNotDefaultTextrue(PinhuaObject.GetComponent<Pinhua2ChildPosition>().Bodaxian.name))
                    {
                        //单品产品
                        IfUseProduct = true;
                        return IfUseProduct;
                    }

                    if (PinhuaObject.GetComponent<Pinhua2ChildPosition>().Bodaxian2.name.Contains("组合铺贴"))
                    {
                        //组合产品
                        string[] ProductNames = PinhuaObject.GetComponent<Pinhua2ChildPosition>().Bodaxian2.name.Split('@')[2].Split('$');
                        for (int j = 0; j < ProductNames.Length; j++)
                        {
                            if (IsNotDefaultTextrue(ProductNames[j]))
                            {
                                IfUseProduct = true;
                                return IfUseProduct;
                            }
                        }
                    }
                    else if (IsNotDefaultTextrue(PinhuaObject.GetComponent<Pinhua2ChildPosition>().Bodaxian2.name))
                    {
                        //单品产品
                        IfUseProduct = true;
                        return IfUseProduct;
                    }

                    if (PinhuaObject.GetComponent<Pinhua2ChildPosition>().Huapian.name.Contains("组合铺贴"))
                    {
                        //组合产品
                        string[] ProductNames = PinhuaObject.GetComponent<Pinhua2ChildPosition>().Huapian.name.Split('@')[2].Split('$');
                        for (int j = 0; j < ProductNames.Length; j++)
                        {
                            if (IsNotDefaultTextrue(ProductNames[j]))
                            {
                                IfUseProduct = true;
                                return IfUseProduct;
                            }
                        }
                    }
                    else if (IsNotDefaultTextrue(PinhuaObject.GetComponent<Pinhua2ChildPosition>().Huapian.name))
                    {
                        //单品产品
                        IfUseProduct = true;
                        return IfUseProduct;
                    }
                    #endregion
                    break;
                case PinhuaType.monomer:
                    #region 其他拼花
                    // Monomer pinhua: only "Unlit/Texture" slots are inspected, as in the save and
                    // summary paths.
                    for (int j = 0; j < PinhuaObject.GetComponent<MeshRenderer>().materials.Length; j++)
                    {
                        if (PinhuaObject.GetComponent<MeshRenderer>().materials[j].shader.name == "Unlit/Texture")
                        {
                            if (PinhuaObject.GetComponent<MeshRenderer>().materials[j].mainTexture.name.Contains("组合铺贴"))
                            {
                                //组合产品
                                string[] ProductNames = PinhuaObject.GetComponent<MeshRenderer>().materials[j].mainTexture.name.Split('@')[2].Split('$');
                                for (int k = 0; k < ProductNames.Length; k++)
                                {
                                    if (IsNotDefaultTextrue(ProductNames[k]))
                                    {
                                        IfUseProduct = true;
                                        return IfUseProduct;
                                    }
                                }
                            }
                            else if (IsNotDefaultTextrue(PinhuaObject.GetComponent<MeshRenderer>().materials[j].mainTexture.name))
                            {
                                //单品产品
                                IfUseProduct = true;
                                return IfUseProduct;
                            }
                        }
                    }
                    #endregion
                    break;

            }
        }
        #endregion
        #endregion

        // Reached only when nothing matched, so this returns false.
        return IfUseProduct;
    }
    public void SavePlan_Click()
    {

        // Saving is refused unless at least one real product is placed, so every saved plan has a
        // non-empty product summary.
        if (IsUseProduct())
        {
            StartCoroutine(SavePlan());
        }
        else
        {
            // Message shown when no product was found; nothing is written and the coroutine is not
            // started.
            UguiMessageBox.Show("提示", "必须使用一种产品才可以保存方案", UguiMessageButtonStyle.Ok);
        }
    }

    //保存方案
    IEnumerator SavePlan()
    {
        // The UI is hidden before the frame is rendered, so the screenshot taken after
        // WaitForEndOfFrame shows only the scene.
        WindowsUI.SetActive(false);
        //获取单位缩放组件的状态
        bool LocationShow = false;
        // The visibility of the unit-scale helper is saved first, so it is only re-shown if it was
        // visible before.
        if (ModeStaticClass.ModeClass.LocationObject != null)
        {
            LocationShow = ModeStaticClass.ModeClass.LocationObject.activeSelf;
        }
        //隐藏单位缩放组件
        if (LocationShow)
        {
            ModeStaticClass.ModeClass.LocationObject.SetActive(false);
        }
        // Waiting for the end of the frame makes sure the frame without UI and helper has been
        // rendered before ReadPixels copies the screen.
        yield return new WaitForEndOfFrame();
        System.DateTime time = System.DateTime.Now;
        // The folder name is the scene name plus an MD5 of the current time string. The same
        // DateTime is later formatted for the database row, so the folder and the record share one
        // timestamp.
        string PlanName = GlobalClass.OpenSceneName + GlobalClass.MD5Encrypt(time.ToString());
        string Dirpath = GlobalClass.GetUserPlan_Path() + "/" + PlanName;
        // An existing folder with the same name is deleted recursively, so files from an earlier
        // save never mix with the new ones.
        if (Directory.Exists(Dirpath))
        {
            Directory.Delete(Dirpath, true);
        }
        Directory.CreateDirectory(Dirpath);
        // The screenshot covers the full screen at its current resolution.
        int Texturewidth = Screen.width;
        int Textureheight = Screen.height;
        // RGB24 without mipmaps holds just the colour pixels needed for the JPG.
        Texture2D t = new Texture2D(Texturewidth, Textureheight, TextureFormat.RGB24, false);
        // ReadPixels copies from the frame just rendered into the CPU-side texture; Apply is not
        // needed because EncodeToJPG reads that CPU data.
        t.ReadPixels(new Rect(0, 0, Texturewidth, Textureheight), 0, 0, false);
        // SceneImage.jpg is encoded at quality 90 and serves as the plan's preview image.
        File.WriteAllBytes(Dirpath + "/SceneImage.jpg", t.EncodeToJPG(90));
        // The temporary texture is destroyed at once, since each save would otherwise leave a
        // screen-sized texture in memory.
        Destroy(t);
        //恢复单位缩放组件的状态
        if (LocationShow)
        {
            // The helper is restored right after the capture, before the slower file writing
            // starts.
            ModeStaticClass.ModeClass.LocationObject.SetActive(true);
        }
        // Writes paving.xml, plan.xml and all texture files into the new folder.
        CreatPlanXml(Dirpath);
        // Registers the plan by folder name, scene and a minute-precision timestamp such as
        // "2000-01-31 14:05".
        UserDataHelper.InsertPlan(PlanName, GlobalClass.OpenSceneName, time.ToString("yyyy-MM-dd HH:mm"));
        // Role "5" only gets a local-save notice and the UI back; other roles hand the plan name,
        // scene and folder to OrderController.
        if (UserDataHelper.Role == "5")
        {
            UguiNoticeBox.Show("方案已经保存到本地，请前往个人中心查看");
            WindowsUI.SetActive(true);
        }
        else
        {
            // In this branch WindowsUI is not reactivated inside this class.
            OrderController.Init.SetOrderInformation(PlanName, GlobalClass.OpenSceneName, Dirpath);
        }
    }
    //清空列表中的物体
    private void ClearList(RectTransform List)
    {
        // Destroy is deferred to the end of the frame, so the child count stays stable while this
        // loop runs.
        for (int i = 0; i < List.childCount; i++)
        {
            Destroy(List.GetChild(i).gameObject);
        }
        // DetachChildren empties the list at once, so anything that counts children in the same
        // frame sees it as empty.
        List.DetachChildren();
        // Frees assets no longer referenced once the destroyed items are gone.
        Resources.UnloadUnusedAssets();
    }
    public void RestorePlan(string PlanName)
    {
        // Builds the full folder path from the plan name and starts the asynchronous load; the
        // method returns before loading finishes.
        string Dirpath = GlobalClass.GetUserPlan_Path() + "/" + PlanName;
        StartCoroutine(LoadPlan(Dirpath));
    }

    //恢复加载方案
    IEnumerator LoadPlan(string dirpath)
    {
        // The waiting box stays open until one of the Close calls below; every normal exit path
        // closes it.
        UguiWaitingBox.Show("加载中...");
        WWW LoadXml = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/plan.xml"));
        yield return LoadXml;
        // A read error (missing folder or plan.xml) skips parsing and shows the "missing file"
        // message below.
        if (string.IsNullOrEmpty(LoadXml.error))
        {
            XmlDocument XDT = new XmlDocument();
            // With no resolver, external entities and DTDs in the file are not fetched while
            // parsing.
            XDT.XmlResolver = null;
            XDT.LoadXml(LoadXml.text);
            // ChildNodes of note are scenenumber, version, then the xml elements; the newlines
            // added by the writer are dropped by LoadXml, so index 1 is the version element.
            XmlNodeList pavnodes = XDT.SelectSingleNode("note").ChildNodes;
            // Version 3.0 has no reject or bodaxian elements and no chamfer ids; 4.0 is what
            // CreatPlanXml writes; any other version is rejected with a message.
            if (pavnodes[1].Name == "version" && pavnodes[1].Attributes["content"].Value == "3.0")
            {
                #region 旧方式
                // psbparent is optional; when absent, PSBLoadProduct.ParentName keeps its current
                // value.
                if (pavnodes[0].Attributes["psbparent"] != null)
                {
                    PSBLoadProduct.ParentName = pavnodes[0].Attributes["psbparent"].Value;
                }
                //清空贴图数据
                TextureController.UserTexture.ZFScaleList.Clear();

                // Scene siblings whose names contain "Product" are destroyed before the elements
                // are replayed; Destroy is deferred, so the loop index stays valid.
                for (int i = 0; i < ModeStaticClass.ModeClass.transform.parent.childCount; i++)
                {
                    if (ModeStaticClass.ModeClass.transform.parent.GetChild(i).name.Contains("Product"))
                    {
                        Destroy(ModeStaticClass.ModeClass.transform.parent.GetChild(i).gameObject);
                    }
                }
                // Elements are replayed in file order; only elements named "xml" are handled, so
                // scenenumber and version are skipped.
                foreach (XmlNode node in pavnodes)
                {
                    if (node.Name == "xml")
                    {
                        // An element whose type is not listed is ignored; a missing type attribute
                        // throws.
                        switch (node.Attributes["type"].Value)
                        {
                            case "zhuan":
                                #region 平面铺贴
                                // GetGameObject looks the surface up by its saved name, so
                                // renaming a scene object breaks restoring its texture.
                                Material zhuan_mat = ModeStaticClass.ModeClass.GetGameObject(node.Attributes["modename"].Value).GetComponent<MeshRenderer>().material;
                                // Each using block disposes the WWW once its texture has been
                                // used; the coroutine yields inside it until the file is read.
                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["texturename"].Value)))
                                {
                                    // The coroutine pauses here until the texture file is read, so
                                    // one element is restored per load rather than in parallel.
                                    yield return LoadTexture;
                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                    {
                                        Vector2 tiling = GlobalClass.StringToVector2(node.Attributes["tiling"].Value);
                                        Vector2 offset = GlobalClass.StringToVector2(node.Attributes["offset"].Value);
                                        float angle = float.Parse(node.Attributes["angle"].Value);
                                        // The loaded texture is passed through
                                        // ImageTool.ApplyTextureOfMips before use, then renamed to
                                        // the saved product name so later saves and the product
                                        // summary still see the product identity.
                                        zhuan_mat.mainTexture = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                        zhuan_mat.mainTexture.name = node.Attributes["productname"].Value;
                                        zhuan_mat.mainTextureOffset = offset;
                                        zhuan_mat.mainTextureScale = tiling;
                                        zhuan_mat.SetFloat("_Angle", angle);
                                    }
                                    else
                                    {
                                        UguiMessageBox.Show("提示", LoadTexture.error, UguiMessageButtonStyle.Ok);
                                    }
                                }
                                break;
                            #endregion
                            // Version 3.0 kept the ZhuanFeng data in a separate element whose
                            // modename carries a "_z" suffix.
                            case "zhuanfeng"://已废弃
                                #region 专封
                                // The suffix is removed to find the surface, e.g. "Floor_z"
                                // resolves to "Floor".
                                GameObject zhuanfeng = ModeStaticClass.ModeClass.GetGameObject(node.Attributes["modename"].Value.Replace("_z", string.Empty)).gameObject;//去掉物体名称的"_z"标识
                                try
                                {
                                    Material ZFMaterial = zhuanfeng.GetComponent<MeshRenderer>().material;
                                    // When meshenable is false, only _OpenZF is set to 0;
                                    // otherwise the ZhuanFeng transform, texture and colour are
                                    // applied.
                                    if (bool.Parse(node.Attributes["meshenable"].Value))
                                    {
                                        float openzf = 1f;
                                        Vector2 zftiling = GlobalClass.StringToVector2(node.Attributes["tiling"].Value);
                                        Vector2 zfoffset = GlobalClass.StringToVector2(node.Attributes["offset"].Value);
                                        int zfindex = int.Parse(node.Attributes["textureindex"].Value);
                                        int zfcolorindex = int.Parse(node.Attributes["colorindex"].Value);

                                        ZFMaterial.SetFloat("_OpenZF", openzf);
                                        ZFMaterial.SetTextureScale("_ZhuanFeng", zftiling);
                                        ZFMaterial.SetTextureOffset("_ZhuanFeng", zfoffset);
                                        // The texture and colour are only picked from
                                        // ZFController's lists when both indices are set; -1 means
                                        // none.
                                        if (zfindex != -1 && zfcolorindex != -1)
                                        {
                                            ZFMaterial.SetTexture("_ZhuanFeng", ZFController.Init.ZhuanfengList[zfindex]);
                                            ZFMaterial.SetColor("_ZFColor", ZFController.Init.ZhuanfengColor[zfcolorindex]);
                                        }
                                        // Records the entry under the stripped name with an empty
                                        // chamfer id, so the next save writes it into the 4.0
                                        // zhuan element.
                                        ModeStaticClass.ModeClass.HaveZhuanFeng[node.Attributes["modename"].Value.Replace("_z", string.Empty)] = new ZhuanFeng(zfindex, zfcolorindex, string.Empty);
                                    }
                                    else
                                    {
                                        ZFMaterial.SetFloat("_OpenZF", 0f);
                                    }
                                }
                                catch (UnityException ex)
                                {
                                    UguiMessageBox.Show("提示", ex.Message, UguiMessageButtonStyle.Ok);
                                }
                                break;
                            #endregion
                            case "housepinhua":
                                #region 地面铺贴中的拼花
                                // A floor pinhua is rebuilt from the ProductModeBase prefab; if
                                // the texture fails to load, no object is created and no message
                                // is shown.
                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["texturename"].Value)))
                                {
                                    yield return LoadTexture;
                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                    {
                                        // The new object is renamed to the saved modename before
                                        // it is parented, so it can be found and saved again under
                                        // the same name.
                                        GameObject go = Instantiate(Resources.Load("Prefabs/ProductModeBase")) as GameObject;
                                        go.name = node.Attributes["modename"].Value;
                                        int zfindex = int.Parse(node.Attributes["zfindex"].Value);
                                        int zfcolorindex = int.Parse(node.Attributes["zfcolorindex"].Value);
                                        Material TempMaterial = go.transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material;
                                        TempMaterial.mainTexture = LoadTexture.texture;
                                        TempMaterial.mainTexture.name = node.Attributes["productname"].Value;
                                        DragMode DM = go.GetComponent<DragMode>();
                                        // DragMode.IsLoadPlan marks the object as restored from a
                                        // plan before its other DragMode fields are set.
                                        DM.IsLoadPlan = true;
                                        DM.ZFIndex = zfindex;
                                        DM.ZFColorIndex = zfcolorindex;
                                        DM.IsZhuanFeng = bool.Parse(node.Attributes["iszhuanfeng"].Value);
                                        // Parenting happens before the local position and rotation
                                        // are set, so those values are interpreted relative to the
                                        // shared parent as they were saved.
                                        go.transform.SetParent(ModeStaticClass.ModeClass.transform.parent);// >设置父物体
                                        go.transform.localPosition = GlobalClass.StringToVector3(node.Attributes["position"].Value);
                                        go.transform.localRotation = Quaternion.Euler(GlobalClass.StringToVector3(node.Attributes["rotation"].Value));
                                        DM.DefaultScale = GlobalClass.StringToVector3(node.Attributes["scale"].Value);
                                        // Older files may lack angle or the lock flags; missing
                                        // attributes fall back to 0 and false.
                                        DM.Angle = node.Attributes["angle"] == null ? 0f : float.Parse(node.Attributes["angle"].Value);
                                        DM.IsLockPosition = node.Attributes["islockposition"] == null ? false : bool.Parse(node.Attributes["islockposition"].Value);
                                        DM.IsLockUV = node.Attributes["islockuv"] == null ? false : bool.Parse(node.Attributes["islockuv"].Value);
                                    }
                                }
                                #endregion
                                break;
                            case "index":
                                #region 恢复底纹乱数
                                // Restores the texture controller's Index saved by CreatPlanXml.
                                TextureController.UserTexture.Index = int.Parse(node.Attributes["value"].Value);
                                #endregion
                                break;
                            case "pinhua":
                                #region 恢复拼花
                                // Version 3.0 compares the whole modename, because names there
                                // carry no '*' suffix.
                                if (node.Attributes["modename"].Value == "ph01")
                                {
                                    #region 经典拼花
                                    // The ph01 model comes from the asset bundle folder, not from
                                    // the plan folder; only its textures come from the plan.
                                    using (WWW LoadAsset = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetAssetBunlde_Path() + "/ph01")))
                                    {
                                        yield return LoadAsset;
                                        if (string.IsNullOrEmpty(LoadAsset.error))
                                        {
                                            // Instantiating first and then unloading the bundle
                                            // with false keeps the instantiated object and its
                                            // assets while releasing the bundle itself.
                                            GameObject pinhua = Instantiate(LoadAsset.assetBundle.LoadAsset("ph01")) as GameObject;
                                            // The model is kept inactive while its textures load
                                            // over several frames, and is activated only after
                                            // every field is set.
                                            pinhua.SetActive(false);
                                            // Unload(false) frees the bundle file data but leaves
                                            // the loaded objects intact, so the instance stays
                                            // usable.
                                            LoadAsset.assetBundle.Unload(false);
                                            pinhua.name = "ph01";
                                            PinhuaChildPosition ChildPosition = pinhua.GetComponent<PinhuaChildPosition>();
                                            if (node.Attributes["zhuanjiao"] != null)
                                            {
                                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["zhuanjiao"].Value)))
                                                {
                                                    yield return LoadTexture;
                                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                                    {
                                                        ChildPosition.Zhuanjiao = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                                        ChildPosition.Zhuanjiao.name = node.Attributes["zjproductname"].Value;
                                                    }
                                                }
                                            }
                                            if (node.Attributes["bodaxian"] != null)
                                            {
                                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["bodaxian"].Value)))
                                                {
                                                    yield return LoadTexture;
                                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                                    {
                                                        ChildPosition.Bodaxian = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                                        ChildPosition.Bodaxian.name = node.Attributes["bdxproductname"].Value;
                                                    }
                                                }
                                            }
                                            if (node.Attributes["huapian"] != null)
                                            {
                                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["huapian"].Value)))
                                                {
                                                    yield return LoadTexture;
                                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                                    {
                                                        ChildPosition.Huapian = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                                        ChildPosition.Huapian.name = node.Attributes["hpproductname"].Value;
                                                    }
                                                }
                                            }
                                            // Geometry and ZhuanFeng fields are copied onto
                                            // PinhuaChildPosition before Initialize runs, since
                                            // Initialize is called after them.
                                            ChildPosition.IsDaZhuanCut = bool.Parse(node.Attributes["dazhuancut"].Value);
                                            Vector3 position = GlobalClass.StringToVector3(node.Attributes["position"].Value);
                                            Vector3 rotation = GlobalClass.StringToVector3(node.Attributes["rotation"].Value);
                                            Vector2 size = GlobalClass.StringToVector2(node.Attributes["size"].Value);
                                            pinhua.transform.position = position;
                                            ChildPosition.Angle = float.Parse(node.Attributes["angle"].Value);
                                            pinhua.transform.rotation = Quaternion.Euler(rotation);
                                            ChildPosition.w = size.x;
                                            ChildPosition.h = size.y;
                                            ChildPosition.ZFIndex = int.Parse(node.Attributes["zhuanfengindex"].Value);
                                            ChildPosition.ZFColorIndex = int.Parse(node.Attributes["zhuanfengcolorindex"].Value);
                                            // Only the Y scale changes; X and Z keep the prefab's
                                            // scale.
                                            pinhua.transform.localScale = new Vector3(pinhua.transform.localScale.x, 0.001f, pinhua.transform.localScale.z);//增加矮1mm
                                            pinhua.SetActive(true);
                                            // Initialize is called after SetActive(true), once all
                                            // textures and values are assigned.
                                            ChildPosition.Initialize();
                                            // In 3.0 the preview image always comes from the
                                            // shared pinhua image folder by model name, not from
                                            // the plan folder.
                                            PinhuaController.UserController.PinhuaList.Add(new PinhuaData(ImageTool.LoadTexture2DByPath(GlobalClass.GetPinhuaImage_Path() + "/" + pinhua.name + ".jpg", false), pinhua));
                                        }
                                        else
                                        {
                                            UguiMessageBox.Show("提示", "加载拼花模型失败，文件不存在");
                                        }
                                    }
                                    #endregion
                                }
                                else if (node.Attributes["modename"].Value == "ph02")
                                {
                                    #region 双拼花
                                    using (WWW LoadAsset = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetAssetBunlde_Path() + "/ph02")))
                                    {
                                        yield return LoadAsset;
                                        if (string.IsNullOrEmpty(LoadAsset.error))
                                        {
                                            // Unlike ph01, the ph02 instance is not deactivated
                                            // while its textures load.
                                            GameObject pinhua = Instantiate(LoadAsset.assetBundle.LoadAsset("ph02")) as GameObject;
                                            // The bundle is unloaded with false as soon as the
                                            // instance exists.
                                            LoadAsset.assetBundle.Unload(false);
                                            pinhua.name = "ph02";
                                            Pinhua2ChildPosition ChildPosition = pinhua.GetComponent<Pinhua2ChildPosition>();
                                            if (node.Attributes["zhuanjiao"] != null)
                                            {
                                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["zhuanjiao"].Value)))
                                                {
                                                    yield return LoadTexture;
                                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                                    {
                                                        ChildPosition.Zhuanjiao = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                                        ChildPosition.Zhuanjiao.name = node.Attributes["zjproductname"].Value;
                                                    }
                                                }
                                            }
                                            if (node.Attributes["bodaxian"] != null)
                                            {
                                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["bodaxian"].Value)))
                                                {
                                                    yield return LoadTexture;
                                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                                    {
                                                        ChildPosition.Bodaxian = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                                        ChildPosition.Bodaxian.name = node.Attributes["bdxproductname"].Value;
                                                    }
                                                }
                                            }
                                            if (node.Attributes["bodaxian2"] != null)
                                            {
                                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["bodaxian2"].Value)))
                                                {
                                                    yield return LoadTexture;
                                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                                    {
                                                        ChildPosition.Bodaxian2 = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                                        ChildPosition.Bodaxian2.name = node.Attributes["bdx2productname"].Value;
                                                    }
                                                }
                                            }
                                            if (node.Attributes["huapian"] != null)
                                            {
                                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["huapian"].Value)))
                                                {
                                                    yield return LoadTexture;
                                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                                    {
                                                        ChildPosition.Huapian = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                                        ChildPosition.Huapian.name = node.Attributes["hpproductname"].Value;
                                                    }
                                                }
                                            }
                                            ChildPosition.IsDaZhuanCut = bool.Parse(node.Attributes["dazhuancut"].Value);
                                            Vector3 position = GlobalClass.StringToVector3(node.Attributes["position"].Value);
                                            Vector3 rotation = GlobalClass.StringToVector3(node.Attributes["rotation"].Value);
                                            Vector2 size = GlobalClass.StringToVector2(node.Attributes["size"].Value);
                                            pinhua.transform.position = position;
                                            ChildPosition.Angle = float.Parse(node.Attributes["angle"].Value);
                                            pinhua.transform.rotation = Quaternion.Euler(rotation);
                                            ChildPosition.w = size.x;
                                            ChildPosition.h = size.y;
                                            ChildPosition.ZFIndex = int.Parse(node.Attributes["zhuanfengindex"].Value);
                                            ChildPosition.ZFColorIndex = int.Parse(node.Attributes["zhuanfengcolorindex"].Value);
                                            pinhua.transform.localScale = new Vector3(pinhua.transform.localScale.x, 0.001f, pinhua.transform.localScale.z);//增加矮1mm
                                            pinhua.SetActive(true);
                                            ChildPosition.Initialize();
                                            PinhuaController.UserController.PinhuaList.Add(new PinhuaData(ImageTool.LoadTexture2DByPath(GlobalClass.GetPinhuaImage_Path() + "/" + pinhua.name + ".jpg", false), pinhua));
                                        }
                                        else
                                        {
                                            UguiMessageBox.Show("提示", "加载拼花模型失败，文件不存在");
                                        }
                                    }
                                    #endregion
                                }
                                else
                                {
                                    #region 组合花，其他拼花
                                    // Before a combination model is loaded, every bundle in the
                                    // Combination folder is loaded into the shared
                                    // TextureAssetBundles dictionary; GetFiles throws if that
                                    // folder does not exist.
                                    System.IO.FileInfo[] Textures = new System.IO.DirectoryInfo(GlobalClass.GetAssetBunlde_Path() + "/Combination").GetFiles();
                                    foreach (System.IO.FileInfo temp in Textures)
                                    {
                                        // Bundles already in the dictionary are skipped, so each
                                        // file is loaded once per session; failed loads are not
                                        // added and are retried on the next combination element.
                                        if (!UIController.UIObject.TextureAssetBundles.ContainsKey(temp.Name))
                                        {
                                            // These bundles are kept loaded in the dictionary and
                                            // are not unloaded here.
                                            WWW LoadAsset = new WWW("file://" + GlobalClass.EscapeURL(temp.FullName));
                                            yield return LoadAsset;
                                            if (string.IsNullOrEmpty(LoadAsset.error))
                                            {
                                                // The key is the file name only, such as "tex1"
                                                // rather than the full path.
                                                UIController.UIObject.TextureAssetBundles.Add(temp.Name, LoadAsset.assetBundle);
                                            }
                                        }
                                    }
                                    // The model bundle file and the asset inside it share the
                                    // modename.
                                    using (WWW LoadAsset = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetAssetBunlde_Path() + "/" + node.Attributes["modename"].Value)))
                                    {
                                        yield return LoadAsset;
                                        if (string.IsNullOrEmpty(LoadAsset.error))
                                        {
                                            GameObject pinhua = Instantiate(LoadAsset.assetBundle.LoadAsset(node.Attributes["modename"].Value)) as GameObject;
                                            pinhua.SetActive(false);
                                            // The model bundle is unloaded with false once the
                                            // instance exists; the texture bundles loaded above
                                            // remain in the dictionary.
                                            LoadAsset.assetBundle.Unload(false);
                                            pinhua.name = node.Attributes["modename"].Value;
                                            // Material slots are matched by index to the texture-i
                                            // and productnamei attributes written by CreatPlanXml;
                                            // slots without an attribute keep their bundle
                                            // texture.
                                            for (int i = 0; i < pinhua.GetComponent<MeshRenderer>().materials.Length; i++)
                                            {
                                                // Slots that were not "Unlit/Texture" or held a
                                                // default texture have no attribute and are left
                                                // unchanged.
                                                if (node.Attributes["texture-" + i.ToString()] != null)
                                                {
                                                    using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["texture-" + i.ToString()].Value)))
                                                    {
                                                        yield return LoadTexture;
                                                        if (string.IsNullOrEmpty(LoadTexture.error))
                                                        {
                                                            pinhua.GetComponent<MeshRenderer>().materials[i].mainTexture = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                                            pinhua.GetComponent<MeshRenderer>().materials[i].mainTexture.name = node.Attributes["productname" + i.ToString()].Value;
                                                        }
                                                    }
                                                }
                                            }
                                            Vector3 position = GlobalClass.StringToVector3(node.Attributes["position"].Value);
                                            Vector3 rotation = GlobalClass.StringToVector3(node.Attributes["rotation"].Value);
                                            float size = float.Parse(node.Attributes["size"].Value);
                                            pinhua.transform.position = position;
                                            pinhua.transform.rotation = Quaternion.Euler(rotation);
                                            // A single Diameter value restores the size of these
                                            // models, matching what the save path wrote.
                                            pinhua.GetComponent<PinhuaMonomer>().Diameter = size;
                                            pinhua.SetActive(true);
                                            // The new entry is appended, so PinhuaList order
                                            // follows document order and the next save keeps the
                                            // same order.
                                            PinhuaController.UserController.PinhuaList.Add(new PinhuaData(ImageTool.LoadTexture2DByPath(GlobalClass.GetPinhuaImage_Path() + "/" + pinhua.name + ".jpg", false), pinhua));
                                        }
                                        else
                                        {
                                            UguiMessageBox.Show("提示", "加载拼花模型失败，文件不存在");
                                        }
                                    }
                                    #endregion
                                }
                                #endregion
                                break;
                        }
                    }
                }
                // After all elements are replayed, assets no longer referenced (such as replaced
                // textures) are released.
                Resources.UnloadUnusedAssets();
                UguiWaitingBox.Close();
                #endregion
            }
            else if (pavnodes[1].Name == "version" && pavnodes[1].Attributes["content"].Value == "4.0")
            {
                #region 新方式
                //xml的存储形式：xml 节点形式，每个属性写入一个属性
                //pavnodes[0]  是关于模式和方案编号的数据
                if (pavnodes[0].Attributes["psbparent"] != null)
                {
                    PSBLoadProduct.ParentName = pavnodes[0].Attributes["psbparent"].Value;
                }
                //清空贴图数据
                TextureController.UserTexture.ZFScaleList.Clear();

                // As in 3.0, objects whose names contain "Product" are cleared before replaying;
                // bodaxian and pinhua entries are appended to their lists without clearing them
                // here.
                for (int i = 0; i < ModeStaticClass.ModeClass.transform.parent.childCount; i++)
                {
                    if (ModeStaticClass.ModeClass.transform.parent.GetChild(i).name.Contains("Product"))
                    {
                        Destroy(ModeStaticClass.ModeClass.transform.parent.GetChild(i).gameObject);
                    }
                }
                // Elements are replayed in the order CreatPlanXml wrote them, so reject comes
                // first and bodaxian last.
                foreach (XmlNode node in pavnodes)
                {
                    if (node.Name == "xml")
                    {
                        switch (node.Attributes["type"].Value)
                        {
                            case "reject":
                                #region 反射和阴影
                                // These three values are parsed as written by CreatPlanXml; bad
                                // values throw and end the coroutine.
                                float FloorReflectionDepth = float.Parse(node.Attributes["floorReflection"].Value);
                                float WallReflectionDepth = float.Parse(node.Attributes["wallReflection"].Value);
                                bool IsEnableShadow = bool.Parse(node.Attributes["isEnableShadow"].Value);
                                // All three are applied in one call through RejectController.
                                RejectController.Init.SetReflectionAndShadow(FloorReflectionDepth, WallReflectionDepth, IsEnableShadow);
                                //xml形式 type='reject' floorReflection wallReflection IsEnableShadow 
                                #endregion
                                break;
                            case "bodaxian":
                                #region 地台，吊顶，自定义包边
                                // Bodaxian texture files are named bodaxian{i}.jpg by the writer;
                                // the element's texturename attribute gives the exact file.
                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["texturename"].Value)))
                                {
                                    yield return LoadTexture;
                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                    {
                                        // Unlike the other branches, the bodaxian texture is used
                                        // as loaded, without ApplyTextureOfMips.
                                        Texture2D texture = LoadTexture.texture;
                                        texture.name = node.Attributes["productname"].Value;
                                        // GetBodaxianData receives the whole element and the named
                                        // texture, and the result is appended so list order
                                        // follows the file.
                                        BodaxianController.Init.BodaxianList.Add(BodaxianData.GetBodaxianData(node, texture));
                                        //xml形式 type='bodaxian' texturename productname
                                    }
                                }
                                #endregion
                                break;
                            case "zhuan":
                                #region 平面铺贴 ,处理F3系统变化
                                // The surface must exist under its saved name; GetGameObject is
                                // called before the texture is loaded.
                                Material zhuan_mat = ModeStaticClass.ModeClass.GetGameObject(node.Attributes["modename"].Value).GetComponent<MeshRenderer>().material;
                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["texturename"].Value)))
                                {
                                    yield return LoadTexture;
                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                    {
                                        // The texture is assigned and renamed first; all other
                                        // attributes are parsed afterwards, so a bad attribute
                                        // leaves the new texture in place without the rest.
                                        zhuan_mat.mainTexture = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                        zhuan_mat.mainTexture.name = node.Attributes["productname"].Value;
                                        Vector2 tiling = GlobalClass.StringToVector2(node.Attributes["tiling"].Value);
                                        Vector2 offset = GlobalClass.StringToVector2(node.Attributes["offset"].Value);
                                        float angle = float.Parse(node.Attributes["angle"].Value);
                                        // openzf was written with float.ToString, so "1" parses
                                        // back to exactly 1 and the comparison below holds.
                                        float openzf = float.Parse(node.Attributes["openzf"].Value);
                                        Vector2 zftiling = GlobalClass.StringToVector2(node.Attributes["zftiling"].Value);
                                        Vector2 zfoffset = GlobalClass.StringToVector2(node.Attributes["zfoffset"].Value);
                                        int zfindex = int.Parse(node.Attributes["zfindex"].Value);
                                        int zfcolorindex = int.Parse(node.Attributes["zfcolorindex"].Value);
                                        // chamferzfid is optional in 4.0 files and defaults to
                                        // empty.
                                        string chamferzfid = node.Attributes["chamferzfid"] != null ? node.Attributes["chamferzfid"].Value : string.Empty;

                                        zhuan_mat.mainTextureOffset = offset;
                                        zhuan_mat.mainTextureScale = tiling;
                                        zhuan_mat.SetFloat("_Angle", angle);
                                        zhuan_mat.SetFloat("_OpenZF", openzf);
                                        zhuan_mat.SetTextureScale("_ZhuanFeng", zftiling);
                                        zhuan_mat.SetTextureOffset("_ZhuanFeng", zfoffset);

                                        // Only surfaces with _OpenZF equal to 1 are put back into
                                        // HaveZhuanFeng, keyed by modename, so CreatPlanXml writes
                                        // their indices again on the next save.
                                        if (openzf == 1f)
                                        {
                                            ModeStaticClass.ModeClass.HaveZhuanFeng[node.Attributes["modename"].Value] = new ZhuanFeng(zfindex, zfcolorindex, chamferzfid);
                                        }
                                        // ZFController applies the ZhuanFeng texture, colour and
                                        // chamfer id only when both indices are set; -1 means
                                        // none.
                                        if (zfindex != -1 && zfcolorindex != -1)
                                        {
                                            ZFController.Init.SetZhuanFeng(zhuan_mat, zfindex, zfcolorindex, chamferzfid);
                                        }
                                        //xml形式 type='zhuan' modename texturename productname tiling offset angle

                                    }
                                    else
                                    {
                                        UguiMessageBox.Show("提示", LoadTexture.error, UguiMessageButtonStyle.Ok);
                                    }
                                }
                                #endregion
                                break;
                            case "housepinhua":
                                #region 平面铺贴中的拼花，处理F3系统变化
                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["texturename"].Value)))
                                {
                                    yield return LoadTexture;
                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                    {
                                        // Same rebuild as the 3.0 branch, now also restoring the
                                        // DragMode chamfer id.
                                        GameObject go = Instantiate(Resources.Load("Prefabs/ProductModeBase")) as GameObject;
                                        go.name = node.Attributes["modename"].Value;
                                        int zfindex = int.Parse(node.Attributes["zfindex"].Value);
                                        int zfcolorindex = int.Parse(node.Attributes["zfcolorindex"].Value);
                                        // chamferzfid defaults to empty when missing, like in the
                                        // zhuan branch.
                                        string chamferzfid = node.Attributes["chamferzfid"] != null ? node.Attributes["chamferzfid"].Value : string.Empty;

                                        Material TempMaterial = go.transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material;
                                        TempMaterial.mainTexture = LoadTexture.texture;
                                        TempMaterial.mainTexture.name = node.Attributes["productname"].Value;
                                        DragMode DM = go.GetComponent<DragMode>();
                                        // IsLoadPlan is set on the DragMode before the rest of its
                                        // fields, as in 3.0.
                                        DM.IsLoadPlan = true;
                                        DM.ZFIndex = zfindex;
                                        DM.ZFColorIndex = zfcolorindex;
                                        DM.ChamferId = chamferzfid;
                                        DM.IsZhuanFeng = bool.Parse(node.Attributes["iszhuanfeng"].Value);
                                        go.transform.SetParent(ModeStaticClass.ModeClass.transform.parent);// >设置父物体
                                        go.transform.localPosition = GlobalClass.StringToVector3(node.Attributes["position"].Value);
                                        go.transform.localRotation = Quaternion.Euler(GlobalClass.StringToVector3(node.Attributes["rotation"].Value));
                                        // DefaultScale is restored, not transform.localScale,
                                        // mirroring what CreatPlanXml saved.
                                        DM.DefaultScale = GlobalClass.StringToVector3(node.Attributes["scale"].Value);
                                        DM.Angle = node.Attributes["angle"] == null ? 0f : float.Parse(node.Attributes["angle"].Value);
                                        DM.IsLockPosition = node.Attributes["islockposition"] == null ? false : bool.Parse(node.Attributes["islockposition"].Value);
                                        DM.IsLockUV = node.Attributes["islockuv"] == null ? false : bool.Parse(node.Attributes["islockuv"].Value);
                                    }
                                }
                                #endregion
                                break;
                            case "index":
                                #region 恢复底纹乱数
                                TextureController.UserTexture.Index = int.Parse(node.Attributes["value"].Value);
                                break;
                            #endregion
                            case "pinhua":
                                #region 恢复拼花
                                // The full modename, including any '*' suffix, is kept as the
                                // instance name so the next save produces the same ChildName and
                                // file names.
                                string ModeName = node.Attributes["modename"].Value;
                                // Only the part before '*' chooses the model, e.g. "ph01*abc"
                                // loads the ph01 bundle.
                                string Name = ModeName.Split('*')[0];
                                if (Name == "ph01")
                                {
                                    #region 经典拼花
                                    using (WWW LoadAsset = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetAssetBunlde_Path() + "/ph01")))
                                    {
                                        yield return LoadAsset;
                                        if (string.IsNullOrEmpty(LoadAsset.error))
                                        {
                                            GameObject pinhua = Instantiate(LoadAsset.assetBundle.LoadAsset("ph01")) as GameObject;
                                            pinhua.SetActive(false);
                                            LoadAsset.assetBundle.Unload(false);
                                            // Renaming to ModeName instead of "ph01" keeps the
                                            // saved suffix on the new object.
                                            pinhua.name = ModeName;
                                            if (node.Attributes["zhuanjiao"] != null)
                                            {
                                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["zhuanjiao"].Value)))
                                                {
                                                    yield return LoadTexture;
                                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                                    {
                                                        pinhua.GetComponent<PinhuaChildPosition>().Zhuanjiao = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                                        pinhua.GetComponent<PinhuaChildPosition>().Zhuanjiao.name = node.Attributes["zjproductname"].Value;
                                                    }
                                                }
                                            }
                                            if (node.Attributes["bodaxian"] != null)
                                            {
                                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["bodaxian"].Value)))
                                                {
                                                    yield return LoadTexture;
                                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                                    {
                                                        pinhua.GetComponent<PinhuaChildPosition>().Bodaxian = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                                        pinhua.GetComponent<PinhuaChildPosition>().Bodaxian.name = node.Attributes["bdxproductname"].Value;
                                                    }
                                                }
                                            }
                                            if (node.Attributes["huapian"] != null)
                                            {
                                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["huapian"].Value)))
                                                {
                                                    yield return LoadTexture;
                                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                                    {
                                                        pinhua.GetComponent<PinhuaChildPosition>().Huapian = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                                        pinhua.GetComponent<PinhuaChildPosition>().Huapian.name = node.Attributes["hpproductname"].Value;
                                                    }
                                                }
                                            }
                                            pinhua.GetComponent<PinhuaChildPosition>().IsDaZhuanCut = bool.Parse(node.Attributes["dazhuancut"].Value);
                                            Vector3 position = GlobalClass.StringToVector3(node.Attributes["position"].Value);
                                            Vector3 rotation = GlobalClass.StringToVector3(node.Attributes["rotation"].Value);
                                            Vector2 size = GlobalClass.StringToVector2(node.Attributes["size"].Value);
                                            pinhua.transform.position = position;
                                            pinhua.GetComponent<PinhuaChildPosition>().Angle = float.Parse(node.Attributes["angle"].Value);
                                            pinhua.transform.rotation = Quaternion.Euler(rotation);
                                            pinhua.GetComponent<PinhuaChildPosition>().w = size.x;
                                            pinhua.GetComponent<PinhuaChildPosition>().h = size.y;
                                            string chamferzfid = node.Attributes["chamferzfid"] != null ? node.Attributes["chamferzfid"].Value : string.Empty;
                                            pinhua.GetComponent<PinhuaChildPosition>().ChamferId = chamferzfid;
                                            pinhua.GetComponent<PinhuaChildPosition>().ZFIndex = int.Parse(node.Attributes["zhuanfengindex"].Value);
                                            pinhua.GetComponent<PinhuaChildPosition>().ZFColorIndex = int.Parse(node.Attributes["zhuanfengcolorindex"].Value);
                                            // bodaxianwidth is optional; when missing, the
                                            // prefab's own BodaxianWidth is kept.
                                            pinhua.GetComponent<PinhuaChildPosition>().BodaxianWidth = node.Attributes["bodaxianwidth"] != null ? float.Parse(node.Attributes["bodaxianwidth"].Value) : pinhua.GetComponent<PinhuaChildPosition>().BodaxianWidth;
                                            // As in 3.0, only the Y scale is replaced.
                                            pinhua.transform.localScale = new Vector3(pinhua.transform.localScale.x, 0.001f, pinhua.transform.localScale.z);//增加矮1mm
                                            pinhua.SetActive(true);
                                            // Initialize runs after activation and after all
                                            // values, including ChamferId and BodaxianWidth, are
                                            // set.
                                            pinhua.GetComponent<PinhuaChildPosition>().Initialize();
                                            PinhuaData pd;
                                            // 4.0 files carry the preview image saved by
                                            // CreatPlanXml in the plan folder; without it, the
                                            // shared image for the base model name is used.
                                            if (node.Attributes["image"] != null)
                                            {
                                                pd = new PinhuaData(ImageTool.LoadTexture2DByPath(dirpath + "/" + node.Attributes["image"].Value, false), pinhua);
                                            }
                                            else
                                            {
                                                // The fallback path uses Name (the part before '*')
                                                // with a .jpg extension, while the plan-folder image
                                                // is a .png.
                                                pd = new PinhuaData(ImageTool.LoadTexture2DByPath(GlobalClass.GetPinhuaImage_Path() + "/" + Name + ".jpg", false), pinhua);
                                            }

                                            PinhuaController.UserController.PinhuaList.Add(pd);
                                        }
                                        else
                                        {
                                            UguiMessageBox.Show("提示", "加载拼花模型失败，文件不存在");
                                        }
                                    }
                                    #endregion
                                }
                                else if (Name == "ph02")
                                {
                                    #region 双拼花
                                    using (WWW LoadAsset = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetAssetBunlde_Path() + "/ph02")))
                                    {
                                        yield return LoadAsset;
                                        if (string.IsNullOrEmpty(LoadAsset.error))
                                        {
                                            // The ph02 instance is not deactivated while its
                                            // textures load, unlike ph01 and the combination
                                            // models.
                                            GameObject pinhua = Instantiate(LoadAsset.assetBundle.LoadAsset("ph02")) as GameObject;
                                            // The bundle is unloaded with false once the instance
                                            // exists.
                                            LoadAsset.assetBundle.Unload(false);
                                            // The full ModeName with any suffix is kept, as for
                                            // ph01.
                                            pinhua.name = ModeName;
                                            if (node.Attributes["zhuanjiao"] != null)
                                            {
                                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["zhuanjiao"].Value)))
                                                {
                                                    yield return LoadTexture;
                                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                                    {
                                                        pinhua.GetComponent<Pinhua2ChildPosition>().Zhuanjiao = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                                        pinhua.GetComponent<Pinhua2ChildPosition>().Zhuanjiao.name = node.Attributes["zjproductname"].Value;
                                                    }
                                                }
                                            }
                                            if (node.Attributes["bodaxian"] != null)
                                            {
                                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["bodaxian"].Value)))
                                                {
                                                    yield return LoadTexture;
                                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                                    {
                                                        pinhua.GetComponent<Pinhua2ChildPosition>().Bodaxian = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                                        pinhua.GetComponent<Pinhua2ChildPosition>().Bodaxian.name = node.Attributes["bdxproductname"].Value;
                                                    }
                                                }
                                            }
                                            if (node.Attributes["bodaxian2"] != null)
                                            {
                                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["bodaxian2"].Value)))
                                                {
                                                    yield return LoadTexture;
                                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                                    {
                                                        pinhua.GetComponent<Pinhua2ChildPosition>().Bodaxian2 = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                                        pinhua.GetComponent<Pinhua2ChildPosition>().Bodaxian2.name = node.Attributes["bdx2productname"].Value;
                                                    }
                                                }
                                            }
                                            if (node.Attributes["huapian"] != null)
                                            {
                                                using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["huapian"].Value)))
                                                {
                                                    yield return LoadTexture;
                                                    if (string.IsNullOrEmpty(LoadTexture.error))
                                                    {
                                                        pinhua.GetComponent<Pinhua2ChildPosition>().Huapian = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                                        pinhua.GetComponent<Pinhua2ChildPosition>().Huapian.name = node.Attributes["hpproductname"].Value;
                                                    }
                                                }
                                            }
                                            pinhua.GetComponent<Pinhua2ChildPosition>().IsDaZhuanCut = bool.Parse(node.Attributes["dazhuancut"].Value);
                                            Vector3 position = GlobalClass.StringToVector3(node.Attributes["position"].Value);
                                            Vector3 rotation = GlobalClass.StringToVector3(node.Attributes["rotation"].Value);
                                            Vector2 size = GlobalClass.StringToVector2(node.Attributes["size"].Value);
                                            pinhua.transform.position = position;
                                            pinhua.GetComponent<Pinhua2ChildPosition>().Angle = float.Parse(node.Attributes["angle"].Value);
                                            pinhua.transform.rotation = Quaternion.Euler(rotation);
                                            pinhua.GetComponent<Pinhua2ChildPosition>().w = size.x;
                                            pinhua.GetComponent<Pinhua2ChildPosition>().h = size.y;
                                            string chamferzfid = node.Attributes["chamferzfid"] != null ? node.Attributes["chamferzfid"].Value : string.Empty;
                                            pinhua.GetComponent<Pinhua2ChildPosition>().ChamferId = chamferzfid;
                                            pinhua.GetComponent<Pinhua2ChildPosition>().ZFIndex = int.Parse(node.Attributes["zhuanfengindex"].Value);
                                            pinhua.GetComponent<Pinhua2ChildPosition>().ZFColorIndex = int.Parse(node.Attributes["zhuanfengcolorindex"].Value);
                                            // bodaxianwidth falls back to the prefab value when
                                            // the attribute is missing.
                                            pinhua.GetComponent<Pinhua2ChildPosition>().BodaxianWidth = node.Attributes["bodaxianwidth"] != null ? float.Parse(node.Attributes["bodaxianwidth"].Value) : pinhua.GetComponent<Pinhua2ChildPosition>().BodaxianWidth;
                                            pinhua.transform.localScale = new Vector3(pinhua.transform.localScale.x, 0.001f, pinhua.transform.localScale.z);//增加矮1mm
                                            pinhua.SetActive(true);
                                            pinhua.GetComponent<Pinhua2ChildPosition>().Initialize();


                                            PinhuaData pd;
                                            if (node.Attributes["image"] != null)
                                            {
                                                pd = new PinhuaData(ImageTool.LoadTexture2DByPath(dirpath + "/" + node.Attributes["image"].Value, false), pinhua);
                                            }
                                            else
                                            {
                                                pd = new PinhuaData(ImageTool.LoadTexture2DByPath(GlobalClass.GetPinhuaImage_Path() + "/" + Name + ".jpg", false), pinhua);
                                            }

                                            PinhuaController.UserController.PinhuaList.Add(pd);
                                        }
                                        else
                                        {
                                            UguiMessageBox.Show("提示", "加载拼花模型失败，文件不存在");
                                        }
                                    }
                                    #endregion
                                }
                                else
                                {
                                    #region 组合花，其他拼花

                                    #region 新加载代码
                                    //先建立本地贴图的基金列表(假如是第一次打开的话此事皆为空)
                                    System.IO.FileInfo[] Textures = new System.IO.DirectoryInfo(GlobalClass.GetAssetBunlde_Path() + "/Combination").GetFiles();

                                    // All bundles in the Combination folder are loaded into the
                                    // shared dictionary first; each file name is loaded only once.
                                    foreach (System.IO.FileInfo temp in Textures)
                                    {
                                        // Already-loaded names are skipped; a failed load is not
                                        // stored and will be tried again.
                                        if (!UIController.UIObject.TextureAssetBundles.ContainsKey(temp.Name))
                                        {
                                            WWW LoadAsset = new WWW("file://" + GlobalClass.EscapeURL(temp.FullName));
                                            yield return LoadAsset;
                                            if (string.IsNullOrEmpty(LoadAsset.error))
                                            {
                                                UIController.UIObject.TextureAssetBundles.Add(temp.Name, LoadAsset.assetBundle);
                                            }
                                        }
                                    }
                                    #endregion


                                    // The model bundle is chosen by the base Name, while the
                                    // instance keeps the full ModeName.
                                    using (WWW LoadAsset = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetAssetBunlde_Path() + "/" + Name)))
                                    {
                                        yield return LoadAsset;
                                        if (string.IsNullOrEmpty(LoadAsset.error))
                                        {
                                            GameObject pinhua = Instantiate(LoadAsset.assetBundle.LoadAsset(Name)) as GameObject;
                                            pinhua.SetActive(false);
                                            LoadAsset.assetBundle.Unload(false);
                                            // The instance takes the full name so a later save
                                            // writes the same ChildName.
                                            pinhua.name = ModeName;
                                            for (int i = 0; i < pinhua.GetComponent<MeshRenderer>().materials.Length; i++)
                                            {
                                                if (node.Attributes["texture-" + i.ToString()] != null)
                                                {
                                                    using (WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(dirpath + "/" + node.Attributes["texture-" + i.ToString()].Value)))
                                                    {
                                                        yield return LoadTexture;
                                                        if (string.IsNullOrEmpty(LoadTexture.error))
                                                        {
                                                            // Material slots get their texture by index,
                                                            // matching the texture-i attributes; the texture
                                                            // keeps its saved product name.
                                                            pinhua.GetComponent<MeshRenderer>().materials[i].mainTexture = ImageTool.ApplyTextureOfMips(LoadTexture.texture);
                                                            pinhua.GetComponent<MeshRenderer>().materials[i].mainTexture.name = node.Attributes["productname" + i.ToString()].Value;
                                                        }
                                                        else
                                                        {
                                                            // A missing slot texture is only logged here, and
                                                            // the slot keeps the bundle's texture.
                                                            Debug.Log(LoadTexture.error);
                                                        }
                                                    }
                                                }
                                            }
                                            Vector3 position = GlobalClass.StringToVector3(node.Attributes["position"].Value);
                                            Vector3 rotation = GlobalClass.StringToVector3(node.Attributes["rotation"].Value);
                                            // size is a single float for these models and is
                                            // assigned to PinhuaMonomer.Diameter.
                                            float size = float.Parse(node.Attributes["size"].Value);
                                            pinhua.transform.position = position;
                                            pinhua.transform.rotation = Quaternion.Euler(rotation);
                                            pinhua.GetComponent<PinhuaMonomer>().Diameter = size;
                                            pinhua.SetActive(true);

                                            PinhuaData pd;
                                            // Same preview-image rule as the fixed types: the
                                            // plan-folder image if listed, otherwise the shared
                                            // image for Name.
                                            if (node.Attributes["image"] != null)
                                            {
                                                pd = new PinhuaData(ImageTool.LoadTexture2DByPath(dirpath + "/" + node.Attributes["image"].Value, false), pinhua);
                                            }
                                            else
                                            {
                                                pd = new PinhuaData(ImageTool.LoadTexture2DByPath(GlobalClass.GetPinhuaImage_Path() + "/" + Name + ".jpg", false), pinhua);
                                            }
                                            // The entry is appended to PinhuaList, so save and
                                            // load keep the same order.
                                            PinhuaController.UserController.PinhuaList.Add(pd);
                                        }
                                        else
                                        {
                                            UguiMessageBox.Show("提示", "加载拼花模型失败，文件不存在");
                                        }
                                    }
                                    #endregion
                                }
                                break;
                            #endregion
                        }
                    }
                }
                // Releases assets that are no longer referenced after the replay.
                Resources.UnloadUnusedAssets();
                UguiWaitingBox.Close();
                #endregion
            }
            else
            {
                // Any version other than 3.0 or 4.0 (or a second child that is not a version
                // element) only closes the waiting box and shows this message; the scene is left
                // unchanged.
                UguiWaitingBox.Close();
                UguiMessageBox.Show("提示", "由于系统功能更新，您当前的方案已经不可用！");
            }
        }
        else
        {
            // Reached when plan.xml could not be read, e.g. when the folder or file is missing.
            UguiWaitingBox.Close();
            UguiMessageBox.Show("提示", "缺少文件，加载失败");
        }
        // The plan-file WWW is disposed on every path once loading is done.
        LoadXml.Dispose();
        // Both statics are reset whatever the outcome, so Start will not restore this plan again
        // until they are set anew.
        IsLoadPlan = false;
        LoadPlanName = string.Empty;
    }
}
