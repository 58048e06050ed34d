/*
 * Pages CustomerData records into pooled rows. SetItem names each row after the customer id and
 * fills its text fields, and ClearItem hides the row and resets it to the non-edit view.
 * UpdateItem and GetCustomer find a row's record in Items through GetIndexInItems. Deletion runs
 * in this order: Delete_Click asks for confirmation, DeleteNetCustomer posts to the network API,
 * and DeleteItem removes the row only after the server reports success.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

/// <summary>
/// 客户分页列表：Items 是 CustomerData，行是 Customer（行名 = 客户id）
/// </summary>
public class CustomerPage : PageListBase
{
    //清空行
    public override void ClearItem(GameObject Item)
    {
        Item.SetActive(false);
        // SetItem renames rows to a customer id, so a cleared row gets its pooled name back.
        Item.name = "CustomerBase";
        Item.transform.Find("CustomerInformation").gameObject.SetActive(true);
        Item.transform.Find("CustomerEdit").gameObject.SetActive(false);
        Customer customer = Item.GetComponent<Customer>();
        // Edit mode is turned off before the edit panel is hidden, so a reused row always starts
        // in the information view.
        customer.IsEdit = false;
        if (customer.IsShow)
        {
            customer.HideEdit();
        }
    }

    //下一页动画
    public override void NextPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        // The list slides 900 units left, and Complete runs only after the tween finishes, so the
        // page contents change once the list is off screen.
        List.DOLocalMoveX(-900f, AnimSpeed).OnComplete(delegate
        {
            Complete();
        });
    }

    //上一页动画
    public override void ProPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        // This is the mirror of the next-page tween: the list slides 900 units right before
        // Complete runs.
        List.DOLocalMoveX(900f, AnimSpeed).OnComplete(delegate
        {
            Complete();
        });
    }

    //显示一行
    public override void SetItem(GameObject Item, object ItemData)
    {
        CustomerData Data = (CustomerData)ItemData;
        Item.name = Data.Id;
        Item.transform.Find("CustomerInformation/NameText").GetComponent<Text>().text = Data.CustomerName;
        Item.transform.Find("CustomerInformation/PhoneText").GetComponent<Text>().text = Data.CustomerPhone;
        Item.transform.Find("CustomerInformation/AddressText").GetComponent<Text>().text = Data.CustomerAddress;
        Item.SetActive(true);
    }

    /// <summary>
    /// 行的客户信息修改保存后，更新数据
    /// </summary>
    public void UpdateItem(GameObject Item, string Name, string Phone, string Address)
    {
        // The record is rebuilt with the row name as its id, so the row must still carry the name
        // SetItem gave it.
        Items[GetIndexInItems(Item)] = new CustomerData(Item.name, Name, Phone, Address);
    }

    /// <summary>
    /// 行对应的客户
    /// </summary>
    public CustomerData GetCustomer(GameObject Item)
    {
        // The cast assumes Items holds CustomerData, as SetItem also does.
        return (CustomerData)Items[GetIndexInItems(Item)];
    }

    #region 删除
    public void Delete_Click(GameObject Item)
    {
        Item.GetComponent<Customer>().HideEdit();
        UguiMessageBox.Show("提示", "您确定要删除该客户吗？", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) =>
        {
            if (Ubtn == UguiMessageButton.Ok)
            {
                DeleteNetCustomer(Item);
            }
        });
    }

    void DeleteNetCustomer(GameObject Item)
    {
        WWWForm form = new WWWForm();
        form.AddField("a", "delcustomer");
        form.AddField("id", Item.name);
        form.AddField("username", UserDataHelper.User_Name);
        // The form names the action, the customer id taken from the row name, and the current
        // user.
        WWW www = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("客户删除中...", www, (WWW WWWResult) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                // The reply is split on '*'. For example, "-1*No permission" gives the code "-1"
                // and the message "No permission", which is shown as is.
                string[] result = WWWResult.text.Split('*');
                switch (result[0])
                {
                    case "1":
                        UguiNoticeBox.Show("删除成功");
                        // The row is removed only after the server answers "1". Any other code
                        // leaves the list unchanged.
                        DeleteItem(Item);
                        break;
                    case "-1":
                        UguiMessageBox.Show("提示", result[1]);
                        break;
                    default:
                        UguiMessageBox.Show("提示", "系统故障，请重试");
                        break;
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "网络连接错误");
            }
        });
    }
    #endregion
}
