/*
 * Shows saved plans page by page on top of PageListBase. AdaptiveScreen works out how many
 * fixed-height slots fit, and ILoadItems fills the slots from PlanData with text and a scene
 * image. Each slot is named id*name, and the click handlers use that name to find the plan.
 * Deleting a plan removes its record and folder; DeleteUpdateItems then shifts the later slots up
 * and loads the freed last slot. RestorePlan checks access and the scene file, sets PlanController
 * flags and loads the scene bundle additively, while ShowProductList and SharePlanImage pass the
 * plan folder on to ManagePaving and ShareController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

//方案页
public class PlanPage : PageListBase
{
    public string ShareImagePath;
    /// <summary>
    /// Height of one plan slot in canvas units; it decides how many slots a page holds.
    /// </summary>
    public float ItemHeight = 100f;

    //自适应屏幕剩余高度
    public override void AdaptiveScreen()
    {
        //设置图片高度适应列表
        VerticalLayoutGroup vertical = List.GetComponent<VerticalLayoutGroup>();
        // The available height is the scaled screen height minus this panel's top and bottom
        // offsets and a further 80.
        float maxheight = UICanvesScaler.GetScaleHeight() - Mathf.Abs(GetComponent<RectTransform>().offsetMax.y) - Mathf.Abs(GetComponent<RectTransform>().offsetMin.y) - 80;
        // Clamped so that at least one slot fits, even on a very short screen.
        if (maxheight < ItemHeight)
        {
            maxheight = ItemHeight;
        }
        int maxcount = Mathf.FloorToInt(maxheight / ItemHeight);
        float itemspace = 0;
        if (maxcount > 1)
        {
            // Spreads the leftover height evenly between slots: with maxheight 850, ItemHeight 100
            // and padding 10 at top and bottom, 8 slots fit and the spacing is (850 - 800 - 20) /
            // 7, about 4.3.
            itemspace = (maxheight - maxcount * ItemHeight - vertical.padding.top - vertical.padding.bottom) / (maxcount - 1);
        }
        // The spacing is capped at 20 so that a few slots on a tall screen are not spread far
        // apart; a single slot gets a spacing of 0.
        if (itemspace > 20f)
        {
            itemspace = 20f;
        }

        vertical.spacing = itemspace;
        // pageItems sets the slot range used by DeleteUpdateItems and IDeleteUpdateItems.
        pageItems = maxcount;
    }

    //清除对象
    public override void ClearItem(GameObject Item)
    {
        Item.SetActive(false);
        // Resetting the name removes the id*name value that the click handlers read.
        Item.name = "object";
        Item.transform.Find("PlanNumber").GetComponent<Text>().text = string.Empty;
        Item.transform.Find("SceneNumber").GetComponent<Text>().text = string.Empty;
        Item.transform.Find("PlanTime").GetComponent<Text>().text = string.Empty;
        Item.transform.Find("PlanImage").GetComponent<Image>().sprite = null;
    }

    //下一页动画
    public override void NextPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        // Slides the list 900 units left and runs Complete when the tween ends; ProPageAnimation
        // slides it right by the same amount.
        List.GetComponent<RectTransform>().DOLocalMoveX(-900, AnimSpeed).OnComplete(delegate ()
        {
            Complete();
        });
    }

    //上一页动画
    public override void ProPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        List.GetComponent<RectTransform>().DOLocalMoveX(900, AnimSpeed).OnComplete(delegate ()
        {
            Complete();
        });
    }

    //初始化页
    public override void SetPageOrItems(ArrayList Items)
    {
        // Started by method name, so this string must match the coroutine's name below.
        StartCoroutine("ILoadItems", Items);
    }
    IEnumerator ILoadItems(ArrayList Items)
    {
        WWW LoadTexture = null;
        // Entry i of Items fills GameObjectItems[i], so the slot array must be at least as long as
        // the list passed in.
        for (int i = 0; i < Items.Count; i++)
        {
            PlanData temp = (PlanData)Items[i];
            LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(temp.Plan_Path + "/SceneImage.jpg")); //加载图片
            yield return LoadTexture;
            // A missing SceneImage.jpg is only logged; the slot still gets its name and text and
            // is shown without a picture.
            if (!string.IsNullOrEmpty(LoadTexture.error))
            {
                Debug.Log(LoadTexture.error);
            }
            else
            {
                //方案图片比例适应
                GameObjectItems[i].transform.Find("PlanImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 160, 90, true, true);
            }
            LoadTexture.Dispose();
            // Delete_Click, RestorePlan, ShowProductList, SharePlanImage and
            // ManagePaving.ShowCreatOrderByPlan read this name back and take the part after "*".
            GameObjectItems[i].name = temp.Plan_Id + "*" + temp.Plan_Name;
            // The number shown is the position in this list, starting at 1.
            GameObjectItems[i].transform.Find("PlanNumber").GetComponent<Text>().text = "方案：" + (i + 1).ToString();
            GameObjectItems[i].transform.Find("SceneNumber").GetComponent<Text>().text = temp.Scene_Number;

            //设计师无法下载产品
            if (UserDataHelper.Role == "5")
            {
                GameObjectItems[i].transform.Find("ProductShare").GetComponent<Button>().interactable = false; ;
                GameObjectItems[i].transform.Find("Sumbit").GetComponent<Button>().interactable = false;
            }

            GameObjectItems[i].transform.Find("PlanTime").GetComponent<Text>().text = temp.Plan_Time;
            GameObjectItems[i].SetActive(true); //显示对象
        }
        LoadTexture = null;
        //加载完毕，隐藏加载提示
        if (ColliderGamgObject != null)
        {
            ColliderGamgObject.SetActive(false);
        }
        Resources.UnloadUnusedAssets();
    }

    //对象点击
    public void Delete_Click(GameObject Item)
    {
        // Nothing is deleted unless the user confirms with the Ok button.
        UguiMessageBox.Show("提示", "您确定要删除该方案吗", UguiMessageButtonStyle.OkAndCanel, delegate (UguiMessageButton Ubtn)
        {
            if (Ubtn == UguiMessageButton.Ok_Btn)
            {
                //删除本地方案
                string id = Item.name.Split('*')[1];
                // The PlanData at this index supplies the folder to delete.
                int index = GetIndexInItems(Item); //找到这个对象在列表的索引值
                PlanData plan = (PlanData)Items[index];
                // The folder and all its files are deleted only after the database delete
                // succeeds; if the database delete fails, the folder and the slot both stay.
                if (UserDataHelper.DeletePlan(id))
                {
                    string path = plan.Plan_Path;
                    //判断文件夹存在再进行删除方案文件
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }

                    //在本地删除相应的数据之后，然后删除对象
                    DeleteItem(Item);
                }
                else
                {
                    UguiMessageBox.Show("提示", "删除方案失败，请重试");
                }
                Resources.UnloadUnusedAssets();
            }
        });
    }

    //删除对象对页造成的影响
    public override void DeleteFirstItem(GameObject Item)
    {
        ClearItem(Item);
    }

    /// <summary>
    /// 更新方案列表
    /// </summary>
    public override void DeleteUpdateItems(int index, int ItemsIndex)
    {
        //基本和原来一致，只不过初始化是方案的数据
        for (int i = index; i < pageItems; i++)
        {
            // Shifts slots up starting at index: each slot copies its name, scene, time and
            // picture from the next one and is renumbered, while the last slot is loaded from
            // Items by IDeleteUpdateItems. With pageItems 5 and index 2, slots 2 and 3 copy from 3
            // and 4, and slot 4 loads Items[ItemsIndex + 2]. Once ItemsIndex passes the end of
            // Items, the current slot is cleared and the loop stops.
            if (ItemsIndex >= Items.Count)
            {
                ClearItem(GameObjectItems[i]);
                return;
            }

            if (i < pageItems - 1)
            {
                GameObjectItems[i].name = GameObjectItems[i + 1].name;
                GameObjectItems[i].transform.Find("PlanNumber").GetComponent<Text>().text = "方案：" + (i + 1).ToString();
                GameObjectItems[i].transform.Find("SceneNumber").GetComponent<Text>().text = GameObjectItems[i + 1].transform.Find("SceneNumber").GetComponent<Text>().text;
                GameObjectItems[i].transform.Find("PlanTime").GetComponent<Text>().text = GameObjectItems[i + 1].transform.Find("PlanTime").GetComponent<Text>().text;
                GameObjectItems[i].transform.Find("PlanImage").GetComponent<Image>().sprite = GameObjectItems[i + 1].transform.Find("PlanImage").GetComponent<Image>().sprite;
                GameObjectItems[i].SetActive(true);
            }
            else
            {
                StartCoroutine(IDeleteUpdateItems(ItemsIndex));
            }
            ItemsIndex++;
        }
    }

    IEnumerator IDeleteUpdateItems(int ItemIndex)
    {
        // Fills in and shows the last slot's text first, then loads its picture a frame later.
        PlanData temp = (PlanData)Items[ItemIndex];
        GameObjectItems[pageItems - 1].name = temp.Plan_Id + "*" + temp.Plan_Name;
        GameObjectItems[pageItems - 1].transform.Find("PlanNumber").GetComponent<Text>().text = "方案：" + pageItems.ToString();
        GameObjectItems[pageItems - 1].transform.Find("SceneNumber").GetComponent<Text>().text = temp.Scene_Number;
        GameObjectItems[pageItems - 1].transform.Find("PlanTime").GetComponent<Text>().text = temp.Plan_Time;

        //这里和Init函数一致
        GameObjectItems[pageItems - 1].SetActive(true);
        yield return null;
        WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(temp.Plan_Path + "/SceneImage.jpg"));
        yield return LoadTexture;
        if (string.IsNullOrEmpty(LoadTexture.error))
        {
            // Keeps the image's aspect ratio at a height of 90: a 1600 by 900 image gives 1600 *
            // 90 / 900 = 160.
            int width = Mathf.FloorToInt((float)LoadTexture.texture.width * 90 / (float)LoadTexture.texture.height);
            GameObjectItems[pageItems - 1].transform.Find("PlanImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, width, 90, true, true);
        }
        LoadTexture.Dispose();
    }

    /// <summary>
    /// 应用方案
    /// </summary>
    public void RestorePlan(GameObject Item)
    {
        string scenenum = Item.transform.Find("SceneNumber").GetComponent<Text>().text;
        // For Role "5" only, the scene must have exactly one database record and its scene_vip
        // must not be "1"; otherwise a message is shown and nothing is loaded.
        if (UserDataHelper.Role == "5")
        {
            DataTable dt = DataHelper.SelectSceneBySceneNumber(scenenum);
            if (dt != null && dt.Rows.Count == 1)
            {
                string scenevip = dt.Rows[0]["scene_vip"].ToString(); //VIP属性
                if (scenevip == "1")
                {
                    UguiMessageBox.Show("提示", "这个场景是VIP场景，暂未对免费用户开放使用");
                    return;
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "未找到场景记录");
                return;
            }
        }

        // The scene bundle must already exist in the scene folder as <scenenum>.unity3d.
        if (File.Exists(GlobalClass.GetScene_Path() + "/" + scenenum + ".unity3d"))
        {
            string planname = Item.name.Split('*')[1];
            // The static flags are set before loading starts; on each failure path, LoadScene
            // resets IsLoadPlan and closes the waiting box.
            PlanController.IsLoadPlan = true;
            PlanController.LoadPlanName = planname;
            UguiWaitingBox.Show("加载中...");
            StartCoroutine(LoadScene(scenenum));
        }
        else
        {
            UguiMessageBox.Show("提示", "您尚未下载该方案所需的场景，请去下载");
        }
    }

    //加载场景
    IEnumerator LoadScene(string scenenum)
    {
        // The using block disposes the request when the coroutine leaves it, which happens after
        // the additive load completes.
        using (WWW LoadFile = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetScene_Path() + "/" + scenenum + ".unity3d")))
        {
            yield return LoadFile;
            if (!string.IsNullOrEmpty(LoadFile.error))
            {
                PlanController.IsLoadPlan = false;
                UguiWaitingBox.Close();
                UguiMessageBox.Show("提示", LoadFile.error);
            }
            else
            {
                // PressData.ByteToStruct unpacks the file into a version string and the asset
                // bundle bytes.
                MySceneFile msf = PressData.ByteToStruct(LoadFile.bytes);

                DataTable table = DataHelper.SelectSceneBySceneNumber(scenenum);
                string SceneVersion = string.Empty;
                // Without exactly one database row, the file's own version is used, so the check
                // below passes and the scene loads.
                if (table.Rows.Count == 1)
                {
                    SceneVersion = table.Rows[0]["scene_version"].ToString();
                }
                else
                {
                    SceneVersion = msf.Version;
                }
                //场景文件与数据库版本一致
                if (msf.Version == SceneVersion)
                {
                    //进入场景
                    PeiZhuanController.SceneTemp = AssetBundle.LoadFromMemory(msf.AbByte);
                    // The bundle is stored in PeiZhuanController.SceneTemp and the current scene's
                    // name in HideSceneName before the load; the load is additive, so the current
                    // scene stays loaded.
                    GlobalClass.HideSceneName = SceneManager.GetActiveScene().name;
                    GlobalClass.OpenSceneName = scenenum;
                    yield return SceneManager.LoadSceneAsync(scenenum, LoadSceneMode.Additive);
                }
                else
                {
                    PlanController.IsLoadPlan = false;
                    UguiWaitingBox.Close();
                    UguiMessageBox.Show("提示", "该场景文件已经更新，无法还原方案！");
                }
            }
        }
    }

    public void ShowProductList(GameObject Item)
    {
        // Opens the paving view for the plan folder named by the part of the slot name after "*".
        string temp = Item.name.Split('*')[1];
        string plan_path = GlobalClass.GetUserPlan_Path() + "/" + temp;
        ManagePaving.UserPaving.LoadPaving(plan_path);
    }

    //分享
    public void SharePlanImage(GameObject Item)
    {        
        string name = Item.name.Split('*')[1];
        // Each plan with a matching name starts a share, and ShareImagePath ends up holding the
        // image path of the last match.
        for (int i = 0; i < Items.Count; i++)
        {
            PlanData plan = (PlanData)Items[i];
            if (plan.Plan_Name == name)
            {
                ShareImagePath = plan.Plan_Path + "/SceneImage.jpg";
                ShareController.CreatShare(ShareImagePath);
            }
        }
    }
}
