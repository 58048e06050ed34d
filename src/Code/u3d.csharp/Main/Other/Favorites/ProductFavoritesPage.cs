/*
 * Fills a paged grid of favorite products from ProductFavoriteData entries, finding each one in
 * GlobalClass.ProductNodes by matching the node's cid attribute to Product_Id. Each slot's name is
 * set to "Id*Product_Id". Delete uses that name to find the favorite id to send to the server, and
 * Item_Click uses it to find the product to open. PageListBase supplies the paging, the slot
 * storage and DeleteItem; this class supplies the slide animations, the slot reset and the
 * shifting of slots after a delete.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using DG.Tweening;

public class ProductFavoritesPage : PageListBase
{

    public ProductFavorites Favorites;

    /// <summary>
    /// Hides and empties a slot; the name "object" no longer carries an id.
    /// </summary>
    public override void ClearItem(GameObject Item)
    {
        Item.SetActive(false);
        Item.name = "object";
        Item.transform.FindChild("ProductName").GetComponent<Text>().text = string.Empty;
        Item.transform.FindChild("ProductImage").GetComponent<Image>().sprite = null;
    }

    public override void NextPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        // Slides the list to local x -800 over AnimSpeed and calls Complete once the slide ends.
        List.GetComponent<RectTransform>().DOLocalMoveX(-800, AnimSpeed).OnComplete(() =>
        {
            Complete();
        });
    }

    /// <summary>
    /// 使用方法：将动画向右侧偏移
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="Complete"></param>
    public override void ProPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        List.GetComponent<RectTransform>().DOLocalMoveX(800, AnimSpeed).OnComplete(() =>
        {
            Complete();
        });
    }

    //——————————————设置产品————————————————————//
    public override void SetPageOrItems(ArrayList Items)
    {
        // Stops any running fill before starting a new one, so two fills never write the same
        // slots. Starting by name is what lets StopCoroutine find it by name.
        StopCoroutine("ISetProduct");
        StartCoroutine("ISetProduct", Items);
    }


    IEnumerator ISetProduct(ArrayList Items)
    {

        // Item i goes into slot i. A slot is shown only once its product node is found, and the
        // loop yields a frame after each match so image loading is spread over frames.
        for (int i = 0; i < Items.Count; i++)
        {
            ProductFavoriteData temp = (ProductFavoriteData)Items[i];
            for (int j = 0; j < GlobalClass.ProductNodes.Count; j++)
            {
                XmlNode node = GlobalClass.ProductNodes[j];

                if (node.Attributes["cid"].Value == temp.Product_Id)
                {
                    GameObjectItems[i].transform.FindChild("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritByPath(GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value, true);
                    GameObjectItems[i].name = temp.Id + "*" + temp.Product_Id;
                    GameObjectItems[i].transform.FindChild("ProductName").GetComponent<Text>().text = "编号：" + node.Attributes["title"].Value;
                    GameObjectItems[i].SetActive(true);
                    yield return null;
                }
            }
        }
        // After the slots are filled, ColliderGamgObject is hidden if it is set, and unused assets
        // are released.
        if (ColliderGamgObject != null)
        {
            ColliderGamgObject.SetActive(false);
        }
        Resources.UnloadUnusedAssets();
    }

    public void DeleteFavorite(GameObject Item)
    {
        // The favorite is deleted only if the user presses Ok in the confirmation box.
        UguiMessageBox.Show("提示", "您确定要删除这个收藏吗？", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) =>
        {
            if (Ubtn == UguiMessageButton.Ok)
            {
                Delete(Item);
            }
        });
    }


    private void Delete(GameObject Item)
    {
        // The favorite id is the part of the slot name before '*'.
        string Id = Item.name.Split(new char[] { '*' })[0];

        WWWForm Temp = new WWWForm();
        Temp.AddField("a", "Del_Userfavorite");
        Temp.AddField("id", Id);

        WWW w = new WWW(GlobalClass.NetworkApi, Temp);


        UguiWaitingBox.Show("删除中...", w, (WWW WWWResult) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                string[] GetMessages = WWWResult.text.Split(new char[] { '*' });
                // The reply is split on '*' and only its first field is checked. "1" removes the
                // slot locally, and anything else reports a failed delete. A request error shows a
                // network failure message instead.
                switch (GetMessages[0])
                {
                    case "1":
                        DeleteItem(Item);
                        break;
                    default:
                        UguiMessageBox.Show("提示", "删除失败");
                        break;
                }
            }
            else
                UguiMessageBox.Show("提示", "网络连接失败");
        });
    }


    public override void DeleteFirstItem(GameObject Item)
    {
        ClearItem(Item);
    }

    /// <summary>
    /// Shifts the slots from index onward one step left and refills the last slot from
    /// Items[ItemsIndex], with ItemsIndex rising by one per slot. Example with pageItems 6, index
    /// 2, ItemsIndex 10 and 14 items: slots 2–4 copy from their right neighbour and slot 5 loads
    /// Items[13]. With 12 items, slots 2 and 3 copy, then slot 4 is cleared and the loop ends.
    /// </summary>
    public override void DeleteUpdateItems(int index, int ItemsIndex)
    {
        for (int i = index; i < pageItems; i++)
        {
            if (ItemsIndex < Items.Count)
            {
                if (i < pageItems - 1)
                {
                    GameObjectItems[i].transform.Find("ProductImage").GetComponent<Image>().sprite = GameObjectItems[i + 1].transform.Find("ProductImage").GetComponent<Image>().sprite;
                    GameObjectItems[i].name = GameObjectItems[i + 1].name;
                    GameObjectItems[i].transform.FindChild("ProductName").GetComponent<Text>().text = GameObjectItems[i + 1].transform.FindChild("ProductName").GetComponent<Text>().text;
                    GameObjectItems[i].SetActive(true);
                }
                else
                {
                    ProductFavoriteData temp = (ProductFavoriteData)Items[ItemsIndex];
                    for (int j = 0; j < GlobalClass.ProductNodes.Count; j++)
                    {
                        XmlNode node = GlobalClass.ProductNodes[j];

                        if (node.Attributes["cid"].Value == temp.Product_Id)
                        {
                            GameObjectItems[pageItems - 1].transform.FindChild("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritByPath(GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value, true);
                            GameObjectItems[pageItems - 1].name = temp.Id + "*" + temp.Product_Id;
                            GameObjectItems[pageItems - 1].transform.FindChild("ProductName").GetComponent<Text>().text = "编号：" + node.Attributes["title"].Value;
                            GameObjectItems[pageItems - 1].SetActive(true);
                            break;
                        }
                    }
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

    public void Item_Click(GameObject Item)
    {
        string product_Id = Item.name.Split(new char[] { '*' })[1];
        for (int i = 0; i < GlobalClass.ProductNodes.Count; i++)
        {
            XmlNode node = GlobalClass.ProductNodes[i];
            if (node.Attributes["cid"].Value == product_Id)
            {
                string path = "file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["bigthumb"].Value);
                uguiShowProduct.Show(path, "编号：" + node.Attributes["title"].Value);
                break;
            }
        }
    }
}
