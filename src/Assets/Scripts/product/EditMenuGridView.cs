/*
 * Keeps a list of editable category rows in step with a parallel list of category records. Each
 * row is a prefab instance named by its category ID, and Datas holds the values that row last
 * saved. Saving reads the row's name field, active type toggle and DIY toggle into a new record
 * and checks it locally. The new record goes into Datas only when the ChangeItem handler returns
 * true; if the handler refuses, the old values are put back into the row. Deleting asks for
 * confirmation, then removes both the row and its record only when DeleteItem returns true.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     可编辑的分类列表(免费用户): 每行(Resources/EditMenuItem, 名字是分类ID)可以改名称, 类型和DIY场景是否显示, 或者删除.
///     修改和删除先问控制器(ChangeItem, DeleteItem), 返回true才生效
/// </summary>
public class EditMenuGridView : MonoBehaviour
{
    public delegate bool DeleteItemEventHandler(string Id);
    public delegate bool ChangeItemEventHandler(ProductMenuData Data);

    public event DeleteItemEventHandler DeleteItem;
    public event ChangeItemEventHandler ChangeItem;

    /// <summary>
    ///     行的容器
    /// </summary>
    public RectTransform List;

    /// <summary>
    /// Records are kept in the order rows were added. Save and delete find a record by matching the
    /// row object's name against its Id.
    /// </summary>
    private List<ProductMenuData> Datas = new List<ProductMenuData>();

    public List<ProductMenuData> Items
    {
        set
        {
            // Assigning a list replaces everything: old records and rows are cleared before each
            // new item is added.
            ClearGridView();
            foreach (ProductMenuData Data in value)
            {
                AddItem(Data);
            }
        }
    }

    public void AddItem(ProductMenuData Data)
    {
        Datas.Add(Data);
        GameObject obj = Instantiate(Resources.Load("EditMenuItem")) as GameObject;
        obj.name = Data.Id;
        obj.transform.SetParent(List, false);
        SetItem(obj.transform, Data);
        // Both buttons must be direct children of the row, because each handler treats the
        // button's parent as the row.
        obj.transform.Find("SaveBtn").GetComponent<UIEvent>().OnClick += Save_Click;
        obj.transform.Find("DeleteBtn").GetComponent<UIEvent>().OnClick += Delete_Click;
    }

    public void ClearGridView()
    {
        Datas.Clear();
        GlobalClass.ClearList(List);
    }

    /// <summary>
    ///     行显示分类数据, 类型开关的名字是类型值
    /// </summary>
    private void SetItem(Transform Item, ProductMenuData Data)
    {
        Item.Find("NameInputField").GetComponent<InputField>().text = Data.Name;
        // Turns on the toggle under TypeList whose object name equals the type value, so a type X
        // selects TypeList/X. Save_Click reads the type back from the active toggle's name.
        Item.Find("TypeList/" + Data.Type).GetComponent<Toggle>().isOn = true;
        // The DIY toggle is on when Prodiy is "0" and off for any other value. Save_Click writes
        // "0" or "1" back.
        Item.Find("ProdiyToggle").GetComponent<Toggle>().isOn = Data.Prodiy == "0";
    }

    #region 修改
    private void Save_Click(GameObject Btn)
    {
        Transform Item = Btn.transform.parent;
        int Index = Datas.FindIndex(Data => Data.Id == Item.name);
        ProductMenuData OldData = Datas[Index];

        string Name = Item.Find("NameInputField").GetComponent<InputField>().text;
        if (Name == string.Empty)
        {
            UguiMessageBox.Show("提示", "请输入分类名称");
            return;
        }
        // The duplicate check skips the record being edited, so saving a row with its own
        // unchanged name passes.
        if (Datas.Exists(Data => Data.Name == Name && Data.Id != OldData.Id))
        {
            UguiMessageBox.Show("提示", "分类名称已经存在");
            return;
        }
        // Starts from the old type so the record keeps it when no toggle in the group is active.
        // If several toggles were active, the last one enumerated wins.
        string Type = OldData.Type;
        foreach (Toggle Tog in Item.Find("TypeList").GetComponent<ToggleGroup>().ActiveToggles())
        {
            Type = Tog.name;
        }
        string Prodiy = Item.Find("ProdiyToggle").GetComponent<Toggle>().isOn ? "0" : "1";

        // Id and ParentId always come from the old record; only name, DIY flag and type can
        // change.
        ProductMenuData NewData = new ProductMenuData(OldData.Id, Name, OldData.ParentId, Prodiy, Type);
        if (ChangeItem(NewData))
        {
            Datas[Index] = NewData;
            UguiNoticeBox.Show("修改成功");
        }
        else
        {
            SetItem(Item, OldData);                                         // 改回原来的
            UguiMessageBox.Show("提示", "修改失败");
        }
    }
    #endregion

    #region 删除
    private void Delete_Click(GameObject Btn)
    {
        Transform Item = Btn.transform.parent;
        // The row is captured before the dialog opens, and the callback uses it once the user
        // answers. Cancelling does nothing.
        UguiMessageBox.Show("提示", "该分类下的产品也会一起删除，确定删除吗？", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) =>
        {
            if (Ubtn == UguiMessageButton.Ok)
            {
                if (DeleteItem(Item.name))
                {
                    // RemoveAll drops every record with this Id, keeping Datas in step with the
                    // row that is destroyed next.
                    Datas.RemoveAll(Data => Data.Id == Item.name);
                    Destroy(Item.gameObject);
                }
                else
                {
                    UguiMessageBox.Show("提示", "删除失败");
                }
            }
        });
    }
    #endregion
}
