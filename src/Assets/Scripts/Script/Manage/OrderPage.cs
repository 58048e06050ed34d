/*
 * A PageListBase page that shows orders as rows, one per OrderData. AdaptiveScreen works out how
 * many fixed-height rows fit and how far apart they sit, and stores that count in pageItems.
 * CreatItems fills the pooled row objects in order, waiting on each thumbnail download, with
 * MessageText showing until it ends. DeleteOrder asks for confirmation, posts the deletion to the
 * network API and on success passes the row to the base DeleteItem. DeleteUpdateItems moves later
 * orders up one row after a deletion.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.UI;

public class OrderPage : PageListBase
{
    /// <summary>
    /// Loading notice shown while thumbnails are being downloaded.
    /// </summary>
    public GameObject MessageText;

    /// <summary>
    /// Height of one row in canvas units; the rows per page come from it.
    /// </summary>
    public float ItemHeight = 100f;

    //自适应屏幕显示
    public override void AdaptiveScreen()
    {
        VerticalLayoutGroup VGroup = List.GetComponent<VerticalLayoutGroup>();
        // Usable height is the scaled canvas height minus the rect's top and bottom offsets and
        // 80; e.g. 800 − 100 − 60 − 80 = 560, which gives 5 rows of 100, and with 20 of padding a
        // spacing of (560 − 500 − 20) / 4 = 10.
        float Height = UICanvesScaler.GetScaleHeight() - Mathf.Abs(GetComponent<RectTransform>().offsetMax.y) - Mathf.Abs(GetComponent<RectTransform>().offsetMin.y) - 80f;
        // Raising Height to one row keeps at least one row per page on a very small screen.
        if (Height < ItemHeight)
        {
            Height = ItemHeight;
        }
        int ItemCount = Mathf.FloorToInt(Height / ItemHeight);
        float ItemSpacing = 0;
        if (ItemCount > 1)
        {
            ItemSpacing = (Height - ItemCount * ItemHeight - VGroup.padding.top - VGroup.padding.bottom) / (ItemCount - 1);
        }
        // Spacing is capped at 20 so a tall screen does not spread a few rows far apart.
        if (ItemSpacing > 20)
        {
            ItemSpacing = 20;
        }
        VGroup.spacing = ItemSpacing;
        pageItems = ItemCount;
    }

    //清空产品
    public override void ClearItem(GameObject Item)
    {
        // Clearing the row and restoring the name "OrderBase" stops a hidden row from still
        // carrying an order id.
        Item.GetComponent<ManageOrderBase>().Clear();
        Item.SetActive(false);
        Item.name = "OrderBase";
    }

    //下一页动画
    public override void NextPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        // Slides the list 900 units left and reports completion once the tween ends; the
        // previous-page animation mirrors it to the right.
        List.GetComponent<RectTransform>().DOLocalMoveX(-900f, AnimSpeed).OnComplete(delegate
        {
            Complete();
        });
    }

    //上一页动画
    public override void ProPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        List.GetComponent<RectTransform>().DOLocalMoveX(900f, AnimSpeed).OnComplete(delegate
        {
            Complete();
        });
    }

    //按指定顺序设置页面元素
    public override void SetPageOrItems(ArrayList Items)
    {
        StartCoroutine(CreatItems(Items));
    }

    /// <summary>
    /// Row i receives Items[i], so the item count must not exceed the pooled rows; a failed
    /// thumbnail still fills the row, just with no image.
    /// </summary>
    IEnumerator CreatItems(ArrayList Items)
    {
        MessageText.SetActive(true);
        yield return null;
        WWW LoadTexture = null;
        for (int i = 0; i < Items.Count; i++)
        {
            OrderData OD = (OrderData)Items[i];
            // The row's name holds the order id, which DeleteNetOrder later sends as the id field.
            GameObjectItems[i].name = OD.OrderId;
            LoadTexture = new WWW(OD.OrderMinImage);
            yield return LoadTexture;
            if (string.IsNullOrEmpty(LoadTexture.error))
            {
                Sprite ImageSprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 120, 90, true, true, false);
                GameObjectItems[i].GetComponent<ManageOrderBase>().SetOrderInformation(OD.OrderNumber, OD.OrderTime, OD.OrderWay, OD.OrderTotal, OD.OrderPay,
                    OD.OrderState, OD.CustomerName, OD.CustomerPhone, OD.CustomerAddress, ImageSprite, OD.OrderBigImage);
            }
            else
            {
                GameObjectItems[i].GetComponent<ManageOrderBase>().SetOrderInformation(OD.OrderNumber, OD.OrderTime, OD.OrderWay, OD.OrderTotal, OD.OrderPay,
                    OD.OrderState, OD.CustomerName, OD.CustomerPhone, OD.CustomerAddress, null, OD.OrderBigImage);
            }
            GameObjectItems[i].SetActive(true);
        }
        MessageText.SetActive(false);
        // Turns off the blocking collider so the rows can be clicked again once loading is done.
        ColliderGamgObject.SetActive(false);
        Resources.UnloadUnusedAssets();
    }

    //删除订单
    public void DeleteOrder(GameObject Item)
    {
        UguiMessageBox.Show("提示", "您确定要删除该订单吗？", UguiMessageButtonStyle.OkAndCanel, (Ubtn) =>
        {
            // The left button is the confirm button; any other choice leaves the order untouched.
            if (Ubtn == UguiMessageButton.Left)
            {
                DeleteNetOrder(Item);
            }
        });
    }

    void DeleteNetOrder(GameObject Item)
    {
        WWWForm form = new WWWForm();
        // Posts the action "orderdel", the order id taken from the row name and the current user
        // name.
        form.AddField("a", "orderdel");
        form.AddField("id", Item.name);
        form.AddField("username", UserDataHelper.User_Name);
        WWW www = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("订单删除中...", www, (WWW WWWResult) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                // The reply is "code*message": "1" removes the row and "-1" shows the server's
                // message; any other code shows nothing.
                string[] result = WWWResult.text.Split('*');
                switch (result[0])
                {
                    case "1":
                        UguiMessageBox.Show("提示", "删除成功");
                        DeleteItem(Item);
                        break;
                    case "-1":
                        UguiMessageBox.Show("提示", result[1]);
                        break;
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "网络连接错误");
            }
        });
    }

    //第一个页面元素被删除后其他页面元素顺延
    public override void DeleteFirstItem(GameObject Item)
    {
        ClearItem(Item);
    }

    //从某个页面依次更新指定数量的页面元素
    public override void DeleteUpdateItems(int index, int ItemsIndex)
    {
        // Starting at the emptied row, each row takes the next order and reuses the sprite already
        // loaded in the row below, so there is no download; the last row has no row below and
        // loads its image in IDeleteUpdateItems. The first row with no order left is cleared and
        // the loop stops. For example, with 5 rows and row 2 deleted, rows 2 and 3 copy from 3 and
        // 4, and row 4 downloads.
        for (int i = index; i < pageItems; i++)
        {
            if (ItemsIndex < Items.Count)
            {
                if (i < pageItems - 1)
                {
                    OrderData OD = (OrderData)Items[ItemsIndex];
                    GameObjectItems[i].name = OD.OrderId;
                    Sprite SP = GameObjectItems[i + 1].GetComponent<ManageOrderBase>().MinImage;
                    GameObjectItems[i].GetComponent<ManageOrderBase>().SetOrderInformation(OD.OrderNumber, OD.OrderTime, OD.OrderWay, OD.OrderTotal, OD.OrderPay,
                        OD.OrderState, OD.CustomerName, OD.CustomerPhone, OD.CustomerAddress, SP, OD.OrderBigImage);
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
    /// Blocks input and shows the loading notice while the last row's thumbnail downloads, then
    /// fills the row with or without the sprite.
    /// </summary>
    IEnumerator IDeleteUpdateItems(int ItemIndex)
    {
        ColliderGamgObject.SetActive(true);
        MessageText.SetActive(true);
        yield return null;
        OrderData OD = (OrderData)Items[ItemIndex];
        GameObjectItems[pageItems - 1].name = OD.OrderId;
        WWW LoadTexture = new WWW(OD.OrderMinImage);
        yield return LoadTexture;
        if (string.IsNullOrEmpty(LoadTexture.error))
        {
            Sprite ImageSprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 120, 90, true, true, false);
            GameObjectItems[pageItems - 1].GetComponent<ManageOrderBase>().SetOrderInformation(OD.OrderNumber, OD.OrderTime, OD.OrderWay, OD.OrderTotal, OD.OrderPay,
                OD.OrderState, OD.CustomerName, OD.CustomerPhone, OD.CustomerAddress, ImageSprite, OD.OrderBigImage);
        }
        else
        {
            GameObjectItems[pageItems - 1].GetComponent<ManageOrderBase>().SetOrderInformation(OD.OrderNumber, OD.OrderTime, OD.OrderWay, OD.OrderTotal, OD.OrderPay,
                OD.OrderState, OD.CustomerName, OD.CustomerPhone, OD.CustomerAddress, null, OD.OrderBigImage);
        }
        GameObjectItems[pageItems - 1].SetActive(true);
        MessageText.SetActive(false);
        ColliderGamgObject.SetActive(false);
        Resources.UnloadUnusedAssets();
    }
}
