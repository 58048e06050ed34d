/*
 * Manages a list of VR users for the current account through a web API and pushes the open scene
 * to one of them. GetUserList runs GetVRList, which loads the user list as XML, fills VRList and
 * starts RefreshState, a loop that polls online status every 30 seconds until CloseVRList stops it
 * or the list is loaded again. UpLoadFileVr and ResendMessage act on the first row whose Select
 * toggle is on, and use that row's object name as the user id. UpLoadFileVr runs GetSceneFile,
 * which encodes scene textures into Files, builds a paving XML description and posts it all in one
 * form. Every request goes to GlobalClass.NetworkApi with an "a" field that names the action, and
 * replies are split on '*' into a code and a message.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;

/// <summary>
/// Awake publishes the first instance as Init for other scripts. StateList is a reused buffer
/// cleared by RefreshState, and Files is one cleared by GetSceneFile.
/// </summary>
public class VRController : MonoBehaviour {
    /// <summary>
    /// Set only by the first instance whose Awake runs; later instances leave it pointing at that
    /// first one.
    /// </summary>
    public static VRController Init;
    public Toggle VRBtn;
    public VRUserPage VRList;
    public GameObject LoadUI;
    /// <summary>
    /// Maps a user id string to the raw online flag from the last successful status poll; keys are
    /// compared against the child object names in VRList.List.
    /// </summary>
    public Hashtable StateList = new Hashtable();
    /// <summary>
    /// Maps an upload filename to its bytes for GetSceneFile; because of the Contains checks there,
    /// the first bytes stored under a name are kept, so two textures that shorten to the same name
    /// are uploaded once.
    /// </summary>
    public Hashtable Files = new Hashtable();
    void Awake()
    {
        if (Init == null)
        {
            Init = this;
        }
    }

    /// <summary>
    /// The VR button is usable only in panoramic mode, and is disabled again when an orbit
    /// controller exists whose rotation type is Outside.
    /// </summary>
    void Start()
    {
        VRBtn.interactable = ModeStaticClass.ModeClass.IsPanoramic;
        if (ModeStaticClass.ModeClass.CameraOrbitController != null && ModeStaticClass.ModeClass.CameraOrbitController.RotationType == CameraRotationType.Outside)
        {
            VRBtn.interactable = false;
        }
    }

    /// <summary>
    /// Waits 30 seconds, polls once, then starts a fresh copy of itself, so polling repeats until
    /// StopCoroutine("RefreshState") is called. A request that fails skips the update but still
    /// schedules the next poll.
    /// </summary>
    IEnumerator RefreshState()
    {
        yield return new WaitForSeconds(30.0f);
        WWWForm message = new WWWForm();
        message.AddField("a", "vronline");
        message.AddField("username", UserDataHelper.User_Name);
        WWW NetworkObject = new WWW(GlobalClass.NetworkApi, message);
        yield return NetworkObject;
        if (string.IsNullOrEmpty(NetworkObject.error))
        {
            // Cleared before filling so ids the server no longer returns lose their flag;
            // Hashtable.Add would also throw on a key left over from the previous poll.
            StateList.Clear();
            XmlDataDocument XDT = new XmlDataDocument();
            XDT.LoadXml(NetworkObject.text);
            // Expects a root <note> whose children each carry id and online attributes; an
            // exception here ends this run before the next poll is scheduled.
            XmlNodeList nodes = XDT.SelectSingleNode("note").ChildNodes;
            foreach (XmlNode node in nodes)
            {
                StateList.Add(node.Attributes["id"].Value, node.Attributes["online"].Value);
            }
            // Only rows whose name is an id in the reply are updated, and other rows keep their
            // last label. A flag of "0" picks the first label and any other value picks the
            // second.
            for (int i = 0; i < VRList.List.childCount;i++ )
            {
                if (StateList.Contains(VRList.List.GetChild(i).name))
                {
                    VRList.List.GetChild(i).FindChild("StateText").GetComponent<Text>().text = StateList[VRList.List.GetChild(i).name].ToString() == "0" ? "离线" : "在线";
                }
            }
        }
        StartCoroutine("RefreshState");
    }

    /// <summary>
    /// Takes the first row whose Select toggle is on. The row's GameObject name serves as the user
    /// id, and an empty selection shows a prompt instead of uploading.
    /// </summary>
    public void UpLoadFileVr()
    {
        string UserId = string.Empty;
        for (int i = 0; i < VRList.List.childCount; i++)
        {
            if (VRList.List.GetChild(i).FindChild("Select").GetComponent<Toggle>().isOn)
            {
                UserId = VRList.List.GetChild(i).name;
                break;
            }
        }
        if (UserId != string.Empty)
        {
            // Started by name so that the id is passed as the single coroutine argument.
            StartCoroutine("GetSceneFile", UserId);
        }
        else
        {
            UguiMessageBox.Show("提示","请选择推送对象");
        }
    }

    /// <summary>
    /// Builds the upload in three stages: an entry per House or Pinhua layer child of the model
    /// root, one index entry, and an entry for the active pinhua model if there is one. It then
    /// wraps these in a note document, stores it as paving.xml and posts every entry in Files as
    /// post[0], post[1] and so on, each with its key as the filename.
    /// </summary>
    private IEnumerator GetSceneFile(string UserId)
    {
        // Reset on each run, so the paving.xml added at the end is the only entry under that key.
        Files.Clear();
        UguiWaitingBox.Show("获取文件...");
        // Yields one frame so the waiting box can draw before texture encoding starts.
        yield return null;
        // The bare word content inside the template is the placeholder that the collected entries
        // replace at the end.
        string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><note><scenenumber>" + GlobalClass.OpenSceneName + "</scenenumber>content</note>";
        string text = "\n<version content='4.0'/>";
        // The first entry records the reflection depths and shadow flag from RejectController,
        // using their default string forms.
        text += "\n<xml type='reject' floorReflection='"+RejectController.Init.FloorReflectionDepth+"' wallReflection='"+RejectController.Init.WallReflectionDepth+"' isEnableShadow='"+RejectController.Init.IsEnableShadow+"' />";
        // Scans every child of the model's parent, so the model and its siblings are all checked,
        // one child per frame through the yield at the end of the loop.
        Transform Mode3D = ModeStaticClass.ModeClass.transform.parent;
        for (int i = 0; i < Mode3D.childCount; i++)
        {
            string TextureName = string.Empty;
            GameObject temp = Mode3D.GetChild(i).gameObject;
            if (temp.layer == LayerMask.NameToLayer("House"))
            {
                Material tempMaterial = temp.GetComponent<MeshRenderer>().material;
                Texture2D tempTexture = (Texture2D)tempMaterial.mainTexture;
                Vector2 tiling = new Vector2(tempMaterial.mainTextureScale.x, tempMaterial.mainTextureScale.y);
                Vector2 offset = new Vector2(tempMaterial.mainTextureOffset.x, tempMaterial.mainTextureOffset.y);
                // Reads the rotation and the _OpenZF, _OpenZFColor and _ZhuanFeng settings
                // straight from the material's shader properties.
                float angle = tempMaterial.GetFloat("_Angle");
                float openzf = tempMaterial.GetFloat("_OpenZF");
                float openzfcolor = tempMaterial.GetFloat("_OpenZFColor");
                Vector2 zftiling = tempMaterial.GetTextureScale("_ZhuanFeng");
                Vector2 zfoffset = tempMaterial.GetTextureOffset("_ZhuanFeng");
                // -1 marks an object that has no entry in HaveZhuanFeng; otherwise both indexes
                // come from its ZhuanFeng record.
                int zfindex = -1;
                int zfcolorindex = -1;
                if (ModeStaticClass.ModeClass.HaveZhuanFeng.Contains(temp.name))
                {
                    zfindex = ((ZhuanFeng)ModeStaticClass.ModeClass.HaveZhuanFeng[temp.name]).ZhuanFengIndex;
                    zfcolorindex = ((ZhuanFeng)ModeStaticClass.ModeClass.HaveZhuanFeng[temp.name]).ColorIndex;
                }
                // If anything fails, for example a null main texture, the message is logged and
                // the object is left out of both Files and the XML.
                try
                {
					byte[] byt = tempTexture.EncodeToJPG();
                    if (byt.Length > 0)
                    {
                        TextureName = tempTexture.name;
                        // Falls back to the object name when the texture has no name.
                        if (TextureName == string.Empty)
                        {
                            TextureName = temp.name;
                        }
						// Shortens the fixed category words to ASCII codes and drops '@'; for
						// example a texture named "背景墙@A" becomes "bgqA.jpg".
						TextureName = TextureName.Replace("常规铺贴", "cg").Replace("不规则铺贴", "bgz").Replace("组合铺贴", "zh").Replace("背景墙", "bgq").Replace("腰线", "yx").Replace("@", string.Empty) + ".jpg";
                        // The first texture stored under a name wins, but the XML entry below is
                        // still written, so several objects can point to one uploaded file.
                        if (!Files.Contains(TextureName))
                        {
                            Files.Add(TextureName, byt);
                        }
                        // Vectors use the "0.000" pattern, so a tiling of (1, 2.5) is written as
                        // (1.000, 2.500).
                        text += "\n<xml modename='" + temp.name + "' type='zhuan' texturename='" + TextureName + "'"
                                        + " tiling='" + tiling.ToString("0.000") + "'"
                                        + " offset='" + offset.ToString("0.000") + "'"
                                        + " angle='" + angle.ToString("0.000") + "'"
                                        + " openzf='" + openzf.ToString() + "'"
                                        + " openzfcolor='" + openzfcolor + "'"
                                        + " zftiling='" + zftiling.ToString("0.000") + "'"
                                        + " zfoffset='" + zfoffset.ToString("0.000") + "'"
                                        + " zfindex='" + zfindex.ToString() + "'"
                                        + " zfcolorindex='" + zfcolorindex.ToString() + "'/>";
                    }
                }
                catch (System.Exception err)
                {
                    Debug.Log(err.Message);
                }
            }
            else if (temp.layer == LayerMask.NameToLayer("Pinhua"))
            {
                // For Pinhua objects the material comes from the child named "Zhuan", while the
                // transform values come from the object itself.
                Material tempMaterial = temp.transform.FindChild("Zhuan").GetComponent<MeshRenderer>().material;
                Texture2D tempTexture = (Texture2D)tempMaterial.mainTexture;


                // Local transform values are stored, so they are relative to the model root's
                // children rather than to world space.
                Vector3 tempPosition = temp.transform.localPosition;
                Vector3 tempRotation = temp.transform.localRotation.eulerAngles;
                Vector3 tempScale = temp.transform.localScale;

                float OpenZF = tempMaterial.GetFloat("_OpenZF");
                float OpenZFColor = tempMaterial.GetFloat("_OpenZFColor");

                Vector2 mainTextureScale = tempMaterial.mainTextureScale;
                // DM provides the ZF indexes written below and must be present on every Pinhua
                // object that reaches the XML step.
                DragMode DM = temp.GetComponent<DragMode>();
                try
                {
					// Chooses the encoder by texture format: RGB24 is stored as JPG, and RGBA32 or
					// ARGB32 as PNG so alpha is kept. Any other format writes neither a file nor
					// an entry for this object.
					if(tempTexture.format == TextureFormat.RGB24)
					{
                        byte[] byt = tempTexture.EncodeToJPG();
                        if(byt.Length > 0)
                        {
                            TextureName = tempTexture.name;
                            if (TextureName == string.Empty)
                            {
                                TextureName = temp.name;
                            }
						    TextureName = TextureName.Replace("常规铺贴", "cg").Replace("不规则铺贴", "bgz").Replace("组合铺贴", "zh").Replace("背景墙", "bgq").Replace("腰线", "yx").Replace("@", string.Empty) + ".jpg";
                            if (!Files.Contains(TextureName))
                            {
                                Files.Add(TextureName, byt);
                            }
                            // Position uses four decimals while rotation and scale use three;
                            // maintexturescale uses the default Vector2 formatting instead of a
                            // fixed pattern.
                            text += "\n<xml modename='"+temp.name+"' type='housepinhua' texturename='"+TextureName+"'"
                                  +                   " position='"+tempPosition.ToString("0.0000")+"'"
                                  +                   " rotation='"+tempRotation.ToString("0.000")+"'"
                                  +                   " scale='"+tempScale.ToString("0.000")+"'"
                                  +                   " openzf='"+OpenZF.ToString() +"'"
                                  +                   " openzfcolor='"+OpenZFColor.ToString()+"'"
                                  +                   " zfcolorindex='"+DM.ZFColorIndex.ToString()+"'"
                                  +                   " zfindex='"+DM.ZFIndex.ToString()+"'"
                                  +                   " maintexturescale='"+mainTextureScale.ToString()+"'/>";
                        }
					}
					else if(tempTexture.format == TextureFormat.RGBA32 || tempTexture.format == TextureFormat. ARGB32)
					{
						byte[] byt = tempTexture.EncodeToPNG();
						if(byt.Length > 0)
						{
							TextureName = tempTexture.name;
							if (TextureName == string.Empty)
							{
								TextureName = temp.name;
							}
							// Same naming as the JPG branch except for the .png extension, so the
							// same texture name can give two distinct files.
							TextureName = TextureName.Replace("常规铺贴", "cg").Replace("不规则铺贴", "bgz").Replace("组合铺贴", "zh").Replace("背景墙", "bgq").Replace("腰线", "yx").Replace("@", string.Empty) + ".png";
							if (!Files.Contains(TextureName))
							{
								Files.Add(TextureName, byt);
							}
							text += "\n<xml modename='"+temp.name+"' type='housepinhua' texturename='"+TextureName+"'"
								+                   " position='"+tempPosition.ToString("0.0000")+"'"
								+                   " rotation='"+tempRotation.ToString("0.000")+"'"
								+                   " scale='"+tempScale.ToString("0.000")+"'"
								+                   " openzf='"+OpenZF.ToString() +"'"
								+                   " openzfcolor='"+OpenZFColor.ToString()+"'"
								+                   " zfcolorindex='"+DM.ZFColorIndex.ToString()+"'"
								+                   " zfindex='"+DM.ZFIndex.ToString()+"'"
								+                   " maintexturescale='"+mainTextureScale.ToString()+"'/>";
						}
					}
                }
                catch (System.Exception err)
                {
                    Debug.Log(err.Message);
                }
            }
            // Yielding once per child spreads the encoding over several frames rather than
            // blocking a single one.
            yield return null;
        }

        // Records the current user texture index as its own entry, whatever the per-object results
        // were.
        text += "\n<xml type='index' value='" + TextureController.UserTexture.Index + "'/>";

        // Only the one model held by PinhuaController is exported here; with none set, this stage
        // adds nothing.
        if (PinhuaController.UserController.PinhuaMode != null)
        {
            GameObject tempMode = PinhuaController.UserController.PinhuaMode;
            string textureName = string.Empty;
            // Dispatches on the text before the first '*', so "ph01*3" uses the ph01 case; a name
            // without '*' is matched as a whole.
            switch(tempMode.name.Split('*')[0])
            {
                case "ph01":
                    PinhuaChildPosition pinhua = tempMode.GetComponent<PinhuaChildPosition>();
                    string texture1 = string.Empty;
                    // Each part texture is exported only when IsUseTextrue accepts its name, and
                    // is stored under a fixed file name that is also written as an attribute.
                    if (IsUseTextrue(pinhua.Zhuanjiao.name))
                    {
                        textureName = "ZJ.jpg";
                        if (!Files.Contains(textureName))
                        {
                            Files.Add(textureName, pinhua.Zhuanjiao.EncodeToJPG());
                        }
                        texture1 += " zhuanjiao='" + textureName + "'";
                    }
                    if (IsUseTextrue(pinhua.Bodaxian.name))
                    {
                        textureName = "BDX.jpg";
                        if (!Files.Contains(textureName))
                        {
                            Files.Add(textureName, pinhua.Bodaxian.EncodeToJPG());
                        }
                        texture1 += " bodaxian='" + textureName + "'";
                    }
                    if (IsUseTextrue(pinhua.Huapian.name))
                    {
                        textureName = "HP.jpg";
                        if (!Files.Contains(textureName))
                        {
                            Files.Add(textureName, pinhua.Huapian.EncodeToJPG());
                        }
                        texture1 += " huapian='" + textureName + "'";
                    }
                    float angle = pinhua.Angle;
                    Vector2 size = new Vector2(pinhua.w, pinhua.h);
                    Vector3 position = tempMode.transform.position;
                    // Rotation is the world-space Euler angles copied component by component;
                    // position is also world space, unlike the layer entries above.
                    Vector3 rotation = new Vector3(tempMode.transform.rotation.eulerAngles.x, tempMode.transform.rotation.eulerAngles.y, tempMode.transform.rotation.eulerAngles.z);
                    text += "\n<xml modename='" + tempMode.name.ToString() + "' type='pinhua'" +
                                        " pinhuascale='" + ImageTool.PinhuaScale().ToString("0.000") +
                                        "' dazhuancut='" + PinhuaController.UserController.DaZhuanBoDaXian +
                                        "' zhuanfengindex='" + pinhua.ZFIndex +
                                        "' zhuanfengcolorindex='" + pinhua.ZFColorIndex +
                                        "'" + texture1 +
                                        " size='" + size.ToString("0.000") +
                                        "' position='" + position.ToString("0.000") +
                                        "' rotation='" + rotation.ToString("0.000") +
                                        "' angle='" + angle.ToString("0.000") +
                                        "' bodaxianwidth='" + pinhua.BodaxianWidth +
                                        "'/>";
                    break;
                case "ph02":
                    // Same as ph01, but with a second bodaxian texture stored as BDX2.jpg under a
                    // bodaxian2 attribute.
                    Pinhua2ChildPosition pinhua2 = tempMode.GetComponent<Pinhua2ChildPosition>();
                    string texture2 = string.Empty;
                    if (IsUseTextrue(pinhua2.Zhuanjiao.name))
                    {
                        textureName = "ZJ.jpg";
                        if (!Files.Contains(textureName))
                        {
                            Files.Add(textureName, pinhua2.Zhuanjiao.EncodeToJPG());
                        }
                        texture2 += " zhuanjiao='" + textureName + "'";
                    }
                    if (IsUseTextrue(pinhua2.Bodaxian.name))
                    {
                        textureName = "BDX.jpg";
                        if (!Files.Contains(textureName))
                        {
                            Files.Add(textureName, pinhua2.Bodaxian.EncodeToJPG());
                        }
                        texture2 += " bodaxian='" + textureName + "'";
                    }
                    if (IsUseTextrue(pinhua2.Bodaxian2.name))
                    {
                        textureName = "BDX2.jpg";
                        if (!Files.Contains(textureName))
                        {
                            Files.Add(textureName, pinhua2.Bodaxian2.EncodeToJPG());
                        }
                        texture2 += " bodaxian2='" + textureName + "'";
                    }
                    if (IsUseTextrue(pinhua2.Huapian.name))
                    {
                        textureName = "HP.jpg";
                        if (!Files.Contains(textureName))
                        {
                            Files.Add(textureName, pinhua2.Huapian.EncodeToJPG());
                        }
                        texture2 += " huapian='" + textureName + "'";
                    }
                    float angle2 = pinhua2.Angle;
                    Vector2 size2 = new Vector2(pinhua2.w, pinhua2.h);
                    Vector3 position2 = tempMode.transform.position;
                    Vector3 rotation2 = new Vector3(tempMode.transform.rotation.eulerAngles.x, tempMode.transform.rotation.eulerAngles.y, tempMode.transform.rotation.eulerAngles.z);
                    text += "\n<xml modename='" + tempMode.name.ToString() + "' type='pinhua'" +
                                        " pinhuascale='" + ImageTool.PinhuaScale().ToString("0.000") +
                                        "' dazhuancut='" + PinhuaController.UserController.DaZhuanBoDaXian +
                                        "' zhuanfengindex='" + pinhua2.ZFIndex +
                                        "' zhuanfengcolorindex='" + pinhua2.ZFColorIndex +
                                        "'" + texture2 +
                                        " size='" + size2.ToString("0.000") +
                                        "' position='" + position2.ToString("0.000") +
                                        "' rotation='" + rotation2.ToString("0.000") +
                                        "' angle='" + angle2.ToString("0.000") +
                                        "' bodaxianwidth='" + pinhua2.BodaxianWidth +
                                        "'/>";
                    break;
                // Any other name is handled as a single piece whose size is a diameter rather than
                // a width and height.
                default:
                    string texture = string.Empty;
                    for (int i = 0; i < tempMode.GetComponent<MeshRenderer>().materials.Length; i++)
                    {
                        // Exports only materials that use the Unlit/Texture shader and have an
                        // accepted texture name; material 2, for example, becomes PH2.jpg with an
                        // attribute texture-2. Each texture passes through
                        // ImageTool.ApplyTextureByTexture before encoding.
                        if (tempMode.GetComponent<MeshRenderer>().materials[i].shader.name == "Unlit/Texture" && IsUseTextrue(tempMode.GetComponent<MeshRenderer>().materials[i].mainTexture.name))
                        {
                            textureName = "PH" + i + ".jpg";
                            if (!Files.Contains(textureName))
                            {
                                Files.Add(textureName, ImageTool.ApplyTextureByTexture(tempMode.GetComponent<MeshRenderer>().materials[i].mainTexture as Texture2D).EncodeToJPG());
                            }
                            texture += " texture-" + i + "='" + textureName + "'";
                        }
                    }
                    // The diameter is written with default float formatting rather than a fixed
                    // pattern.
                    float size3 = tempMode.GetComponent<PinhuaMonomer>().Diameter;
                    Vector3 position3 = tempMode.transform.position;
                    Vector3 rotation3 = new Vector3(tempMode.transform.rotation.eulerAngles.x, tempMode.transform.rotation.eulerAngles.y, tempMode.transform.rotation.eulerAngles.z);
                    text += "\n<xml modename='" + tempMode.name.ToString() + "' type='pinhua'" + texture +
                                        " pinhuascale='" + ImageTool.PinhuaScale().ToString("0.000") +
                                        "' size='" + size3.ToString() +
                                        "' position='" + position3.ToString("0.000") +
                                        "' rotation='" + rotation3.ToString("0.000") +
                                        "'/>";
                    break;
            }
        }
        // Replace does not rescan the text it inserts, so the content='4.0' attribute inside the
        // entries stays intact.
        xml = xml.Replace("content", text);
        // Added after all textures, so the description is the last file in the form, though
        // Hashtable order decides the post index it gets.
        Files.Add("paving.xml", System.Text.Encoding.UTF8.GetBytes(xml));
        WWWForm message = new WWWForm();
        message.AddField("a", "saveplanvr");
        message.AddField("userid", UserId);
        message.AddField("scenename", GlobalClass.OpenSceneName);
        // Index advances only after a successful add, so the post[n] names stay contiguous even
        // when an entry is skipped.
        int Index = 0;
        foreach (System.Collections.DictionaryEntry temp in Files)
        {
            try
            {
                message.AddBinaryData("post[" + Index + "]", (byte[])temp.Value, temp.Key.ToString());
                Index++;
            }
            catch
            {
                Debug.Log(temp.Key);
            }
        }
        WWW NetworkObject = new WWW(GlobalClass.NetworkApi, message);
        // The waiting box tracks the request and calls back with it when the reply arrives.
        UguiWaitingBox.Show("上传文件中...", NetworkObject, (WWWResult) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                // A reply is code*message; codes 1 and -1 both show the message, and any other
                // code shows nothing.
                string[] infoList = WWWResult.text.Split('*');
                switch (infoList[0])
                {
                    case "1":
                        UguiMessageBox.Show("提示",infoList[1]);
                        break;
                    case "-1":
                        UguiMessageBox.Show("提示", infoList[1]);
                        break;
                }
            }
            else
            {
                // A network error shows a retry prompt; nothing is resent automatically.
                UguiMessageBox.Show("提示", "网络连接错误，请重试！");
            }
        });
    }

    /// <summary>
    /// Returns false for names containing "Irregular" or "Default", which keeps those textures out
    /// of the upload; the check is case-sensitive.
    /// </summary>
    private bool IsUseTextrue(string name)
    {
        if (name.Contains("Irregular") || name.Contains("Default"))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Hands the given label to CoutryCodeController so the chosen code can be shown in it;
    /// AddVRUser later reads a code back from a label under VRPanel/AddUser.
    /// </summary>
    public void SelectCoutryCode(Text CoutryCodeText)
    {
        CoutryCodeController.OpenCoutryCode(CoutryCodeText, false);
    }

    /// <summary>
    /// Reads the three inputs by path under VRGameObject and checks name, then country code, then
    /// phone number, reporting only the first one that is empty. Only emptiness is checked, not
    /// format.
    /// </summary>
    public void AddVRUser()
    {
        string Name = UIController.UIObject.VRGameObject.transform.FindChild("VRPanel/AddUser/NameInputField").GetComponent<InputField>().text;
        string PhoneNumber = UIController.UIObject.VRGameObject.transform.FindChild("VRPanel/AddUser/PhonenumberInputField").GetComponent<InputField>().text;
        string CoutryCode = UIController.UIObject.VRGameObject.transform.FindChild("VRPanel/AddUser/CoutryCode/Text").GetComponent<Text>().text;
        if (Name != string.Empty)
        {
            if (CoutryCode != string.Empty)
            {
                if (PhoneNumber != string.Empty)
                {
                    addVRUser(Name, CoutryCode, PhoneNumber);
                }
                else
                {
                    UguiMessageBox.Show("提示","请输入手机号码");
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "请选择国家码");
            }
        }
        else
        {
            UguiMessageBox.Show("提示", "请输入姓名");
        }
    }

    /// <summary>
    /// On code 1 it reloads the list, which also restarts the status poll, and clears the name and
    /// phone fields while keeping the country code; on -1 it shows the server message.
    /// </summary>
    private void addVRUser(string Name, string CoutryCode, string PhoneNumber)
    {
        WWWForm message = new WWWForm();
        message.AddField("a", "vr_reg");
        message.AddField("name", Name);
        message.AddField("coutrycode",CoutryCode);
        message.AddField("tel", PhoneNumber);
        message.AddField("username", UserDataHelper.User_Name);
        WWW NetworkObject = new WWW(GlobalClass.NetworkApi, message);
        UguiWaitingBox.Show("添加中...", NetworkObject, (WWWResult) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                string[] infoList = WWWResult.text.Split('*');
                switch (infoList[0])
                {
                    case "1":
                        StartCoroutine("GetVRList");
                        UIController.UIObject.VRGameObject.transform.FindChild("VRPanel/AddUser/NameInputField").GetComponent<InputField>().text = string.Empty;
                        UIController.UIObject.VRGameObject.transform.FindChild("VRPanel/AddUser/PhonenumberInputField").GetComponent<InputField>().text = string.Empty;
                        break;
                    case "-1":
                        UguiMessageBox.Show("提示", infoList[1]);
                        break;
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "网络连接错误");
            }
        });
    }

    /// <summary>
    /// Uses the same first-selected-row rule as UpLoadFileVr, and prompts when no row is selected.
    /// </summary>
    public void ResendMessage()
    {
        string User_Id = string.Empty;
        for (int i = 0; i < VRList.List.childCount; i++)
        {
            if (VRList.List.GetChild(i).FindChild("Select").GetComponent<Toggle>().isOn)
            {
                User_Id = VRList.List.GetChild(i).name;
                break;
            }
        }
        if (User_Id != string.Empty)
        {
            ResendMessage(User_Id);
        }
        else
        {
            UguiMessageBox.Show("提示", "请选择重发对象");
        }
    }

    /// <summary>
    /// Sends only the user id; the server's message is shown for both codes 1 and -1.
    /// </summary>
    private void ResendMessage(string User_Id)
    {
        WWWForm message = new WWWForm();
        message.AddField("a", "vr_resend");
        message.AddField("userid", User_Id);
        WWW NetworkObject = new WWW(GlobalClass.NetworkApi, message);
        UguiWaitingBox.Show("重发中...", NetworkObject, (WWWResult) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                string[] infoList = WWWResult.text.Split('*');
                switch (infoList[0])
                {
                    case "1":
                        UguiMessageBox.Show("提示", infoList[1]);
                        break;
                    case "-1":
                        UguiMessageBox.Show("提示", infoList[1]);
                        break;
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "网络连接错误");
            }
        });
    }

    /// <summary>
    /// Public entry point that starts the list load by name, so RefreshState can later be stopped
    /// by name too.
    /// </summary>
    public void GetUserList()
    {
        StartCoroutine("GetVRList");
    }

    /// <summary>
    /// Shows LoadUI until the reply arrives, then hides it whether or not the request failed. Each
    /// child of &lt;note&gt; becomes a VRUserItem whose State is already the display label.
    /// </summary>
    private IEnumerator GetVRList()
    {
        LoadUI.SetActive(true);
        WWWForm message = new WWWForm();
        message.AddField("a", "vrlist");

        message.AddField("username", UserDataHelper.User_Name);
        WWW NetworkObject = new WWW(GlobalClass.NetworkApi, message);
        yield return NetworkObject;
        LoadUI.SetActive(false);
        if (string.IsNullOrEmpty(NetworkObject.error))
        {
            XmlDataDocument XDT = new XmlDataDocument();
            XDT.LoadXml(NetworkObject.text);
            XmlNodeList nodes = XDT.SelectSingleNode("note").ChildNodes;
            ArrayList TempList = new ArrayList();
            foreach (XmlNode node in nodes)
            {
                TempList.Add(new VRUserItem(node.Attributes["id"].Value, node.Attributes["name"].Value, node.Attributes["tel"].Value, node.Attributes["password"].Value, node.Attributes["online"].Value == "0" ? "离线" : "在线"));
            }
            VRList.SetItems(TempList);
            // Stopping before starting leaves exactly one poll loop running after each reload.
            StopCoroutine("RefreshState");
            StartCoroutine("RefreshState");
        }
        else
        {
            UguiMessageBox.Show("提示", "网络连接错误");
        }
    }

    /// <summary>
    /// Stops polling before clearing, so no poll writes status labels into rows that are being
    /// removed.
    /// </summary>
    public void CloseVRList()
    {
        StopCoroutine("RefreshState");
        VRList.ClearItems();
    }
}

/// <summary>
/// Plain data for one list row, filled in GetVRList from the XML attributes of the same names.
/// </summary>
public struct VRUserItem
{
    public string Id;
    public string Name;
    public string PhoneNumber;
    public string Password;
    /// <summary>
    /// Holds the display label, not the raw online flag.
    /// </summary>
    public string State;
    public VRUserItem(string id,string name, string phonenumber,string password, string state)
    {
        Id = id;
        Name = name;
        PhoneNumber = phonenumber;
        Password = password;
        State = state;
    }
}
