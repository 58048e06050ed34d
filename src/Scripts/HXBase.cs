/*
 * Serializable HXFile and HXFPointInformation structs carry a floor-plan image, its container size
 * and a list of labelled points, with vectors stored as three-decimal strings. HXBase.CreatBase
 * rebuilds the UI from an HXFile: it sizes this RectTransform, decodes the image into the Image
 * sprite and spawns one PointBase prefab per point, wiring each click to Icon_Click. Icon_Click
 * matches the clicked label against the XML layout stored under this object's name and starts
 * LoadScene. LoadScene looks the scene up, checks the user's role, reads the packed scene file and
 * loads it additively.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Xml;
using UnityEngine.SceneManagement;
using System.Data;

/// <summary>
/// HXFile序列化到本地文件
/// </summary>
[System.Serializable]
public struct HXFile
{
    /// <summary>
    /// 户型的背景图片
    /// </summary>
    public byte[] HXImage;
    /// <summary>
    /// 背景的尺寸(容器的尺寸)
    /// </summary>
    public string HXSize;
    /// <summary>
    /// 户型的各个点位
    /// </summary>
    public System.Collections.Generic.List<HXFPointInformation> Points;
    public HXFile(byte[] _hxImage, Vector2 _hxSize, System.Collections.Generic.List<HXFPointInformation> _points)
    {
        this.HXImage = _hxImage;
        // Vector2.ToString with "0.000" keeps three decimals, so (1.5, 2) becomes "(1.500,
        // 2.000)"; CreatBase reads it back through GlobalClass.StringToVector2.
        this.HXSize = _hxSize.ToString("0.000");
        this.Points = _points;
    }
}
/// <summary>
/// 点位信息
/// </summary>
[System.Serializable]
public struct HXFPointInformation
{
    public string Position;
    public string Name;
    public string Text;
    public HXFPointInformation(Vector2 _position, string _name, string _text)
    {
        this.Position = _position.ToString("0.000");
        this.Name = _name;
        this.Text = _text;
    }
}

public class HXBase : MonoBehaviour {
    public void CreatBase(HXFile hxfile)
    {
        this.GetComponent<RectTransform>().sizeDelta = GlobalClass.StringToVector2(hxfile.HXSize);
        // The 0×0 size is a placeholder: LoadImage resizes the texture to the decoded image, and
        // on undecodable bytes it returns false, so the sprite is left as it was.
        Texture2D tex=new Texture2D(0, 0, TextureFormat.RGBA32, false);
        if (tex.LoadImage(hxfile.HXImage, true))
        {
            this.GetComponent<Image>().sprite = ImageTool.CreatSprite(tex);
        }
        for(int i=0;i< hxfile.Points.Count;i++)
        {
            HXFPointInformation hp = hxfile.Points[i];
            GameObject temp = Instantiate(Resources.Load("HX/PointBase")) as GameObject;
            // worldPositionStays false keeps the prefab's local layout, so the anchoredPosition
            // set next is relative to this container.
            temp.transform.SetParent(this.GetComponent<RectTransform>(),false);
            temp.GetComponent<RectTransform>().anchoredPosition = GlobalClass.StringToVector2(hp.Position);
            temp.name = hp.Name;
            temp.transform.FindChild("TextBG/Label").GetComponent<Text>().text = hp.Text;
            temp.GetComponent<ButtonClick>().ButtonOnClick += Icon_Click;
        }
        Resources.UnloadUnusedAssets();
    }

    public void Icon_Click(Button Btn)
    {
        string TitleValue = Btn.transform.FindChild("TextBG/Label").GetComponent<Text>().text;
        // Layouts are keyed by this GameObject's name, and with no entry the click does nothing.
        // Each child node must carry a title attribute; the first whose title equals the label
        // starts the load.
        if(GlobalClass.HXLayout.Contains(this.name))
        {
            XmlNodeList xmlnodeList = (GlobalClass.HXLayout[this.name] as XmlNode).ChildNodes;
            foreach (System.Xml.XmlNode xnf in xmlnodeList)
            {
                if (xnf.Attributes["title"].Value == TitleValue)
                {
                    StartCoroutine(LoadScene(xnf.Attributes["scene"].Value));
                    break;
                }
            }
        }
    }

    IEnumerator LoadScene(string Number)
    {
        DataTable SceneDT = DataHelper.SelectSceneBySceneNumber(Number);
        if (SceneDT.Rows.Count > 0)
        {
            string filePath = GlobalClass.GetApp_FilePath() +@"/"+ SceneDT.Rows[0]["scene_path"].ToString();
            string url = "file://" + GlobalClass.EscapeURL(filePath);
            string Name = SceneDT.Rows[0]["scene_number"].ToString();
            // Role "5" may open only rows whose scene_vip is "0"; every other role may open any
            // scene.
            if (UserDataHelper.Role != "5" || (UserDataHelper.Role == "5" && SceneDT.Rows[0]["scene_vip"].ToString() == "0"))
            {
                UguiWaitingBox.Show("加载场景...");
                using (WWW LoadFile = new WWW(url))
                {
                    yield return LoadFile;
                    if (string.IsNullOrEmpty(LoadFile.error))
                    {
                        // ByteToStruct does not throw; on bad data it yields a struct with a null
                        // AbByte.
                        MySceneFile msf = PressData.ByteToStruct(LoadFile.bytes);
                        SendMessageToServer.SendSceneMessage(SceneDT.Rows[0]["id"].ToString());
                        PeiZhuanController.SceneTemp = AssetBundle.LoadFromMemory(msf.AbByte);//封装的场景
                        GlobalClass.OpenSceneName = Name;
                        GlobalClass.HideSceneName = SceneManager.GetActiveScene().name;
                        // Additive loading keeps the current scene, whose name was saved just
                        // above, loaded beside the new one, which is opened by the row's
                        // scene_number rather than by the Number argument.
                        yield return SceneManager.LoadSceneAsync(Name, LoadSceneMode.Additive);
                    }
                    else
                    {
                        UguiMessageBox.Show("提示", "文件不存在，请更新户型文件");
                    }
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "这个场景是VIP场景，暂未向免费用户开放使用");
            }
        }
        else
        {
            UguiMessageBox.Show("提示", "文件不存在");
        }
    }
}
