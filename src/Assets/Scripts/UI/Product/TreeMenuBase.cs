/*
 * Shared tree logic for both menus. LoadNodes replaces the flat node list, and the child,
 * has-child and first-leaf queries scan that list in order. CreatItem builds a row from the
 * TreeViewItem prefab. The row's toggle listener calls the subclass's Item_ValueChange, but only
 * when IsBuilding is false.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     树形菜单(MyTreeView)和导航菜单(NavigationMenu)的基类:
///     读取 tid/parentid/title 节点, 查找子节点和第一个末级节点, 创建菜单行(Resources/TreeViewItem, 名字是节点ID)
/// </summary>
public abstract class TreeMenuBase : MonoBehaviour
{
    /// <summary>
    ///     全部节点
    /// </summary>
    protected List<TreeViewData> Nodes = new List<TreeViewData>();

    /// <summary>
    ///     创建菜单时不响应开关变化
    /// </summary>
    protected bool IsBuilding;

    /// <summary>
    ///     行的开关发生变化
    /// </summary>
    protected abstract void Item_ValueChange(TreeViewItem Item);

    protected void LoadNodes(XmlNodeList MenuNodes)
    {
        Nodes.Clear();
        foreach (XmlNode node in MenuNodes)
        {
            // Each node needs tid, parentid and title attributes, or reading Value throws.
            Nodes.Add(new TreeViewData(node.Attributes["tid"].Value, node.Attributes["parentid"].Value, node.Attributes["title"].Value));
        }
    }

    protected List<TreeViewData> GetChildren(string ParentId)
    {
        // Each call scans every node and keeps the original order, which decides first-leaf and
        // display order.
        return Nodes.FindAll(Data => Data.ParentId == ParentId);
    }

    protected bool HaveChild(string Id)
    {
        return Nodes.Exists(Data => Data.ParentId == Id);
    }

    /// <summary>
    ///     按顺序找到的第一个末级节点, 没有子节点时是它自己
    /// </summary>
    protected string GetFirstLeafId(string Id)
    {
        List<TreeViewData> Children = GetChildren(Id);
        // For example, A→B→C along first children gives C, and a node with no children returns
        // itself.
        return Children.Count == 0 ? Id : GetFirstLeafId(Children[0].Id);
    }

    /// <summary>
    ///     创建一行放进列表
    /// </summary>
    protected TreeViewItem CreatItem(TreeViewData Data, RectTransform List)
    {
        GameObject obj = Instantiate(Resources.Load("TreeViewItem")) as GameObject;
        obj.name = Data.Id;
        obj.transform.Find("Label").GetComponent<Text>().text = Data.Title;
        obj.transform.SetParent(List, false);

        TreeViewItem Item = obj.GetComponent<TreeViewItem>();
        Item.Data = Data;
        // Computed from the loaded nodes, so LoadNodes must run before any row is created.
        Item.HaveChild = HaveChild(Data.Id);
        obj.transform.Find("Arrow").gameObject.SetActive(Item.HaveChild);
        obj.GetComponent<Toggle>().onValueChanged.AddListener(value =>
        {
            if (!IsBuilding)
            {
                // The captured Item lets each row report itself. Changes made while IsBuilding is
                // true are ignored.
                Item_ValueChange(Item);
            }
        });
        return Item;
    }
}
