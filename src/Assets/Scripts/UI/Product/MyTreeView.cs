/*
 * A collapsible tree menu in a single list. Start reads the menu text, and Initialize creates
 * every row depth-first so that children follow their parent. It opens the ancestors of the first
 * leaf, selects that leaf, and hides rows whose ancestors are closed. A parent row's toggle acts
 * as its expand state, and only leaf rows share the ToggleGroup. IsBuilding keeps the code-driven
 * changes from reaching Item_ValueChange, so MenuStart fires once after building and MenuClick
 * fires on each user click.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
///     Tree菜单: 由 tid/parentid/title 节点(Initialize)或菜单文本(MenuText)创建, 子节点的行排在父节点后面.
///     点有子节点的行展开或收起, 点末级的行选中它; 第一次创建时自动选中第一个末级节点(MenuStart), 之后每次点击都通知(MenuClick)
/// </summary>
public class MyTreeView : TreeMenuBase
{
    [System.Serializable]
    public class TreeViewEvent : UnityEvent<MyTreeView> { }

    /// <summary>
    ///     行的容器, 带 ToggleGroup(末级的行互斥)
    /// </summary>
    public RectTransform List;

    /// <summary>
    ///     默认的菜单文本(Resources路径), 没有设置 MenuText 时在 Start 里使用
    /// </summary>
    public string MenuResource;

    public TreeViewEvent MenuStart = new TreeViewEvent();

    public TreeViewEvent MenuClick = new TreeViewEvent();

    /// <summary>
    /// Menu text given through MenuText, or loaded from MenuResource in Start.
    /// </summary>
    private TextAsset Menu;

    /// <summary>
    /// Rows keyed by node id. Parent lookups depend on this map.
    /// </summary>
    private Dictionary<string, TreeViewItem> Items = new Dictionary<string, TreeViewItem>();

    private string fristSelectItemId;

    private TreeViewItem selectItem;

    /// <summary>
    ///     第一次创建时选中的节点ID
    /// </summary>
    public string FristSelectItemId { get { return fristSelectItemId; } }

    /// <summary>
    ///     最后点击的行(有子节点的行也算), 还没有选中时为null
    /// </summary>
    public TreeViewItem SelectItem { get { return selectItem; } }

    /// <summary>
    ///     菜单文本: &lt;note root="根节点ID"&gt;&lt;xml tid="" parentid="" title=""/&gt;...&lt;/note&gt;, 在 Start 里创建
    /// </summary>
    public TextAsset MenuText
    {
        set { Menu = value; }
    }

    void Start()
    {
        // MenuResource is used only when MenuText was not set before Start.
        if (Menu == null && !string.IsNullOrEmpty(MenuResource))
        {
            Menu = Resources.Load(MenuResource) as TextAsset;
        }
        if (Menu != null)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(Menu.text);
            XmlNode Node = document.SelectSingleNode("note");
            // The text must have a "note" root element with a "root" attribute.
            Initialize(Node.ChildNodes, Node.Attributes["root"].Value);
        }
    }

    /// <summary>
    ///     创建rootId下的全部节点, 展开并选中第一个末级节点
    /// </summary>
    public void Initialize(XmlNodeList MenuNodes, string rootId)
    {
        IsBuilding = true;
        GlobalClass.ClearList(List);
        Items.Clear();
        // Clearing the selection means that, when no leaf row exists, SelectItem stays null.
        selectItem = null;
        LoadNodes(MenuNodes);
        CreatItems(rootId);

        fristSelectItemId = GetFirstLeafId(rootId);
        TreeViewItem First;
        // If the root has no children, the first leaf is the root id itself, which has no row, so
        // nothing is selected.
        if (Items.TryGetValue(FristSelectItemId, out First))
        {
            for (TreeViewItem Parent = GetParent(First); Parent != null; Parent = GetParent(Parent))
            {
                // Every ancestor is opened so that the selected leaf is visible after
                // RefreshItems.
                Parent.GetComponent<Toggle>().isOn = true;
            }
            First.GetComponent<Toggle>().isOn = true;
            selectItem = First;
        }
        // This runs while IsBuilding is still true, and the visibility pass does not depend on it.
        RefreshItems();
        IsBuilding = false;
        MenuStart.Invoke(this);
    }

    /// <summary>
    ///     按顺序创建子节点的行, 每行后面跟着它的子节点
    /// </summary>
    private void CreatItems(string ParentId)
    {
        // Recursing right after each row gives list order A, A1, A2, B for A→(A1, A2) followed by
        // B.
        foreach (TreeViewData Data in GetChildren(ParentId))
        {
            TreeViewItem Item = CreatItem(Data, List);
            if (!Item.HaveChild)
            {
                // Only leaves join the group. Parent toggles stay independent because they track
                // open or closed.
                Item.GetComponent<Toggle>().group = List.GetComponent<ToggleGroup>();
            }
            Items[Data.Id] = Item;
            CreatItems(Data.Id);
        }
    }

    protected override void Item_ValueChange(TreeViewItem Item)
    {
        if (Item.HaveChild)
        {
            // Clicking a parent also makes it SelectItem and fires MenuClick.
            RefreshItems();                                         // 展开或收起
        }
        else
        {
            // A leaf turning off only reports the change and is not handled further.
            if (!Item.GetComponent<Toggle>().isOn)
            {
                return;
            }
            foreach (TreeViewItem Other in Items.Values)            // 收起的行不在开关组里, 其他末级行都取消选中
            {
                if (Other != Item && !Other.HaveChild)
                {
                    Other.GetComponent<Toggle>().isOn = false;
                }
            }
        }
        selectItem = Item;
        MenuClick.Invoke(this);
    }

    /// <summary>
    ///     只显示上级都展开了的行
    /// </summary>
    private void RefreshItems()
    {
        foreach (TreeViewItem Item in Items.Values)
        {
            bool Show = true;
            for (TreeViewItem Parent = GetParent(Item); Parent != null; Parent = GetParent(Parent))
            {
                // For example, a leaf under B under A shows only while both A and B are on.
                Show &= Parent.GetComponent<Toggle>().isOn;
            }
            Item.gameObject.SetActive(Show);
        }
    }

    private TreeViewItem GetParent(TreeViewItem Item)
    {
        TreeViewItem Parent;
        // Top-level rows have the root id as parent, which is not in Items, so this returns null
        // and ends the ancestor walks.
        Items.TryGetValue(Item.Data.ParentId, out Parent);
        return Parent;
    }
}
