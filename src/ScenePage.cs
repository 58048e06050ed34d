/*
 * Fills scene cards for one page of scene data and handles clicks on them. A card's download state
 * comes from the download controller's answer first and from the local file's version second. The
 * card being downloaded is handed to DownSceneController so progress can be shown on it. Clicking
 * opens a downloaded scene additively from its packed file or queues a download, and the favorites
 * toggle writes through to SceneFavorites. Page changes slide the whole list sideways, then call
 * the completion callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.IO;
using System.Xml;
using DG.Tweening;

/// <summary>
///     场景库的场景卡片页: 图片, 编号, 面积, VIP, 全景和下载状态.
///     点击已下载的场景打开它, 未下载或有更新的加入下载队列; 星标收藏.
/// </summary>
public class ScenePage : PageListBase
{
    /// <summary>
    ///     列表类型: AllScene全部场景, DownLoad已下载, Favorites收藏
    /// </summary>
    private string ListType = "AllScene";
    public string Type
    {
        set { ListType = value; }
    }

    /// <summary>
    ///     没有场景时的提示
    /// </summary>
    public GameObject EmptyNotice;

    /// <summary>
    ///     正在填充卡片, 收藏开关的变化不处理
    /// </summary>
    private bool IsSetItem;

    void Start()
    {
        // Hands this page's list container to the download controller.
        DownSceneController.Init.SceneList = List;
    }

    #region 卡片
    public override void SetPageOrItems(ArrayList PageData)
    {
        // The empty notice is set from the current Items count before the base class fills the
        // page.
        EmptyNotice.SetActive(Items.Count == 0);
        base.SetPageOrItems(PageData);
    }

    public override void SetItem(GameObject Item, object ItemData)
    {
        SceneData Data = (SceneData)ItemData;
        SceneItem Scene = Item.GetComponent<SceneItem>();
        Item.name = Data.Scene_ID;
        Scene.Data = Data;
        Item.transform.Find("SceneImage").GetComponent<Image>().sprite = ImageTool.LoadSpritByPath(GlobalClass.GetApp_FilePath() + "/" + Data.Scene_Image);
        Item.transform.Find("SceneNumber").GetComponent<Text>().text = Data.Scene_Number;
        Item.transform.Find("SceneArea").GetComponent<Text>().text = Data.Area + "㎡";
        Item.transform.Find("VIP").gameObject.SetActive(Data.VIP != "0");
        Item.transform.Find("Tour").gameObject.SetActive(Data.Istour == "1");
        // Setting isOn raises the toggle's change event. This flag makes Favorites_Click ignore
        // that change, so filling a card does not edit favorites.
        IsSetItem = true;
        Item.transform.Find("Favorites").GetComponent<Toggle>().isOn = SceneFavorites.Init.FavoritesScenes.ContainsKey(Data.Scene_ID);
        IsSetItem = false;

        //下载状态
        string FilePath = GlobalClass.GetApp_FilePath() + "/" + Data.Scene_Path;
        // ExiteNumber's result picks the state. A 1 marks this card as downloading and registers
        // it with the controller, 0 and -1 mark it waiting, and any other value falls through to
        // the file check.
        switch (DownSceneController.Init.ExiteNumber(Data.Scene_Number))
        {
            case 1:
                Scene.State = SceneItem.ItemState.DownLoading;
                DownSceneController.Init.DownSceneItem = Scene;
                break;
            case 0:
            case -1:
                Scene.State = SceneItem.ItemState.Waiting;
                break;
            default:
                // In the default case, a matching version means downloaded, an existing file with
                // another version means update, and no file means not downloaded.
                if (SceneItem.EqualsVersion(Data.Version, FilePath))
                    Scene.State = SceneItem.ItemState.DownLoaded;
                else if (File.Exists(FilePath))
                    Scene.State = SceneItem.ItemState.Update;
                else
                    Scene.State = SceneItem.ItemState.NoDownLoad;
                break;
        }
        Item.SetActive(true);
    }

    public override void ClearItem(GameObject Item)
    {
        Item.SetActive(false);
        Item.name = "object";
        Item.transform.Find("SceneImage").GetComponent<Image>().sprite = null;
        Item.transform.Find("SceneNumber").GetComponent<Text>().text = string.Empty;
        Item.transform.Find("SceneArea").GetComponent<Text>().text = string.Empty;
        //下载中的卡片换成了别的场景, 不再显示进度
        if (DownSceneController.Init != null && DownSceneController.Init.DownSceneItem == Item.GetComponent<SceneItem>())
        {
            DownSceneController.Init.DownSceneItem = null;
        }
    }

    public override void NextPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        // The list slides 1000 units left for the next page, and the previous-page animation
        // slides it right. Complete runs only when the tween ends.
        List.DOLocalMoveX(-1000, AnimSpeed).OnComplete(() =>
        {
            Complete();
        });
    }

    public override void ProPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        List.DOLocalMoveX(1000, AnimSpeed).OnComplete(() =>
        {
            Complete();
        });
    }
    #endregion

    #region 点击
    /// <summary>
    ///     点击卡片: 打开场景, 或者加入下载
    /// </summary>
    public void Item_Click(GameObject Item)
    {
        SceneItem Scene = Item.GetComponent<SceneItem>();
        // When Role is "5", a scene with any VIP value other than "0" is blocked before its state
        // is checked.
        if (UserDataHelper.Role == "5" && Scene.Data.VIP != "0")
        {
            UguiMessageBox.Show("提示", "这个场景是VIP场景，暂未向免费用户开放使用");
            return;
        }
        switch (Scene.State)
        {
            case SceneItem.ItemState.DownLoaded:
                StartCoroutine(LoadScene(Scene.Data));
                break;
            case SceneItem.ItemState.NoDownLoad:
            case SceneItem.ItemState.Update:
                DownSceneController.Init.AddDown(Scene.Data.Scene_ID, Scene.Data.Scene_Number);
                // The card turns Waiting only when the controller now reports 0 for this scene;
                // otherwise its state is left as it is.
                if (DownSceneController.Init.ExiteNumber(Scene.Data.Scene_Number) == 0)
                {
                    Scene.State = SceneItem.ItemState.Waiting;
                }
                break;
            default:
                // Any other state only shows a notice.
                UguiNoticeBox.Show("场景正在下载，请稍候");
                break;
        }
    }

    /// <summary>
    ///     收藏或取消收藏; 在收藏列表里取消时移出列表
    /// </summary>
    public void Favorites_Click(Toggle Tog)
    {
        if (IsSetItem)
            return;

        GameObject Item = Tog.GetComponentInParent<SceneItem>().gameObject;
        // The card's object name is the scene ID set in SetItem.
        SceneFavorites.Init.FavoritesEdit(Item.name, Tog.isOn);
        if (!Tog.isOn && ListType == "Favorites")
        {
            // Only the favorites list drops a card when it is unstarred; other lists keep it.
            DeleteItem(Item);
        }
    }

    /// <summary>
    ///     读出本地场景文件, 加载场景包, 叠加打开场景
    /// </summary>
    IEnumerator LoadScene(SceneData Data)
    {
        UguiWaitingBox.Show("加载场景...");
        string filePath = GlobalClass.GetApp_FilePath() + "/" + Data.Scene_Path;
        using (WWW LoadFile = new WWW("file://" + GlobalClass.EscapeURL(filePath)))
        {
            yield return LoadFile;
            if (string.IsNullOrEmpty(LoadFile.error))
            {
                // The scene file is unpacked into a structure whose AbByte holds an asset bundle.
                // The bundle is loaded before LoadSceneAsync so the scene named by Scene_Number is
                // available to it.
                MySceneFile msf = PressData.ByteToStruct(LoadFile.bytes);
                SendMessageToServer.SendSceneMessage(Data.Scene_ID);
                PeiZhuanController.SceneTemp = AssetBundle.LoadFromMemory(msf.AbByte);//封装的场景
                GlobalClass.OpenSceneName = Data.Scene_Number;
                // The active scene's name is recorded before the additive load, while it is still
                // the active scene.
                GlobalClass.HideSceneName = SceneManager.GetActiveScene().name;
                PSBLoadProduct.ParentName = PSBParentName(Data.Scene_Number);
                yield return SceneManager.LoadSceneAsync(Data.Scene_Number, LoadSceneMode.Additive);
            }
            else
            {
                UguiWaitingBox.Close();
                UguiMessageBox.Show("提示", "文件不存在，请重新下载场景");
            }
        }
    }

    /// <summary>
    ///     配石宝场景所属的产品组(psbproduct.xml 里场景名相同的产品), 场景里的产品条列出这一组
    /// </summary>
    string PSBParentName(string SceneNumber)
    {
        // Returns the parentname of the first note child whose scenename equals the scene number.
        // It returns an empty string when the file is missing or no child matches.
        string FilePath = GlobalClass.GetXml_Path() + "/psbproduct.xml";
        if (File.Exists(FilePath))
        {
            XmlDocument XD = new XmlDocument();
            XD.Load(FilePath);
            foreach (XmlNode node in XD.SelectSingleNode("note").ChildNodes)
            {
                if (node.Attributes["scenename"] != null && node.Attributes["scenename"].Value == SceneNumber)
                {
                    return node.Attributes["parentname"].Value;
                }
            }
        }
        return string.Empty;
    }
    #endregion
}
