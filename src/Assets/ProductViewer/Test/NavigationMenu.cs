/*
 * Builds a two-level category bar from tid/parentid/title nodes. Initialize fills MenuList with
 * the root's children and selects the one holding the tree's first leaf. ShowSubMenu then lists
 * every leaf under it and selects the first. IsBuilding is held true while rows are created and
 * toggled, so those changes don't reach Item_ValueChange. After that, MenuStart fires once and
 * MenuClick fires on each user change.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
///     选产品窗口的导航菜单: 第一排是根节点下的一级分类, 第二排是选中分类下的全部末级分类.
///     创建时自动选中第一个末级分类(MenuStart), 之后每次换了末级分类都通知(MenuClick)
/// </summary>
public class NavigationMenu : TreeMenuBase
{
    [System.Serializable]
    public class NavigationEvent : UnityEvent<NavigationMenu> { }

    /// <summary>
    ///     一级分类的容器, 带 ToggleGroup
    /// </summary>
    public RectTransform MenuList;

    /// <summary>
    ///     末级分类的容器, 带 ToggleGroup
    /// </summary>
    public RectTransform SubMenuList;

    public NavigationEvent MenuStart = new NavigationEvent();

    public NavigationEvent MenuClick = new NavigationEvent();

    private string fristSelectMenuId;

    private string selectMenuId;

    /// <summary>
    ///     创建时选中的分类ID
    /// </summary>
    public string FristSelectMenuId { get { return fristSelectMenuId; } }

    /// <summary>
    ///     当前选中的分类ID(一级分类没有子分类时是它自己)
    /// </summary>
    public string SelectMenuId { get { return selectMenuId; } }

    public void Initialize(XmlNodeList MenuNodes, string rootId)
    {
        // Toggles switched on in code below would otherwise fire Item_ValueChange and MenuClick
        // before MenuStart.
        IsBuilding = true;
        GlobalClass.ClearList(MenuList);
        GlobalClass.ClearList(SubMenuList);
        LoadNodes(MenuNodes);
        // For example, with root R whose children are A (children B, C) and D, the first leaf is
        // B, and both ids start as B.
        fristSelectMenuId = selectMenuId = GetFirstLeafId(rootId);
        foreach (TreeViewData Data in GetChildren(rootId))
        {
            TreeViewItem Item = CreatItem(Data, MenuList);
            Item.GetComponent<Toggle>().group = MenuList.GetComponent<ToggleGroup>();
            // Only the top row whose own first leaf equals the tree's first leaf is selected. Here
            // that is A, because GetFirstLeafId(A) is B.
            if (GetFirstLeafId(Data.Id) == FristSelectMenuId)
            {
                Item.GetComponent<Toggle>().isOn = true;
                ShowSubMenu(Item);
            }
        }
        IsBuilding = false;
        MenuStart.Invoke(this);
    }

    protected override void Item_ValueChange(TreeViewItem Item)
    {
        // Toggle groups also report toggles turning off, so only the toggle that was turned on is
        // handled.
        if (!Item.GetComponent<Toggle>().isOn)
        {
            return;
        }
        // A top-level change rebuilds the sub list under IsBuilding, which picks the first leaf as
        // the selection. MenuClick then fires once for the new category.
        if (Item.transform.parent == MenuList)
        {
            IsBuilding = true;
            ShowSubMenu(Item);
            IsBuilding = false;
        }
        else
        {
            selectMenuId = Item.Data.Id;
        }
        MenuClick.Invoke(this);
    }

    /// <summary>
    ///     显示一级分类下的全部末级分类并选中第一个
    /// </summary>
    private void ShowSubMenu(TreeViewItem MenuItem)
    {
        GlobalClass.ClearList(SubMenuList);
        List<TreeViewData> Leaves = new List<TreeViewData>();
        GetLeaves(MenuItem.Data.Id, Leaves);
        // If the category has no children, GetLeaves finds nothing, so the selection stays the
        // category itself.
        selectMenuId = MenuItem.Data.Id;
        for (int i = 0; i < Leaves.Count; i++)
        {
            TreeViewItem Item = CreatItem(Leaves[i], SubMenuList);
            Item.GetComponent<Toggle>().group = SubMenuList.GetComponent<ToggleGroup>();
            if (i == 0)
            {
                Item.GetComponent<Toggle>().isOn = true;
                selectMenuId = Leaves[i].Id;
            }
        }
    }

    /// <summary>
    /// Depth first and in node order, only nodes without children are collected. For example,
    /// A→(B→(C), D) yields C, then D.
    /// </summary>
    private void GetLeaves(string Id, List<TreeViewData> Leaves)
    {
        foreach (TreeViewData Data in GetChildren(Id))
        {
            if (HaveChild(Data.Id))
            {
                GetLeaves(Data.Id, Leaves);
            }
            else
            {
                Leaves.Add(Data);
            }
        }
    }
}
