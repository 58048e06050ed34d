/*
 * A PageListBase page of paving template thumbnails loaded from local files. IsAll decides whether
 * each tile shows AddBtn, for unsaved templates, or DeleteBtn, for saved ones, and is set by
 * ModeManagement before SetItems. SetPageOrItems restarts a coroutine that fills tiles one by one.
 * Add_Click saves a template and Delete_Click removes a saved one, and both then pass the tile to
 * the base DeleteItem. Per type, adding stops at 50 saved templates and deleting needs more than
 * 10.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class SquarePage : PageListBase
{
    public bool IsAll = true;

    //清空产品
    public override void ClearItem(GameObject Item)
    {
        // Both buttons are hidden and the texture dropped, so a reused tile never keeps the other
        // mode's button or an old image.
        Item.SetActive(false);
        Item.name = "object";
        Item.transform.Find("AddBtn").gameObject.SetActive(false);
        Item.transform.Find("DeleteBtn").gameObject.SetActive(false);
        Item.transform.Find("Image").GetComponent<UnityEngine.UI.RawImage>().texture = null;
    }

    //下一页动画
    public override void NextPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        // Slides the list 820 units left and reports completion when the tween ends; the
        // previous-page animation mirrors it to the right.
        List.GetComponent<RectTransform>().DOLocalMoveX(-820f, AnimSpeed).OnComplete(delegate
        {
            Complete();
        });
    }

    //上一页动画
    public override void ProPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        List.GetComponent<RectTransform>().DOLocalMoveX(820f, AnimSpeed).OnComplete(delegate
        {
            Complete();
        });
    }

    //按指定顺序设置页面元素
    public override void SetPageOrItems(ArrayList Items)
    {
        // The coroutine is started by name so that StopCoroutine by name can cancel a fill still
        // running from an earlier page before a new one begins.
        StopCoroutine("ILoadItems");
        StartCoroutine("ILoadItems", Items);
    }

    IEnumerator ILoadItems(ArrayList Items)
    {
        WWW LoadTexture = null;
        for (int i = 0; i < Items.Count; i++)
        {
            PavingTemplateData template = (PavingTemplateData)Items[i];
            GameObjectItems[i].name = template.Mode_Name;
            if (IsAll)
            {
                GameObjectItems[i].transform.Find("AddBtn").gameObject.SetActive(true);
            }
            else
            {
                GameObjectItems[i].transform.Find("DeleteBtn").gameObject.SetActive(true);
            }
            GameObjectItems[i].SetActive(true);
            LoadTexture = new WWW(@"file://" + GlobalClass.EscapeURL(template.Mode_Ipath));
            yield return LoadTexture;
            if (string.IsNullOrEmpty(LoadTexture.error))
            {
                GameObjectItems[i].transform.Find("Image").GetComponent<UnityEngine.UI.RawImage>().texture = LoadTexture.texture;
            }
            // The WWW is disposed after its texture has been assigned to the tile.
            LoadTexture.Dispose();
        }
        LoadTexture = null;
        Resources.UnloadUnusedAssets();
    }

    public void Add_Click(GameObject Item)
    {
        // The type is read from the first item; ModeManagement builds each list from one folder
        // label, so it stands for the whole page. With 49 saved the add goes ahead, and with 50
        // the limit message is shown.
        if (UserDataHelper.GetModeSumByType(((PavingTemplateData)Items[0]).Mode_Type) < 50)
        {
            int index = GetIndexInItems(Item);
            PavingTemplateData template = (PavingTemplateData)Items[index];
            // The tile is removed only when the insert succeeds, so a failed insert leaves the
            // page as it was.
            if (UserDataHelper.InsertMode(template.Mode_Name, template.Mode_Type))
            {
                DeleteItem(Item);
            }
            else
            {
                UguiMessageBox.Show("提示", "添加失败，请重试");
            }
            Resources.UnloadUnusedAssets();
        }
        else
        {
            UguiMessageBox.Show("提示", "每个类型最多可以添加50个模型，请删除不需要的再添加");
        }
    }

    public void Delete_Click(GameObject Item)
    {
        // With 11 saved the confirmation is shown; with 10 or fewer deleting is refused.
        if (UserDataHelper.GetModeSumByType(((PavingTemplateData)Items[0]).Mode_Type) > 10)
        {
            UguiMessageBox.Show("提示", "您确定要删除该模型吗", UguiMessageButtonStyle.OkAndCanel, (Ubtn) =>
            {
                if (Ubtn == UguiMessageButton.Left)
                {
                    // The index is looked up after confirmation, from the tile's current position.
                    int index = GetIndexInItems(Item);
                    if (UserDataHelper.DeleteModeByName(((PavingTemplateData)Items[index]).Mode_Name))
                    {
                        DeleteItem(Item);
                    }
                    else
                    {
                        UguiMessageBox.Show("提示", "删除失败，请重试");
                    }
                }
            });
        }
        else
        {
            UguiMessageBox.Show("提示", "每个类型最少需要10个以上才可以删除");
        }
    }

    //第一个页面元素被删除后其他页面元素顺延
    public override void DeleteFirstItem(GameObject Item)
    {
        ClearItem(Item);
    }

    //从某个页面依次更新指定数量的页面元素
    public override void DeleteUpdateItems(int index, int ItemsIndex)
    {
        // Each tile copies the texture and name of the tile after it without reloading; only the
        // last tile loads its image, through IDeleteUpdateItems. The first tile with no item left
        // is cleared and the loop stops.
        for (int i = index; i < pageItems; i++)
        {
            if (ItemsIndex < Items.Count)
            {
                if (i < pageItems - 1)
                {
                    GameObjectItems[i].transform.Find("Image").GetComponent<UnityEngine.UI.RawImage>().texture = GameObjectItems[i + 1].transform.Find("Image").GetComponent<UnityEngine.UI.RawImage>().texture;
                    GameObjectItems[i].name = GameObjectItems[i + 1].name;
                    if (IsAll)
                    {
                        GameObjectItems[i].transform.Find("AddBtn").gameObject.SetActive(true);
                    }
                    else
                    {
                        GameObjectItems[i].transform.Find("DeleteBtn").gameObject.SetActive(true);
                    }
                    GameObjectItems[i].SetActive(true);
                }
                else
                {
                    StartCoroutine(IDeleteUpdateItems(ItemsIndex));
                }
            }
            else
            {
                ClearItem(GameObjectItems[i]);
                break;
            }
            ItemsIndex++;
        }
    }

    /// <summary>
    /// Fills the last tile from Items[ItemIndex], showing its button before the image finishes
    /// loading; a failed load leaves the tile without a texture.
    /// </summary>
    IEnumerator IDeleteUpdateItems(int ItemIndex)
    {
        PavingTemplateData template = (PavingTemplateData)Items[ItemIndex];
        GameObjectItems[pageItems - 1].name = template.Mode_Name;
        if (IsAll)
        {
            GameObjectItems[pageItems - 1].transform.Find("AddBtn").gameObject.SetActive(true);
        }
        else
        {
            GameObjectItems[pageItems - 1].transform.Find("DeleteBtn").gameObject.SetActive(true);
        }
        GameObjectItems[pageItems - 1].SetActive(true);
        WWW LoadTexture = new WWW(@"file://" + GlobalClass.EscapeURL(template.Mode_Ipath));
        yield return LoadTexture;
        if (string.IsNullOrEmpty(LoadTexture.error))
        {
            GameObjectItems[pageItems - 1].transform.Find("Image").GetComponent<UnityEngine.UI.RawImage>().texture = LoadTexture.texture;
        }
        LoadTexture.Dispose();
    }
}
