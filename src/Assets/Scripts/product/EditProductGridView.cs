/*
 * Shows one prefab row per product, named by the product ID, with a thumbnail, name text and size
 * text. An edit request passes the row's ID straight to the EditItem handler. A row is destroyed
 * only after the user confirms and the DeleteItem handler returns true. No copy of the data is
 * kept, so rows are found again by name through List.Find.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     可编辑的产品列表(免费用户): 每行(Resources/EditProductItem, 名字是产品ID)显示缩略图, 编号和尺寸, 可以编辑或删除.
///     编辑交给控制器(EditItem), 删除先问控制器(DeleteItem), 返回true才删掉这一行
/// </summary>
public class EditProductGridView : MonoBehaviour
{
    public delegate bool DeleteItemEventHandler(string Id);
    public delegate void EditItemEventHandler(string Id);

    public event DeleteItemEventHandler DeleteItem;
    public event EditItemEventHandler EditItem;

    /// <summary>
    ///     行的容器
    /// </summary>
    public RectTransform List;

    public List<EditProductData> Items
    {
        set
        {
            ClearGridView();
            foreach (EditProductData Data in value)
            {
                AddItem(Data);
            }
        }
    }

    public void AddItem(EditProductData Data)
    {
        GameObject obj = Instantiate(Resources.Load("EditProductItem")) as GameObject;
        obj.name = Data.Id;
        obj.transform.SetParent(List, false);
        SetItem(obj.transform, Data);
        obj.transform.Find("EditBtn").GetComponent<UIEvent>().OnClick += Edit_Click;
        obj.transform.Find("DeleteBtn").GetComponent<UIEvent>().OnClick += Delete_Click;
    }

    public void UpdateItem(EditProductData Data)
    {
        // List.Find looks up a direct child named by the ID. This only refreshes a row that
        // AddItem created earlier with the same Id.
        SetItem(List.Find(Data.Id), Data);
    }

    public void ClearGridView()
    {
        GlobalClass.ClearList(List);
    }

    private void SetItem(Transform Item, EditProductData Data)
    {
        // The thumbnail path is the product folder plus the record's MinImage file name.
        Item.Find("Image").GetComponent<Image>().sprite = ImageTool.LoadSpritByPath(GlobalClass.GetProduct_Path() + "/" + Data.MinImage);
        Item.Find("NameText").GetComponent<Text>().text = Data.Name;
        Item.Find("SizeText").GetComponent<Text>().text = Data.Size;
    }

    private void Edit_Click(GameObject Btn)
    {
        // The button's parent is the row, and the row's name is the product ID.
        EditItem(Btn.transform.parent.name);
    }

    private void Delete_Click(GameObject Btn)
    {
        Transform Item = Btn.transform.parent;
        UguiMessageBox.Show("提示", "确定删除该产品吗？", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) =>
        {
            if (Ubtn == UguiMessageButton.Ok)
            {
                if (DeleteItem(Item.name))
                {
                    Destroy(Item.gameObject);
                }
                else
                {
                    UguiMessageBox.Show("提示", "删除失败");
                }
            }
        });
    }
}
