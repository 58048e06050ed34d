/*
 * Pages an ArrayList across a fixed set of rows cloned from ItemBase. SetItems and ClearItems
 * build the rows once, reset to page zero and redraw. Each redraw clears every row before handing
 * the page's slice to the subclass. NextPage and ProPage have the subclass animate List and move
 * PageIndex only in the completion callback; IsAnimation blocks further flips meanwhile.
 * ColliderGamgObject turns on when a redraw or flip starts and is turned off by the default
 * SetPageOrItems, so an override must hide it itself.
 */
using UnityEngine;
using System.Collections;

/// <summary>
///     分页列表的基类: Items 存全部数据, List 里有 pageItems 个行对象, 上一页下一页带动画.
///     子类负责行的显示(SetPageOrItems 或 SetItem), 清空(ClearItem)和翻页动画.
/// </summary>
public abstract class PageListBase : MonoBehaviour
{
    public delegate void ChangePageAmimationOnCompleteEvent();

    /// <summary>
    ///     行对象的容器
    /// </summary>
    public RectTransform List;
    /// <summary>
    ///     行对象的模板
    /// </summary>
    public GameObject ItemBase;
    /// <summary>
    ///     翻页动画时间
    /// </summary>
    public float AnimSpeed = 0.3f;
    /// <summary>
    ///     每页的行数
    /// </summary>
    public int pageItems = 8;
    /// <summary>
    ///     加载或翻页时挡住输入
    /// </summary>
    public GameObject ColliderGamgObject;

    [System.NonSerialized]
    public GameObject[] GameObjectItems;
    [System.NonSerialized]
    public ArrayList Items = new ArrayList();

    /// <summary>
    ///     当前页(从0开始)
    /// </summary>
    private int PageIndex;
    private Vector3 ListPosition;
    private bool IsAnimation;

    #region 子类实现
    /// <summary>
    ///     按屏幕调整每页行数
    /// </summary>
    public virtual void AdaptiveScreen() { }

    public abstract void ClearItem(GameObject Item);

    public abstract void NextPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete);

    public abstract void ProPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete);

    /// <summary>
    ///     显示一页的数据, 默认逐行调用 SetItem
    /// </summary>
    public virtual void SetPageOrItems(ArrayList PageData)
    {
        for (int i = 0; i < PageData.Count; i++)
        {
            SetItem(GameObjectItems[i], PageData[i]);
        }
        if (ColliderGamgObject != null)
        {
            ColliderGamgObject.SetActive(false);
        }
    }

    public virtual void SetItem(GameObject Item, object ItemData) { }

    /// <summary>
    ///     这一页唯一的行被删除
    /// </summary>
    public virtual void DeleteFirstItem(GameObject Item)
    {
        ClearItem(Item);
    }

    /// <summary>
    ///     删除后从第index行起依次后移, ItemsIndex是第index行现在的数据
    /// </summary>
    public virtual void DeleteUpdateItems(int index, int ItemsIndex)
    {
        // The default ignores both arguments and redraws the current page, which moves the later
        // rows up by one.
        SetPage();
    }
    #endregion

    #region 数据
    /// <summary>
    ///     创建行对象
    /// </summary>
    private void CreatItems()
    {
        // Rows are built only on the first call and reused afterwards, so pageItems is fixed from
        // then on. AdaptiveScreen runs before the array is sized because it may change pageItems.
        if (GameObjectItems != null)
        {
            return;
        }
        AdaptiveScreen();
        // The start position is stored so every redraw can put List back after a flip animation
        // has moved it.
        ListPosition = List.localPosition;
        GameObjectItems = new GameObject[pageItems];
        for (int i = 0; i < pageItems; i++)
        {
            GameObjectItems[i] = Instantiate(ItemBase) as GameObject;
            GameObjectItems[i].transform.SetParent(List, false);
            ClearItem(GameObjectItems[i]);
        }
    }

    public void SetItems(ArrayList Data)
    {
        CreatItems();
        Items = Data;
        PageIndex = 0;
        SetPage();
    }

    public void ClearItems()
    {
        CreatItems();
        Items = new ArrayList();
        PageIndex = 0;
        SetPage();
    }

    /// <summary>
    ///     显示当前页
    /// </summary>
    private void SetPage()
    {
        List.localPosition = ListPosition;
        for (int i = 0; i < pageItems; i++)
        {
            ClearItem(GameObjectItems[i]);
        }
        int Start = PageIndex * pageItems;
        // Example: with 20 items and 8 per page, page 2 starts at 16 and takes min(8, 4) = 4
        // items. An empty list on page 0 gives an empty slice.
        ArrayList PageData = Items.GetRange(Start, Mathf.Min(pageItems, Items.Count - Start));
        if (ColliderGamgObject != null)
        {
            ColliderGamgObject.SetActive(true);
        }
        SetPageOrItems(PageData);
    }

    /// <summary>
    ///     行对象对应的数据索引
    /// </summary>
    public int GetIndexInItems(GameObject Item)
    {
        // Row position plus the page offset: the third row on page 1 with 8 per page is item 1*8 +
        // 2 = 10.
        return PageIndex * pageItems + System.Array.IndexOf(GameObjectItems, Item);
    }

    /// <summary>
    ///     删除一行和它的数据, 后面的行顺延
    /// </summary>
    public void DeleteItem(GameObject Item)
    {
        int index = System.Array.IndexOf(GameObjectItems, Item);
        int ItemsIndex = GetIndexInItems(Item);
        Items.RemoveAt(ItemsIndex);
        // This branch is taken when the deleted row was the only one left on its page. The row is
        // cleared and, if this is not page 0, the view steps back a page. Example: with 9 items
        // and 8 per page, deleting item 8 on page 1 leaves 8 items, so page 0 is shown.
        if (index == 0 && ItemsIndex >= Items.Count)
        {
            DeleteFirstItem(Item);
            if (PageIndex > 0)
            {
                PageIndex--;
                SetPage();
            }
        }
        else
        {
            DeleteUpdateItems(index, ItemsIndex);
        }
    }
    #endregion

    #region 翻页
    public void NextPage()
    {
        // Stops on the last page. Example: with 16 items and 8 per page, page 1 gives (1+1)*8 =
        // 16, which is >= 16.
        if (IsAnimation || (PageIndex + 1) * pageItems >= Items.Count)
        {
            return;
        }
        ChangePage(1);
        NextPageAnimation(List, ChangePageComplete);
    }

    public void ProPage()
    {
        if (IsAnimation || PageIndex == 0)
        {
            return;
        }
        ChangePage(-1);
        ProPageAnimation(List, ChangePageComplete);
    }

    private int PageStep;

    private void ChangePage(int Step)
    {
        // PageStep holds the direction until ChangePageComplete applies it, so PageIndex stays on
        // the old page during the animation.
        IsAnimation = true;
        PageStep = Step;
        if (ColliderGamgObject != null)
        {
            ColliderGamgObject.SetActive(true);
        }
    }

    private void ChangePageComplete()
    {
        PageIndex += PageStep;
        IsAnimation = false;
        SetPage();
    }
    #endregion
}
