/*
 * Pager view for the product list. AdaptiveScreen sizes the grid to the screen and sets how many
 * items fit on a page. SetPageOrItems fills those pooled items one per frame, naming each object
 * after its product ID. Clicks are passed on through Item_Click to Product, which reads that name
 * as the ID. The favourite button on an item sends the same ID to the server.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.Events;
using System.Security.Cryptography;
using UnityEngine.EventSystems;

public class ProductPage : PageListBase
{

    public delegate void ItemClickEventHandler(Button Btn);                 // 产品控制器点击后触发事件

    public event ItemClickEventHandler Item_Click;                          // 定义产品控制器点击后触发事件

    /// <summary>
    /// Upper bound for the vertical gap between rows, so tall screens do not spread the rows too
    /// far apart.
    /// </summary>
    public float MaxSpacingY = 40;          // 产品控制器之前最大间隔距离


    //************************************************************************
    //自适应屏幕
    //***********************************************************************
    public override void AdaptiveScreen()
    {
        GridLayoutGroup ListGrid = List.GetComponent<GridLayoutGroup>();                   // 获取产品列表显示内容面板
        // Height left for the grid once both canvas offsets and a 60-unit bottom margin are
        // removed.
        float ListHeight = UICanvesScaler.GetScaleHeight()                                 //整个屏幕高度
                          - Mathf.Abs(GetComponent<RectTransform>().offsetMax.y)           //减去产品菜单在画布上截取最大剪切面高度
                          - Mathf.Abs(GetComponent<RectTransform>().offsetMin.y)           //减去产品菜单在画布上截取最小剪切面高度
                          - 60;                                                            //减去产品菜单面板距离底部预留空间
        if (ListHeight < ListGrid.cellSize.y)
        {
            ListHeight = ListGrid.cellSize.y;                         // 如果剩余空间不足一个Grid cell高度则显示一个空间的高度
        }
        // Worked case: 1080 high with offsets 100 and 80 leaves 840; cells 200 high give
        // FloorToInt(4.2) = 4 rows.
        int Rows = Mathf.FloorToInt(ListHeight / ListGrid.cellSize.y);  // 可显示的产品菜单行数
        float Spacing = 0;
        if (Rows > 1)
        {
            // The leftover height is shared among the gaps: 840 - 4*200 - 10 - 10 = 20 spread over
            // 3 gaps is about 6.67. With a single row the gap stays 0.
            Spacing = (ListHeight - Rows * ListGrid.cellSize.y - ListGrid.padding.top - ListGrid.padding.bottom) / (Rows - 1); // 预留空间平均分配到列表上得到行间隔
        }
        if (Spacing > MaxSpacingY)              // 如果行距过大会导致显示不美观则做限制
        {
            Spacing = MaxSpacingY;
        }
        ListGrid.spacing = new Vector2(ListGrid.spacing.x, Spacing);            // 将计算后的参数赋予Grid固定不变的间距用于显示在屏幕不同分辨率下的显示效果保持统一
        // Five columns are fixed, so 4 rows give 20 items per page.
        pageItems = Rows * 5;                                                   // 计算出可显示的产品菜单数量(菜单列数固定5)
        // The panel is sized to exactly five columns and Rows rows, with padding and spacing, so
        // the grid stays centred.
        float Width = ListGrid.cellSize.x * 5 + ListGrid.spacing.x * 4          // 根据显示情况设置显示面板的长宽用于保持整体显示居中
              + ListGrid.padding.left + ListGrid.padding.right;
        float Height = ListGrid.cellSize.y * Rows + ListGrid.spacing.y * (Rows - 1)
                        + ListGrid.padding.top + ListGrid.padding.bottom;
        List.sizeDelta = new Vector2(Width, Height);
    }

    /// <summary>
    /// 清理产品菜单
    /// </summary>
    /// <param name="Item"></param>
    public override void ClearItem(GameObject Item)
    {
        Item.SetActive(false);                                                    // 隐藏当前产品菜单控制器
        // Resets the name too, since item names hold product IDs that clicks and favourites read
        // back.
        Item.name ="object";                                                        // 将产品菜单控制器名称初始化
        Item.transform.FindChild("ProductName").GetComponent<Text>().text = string.Empty;        // 将产品菜单控制器标签文本清空
        Item.transform.FindChild("ProductImage").GetComponent<Image>().sprite =null;             // 将产品菜单控制器显示图片清空
    }

    /// <summary>
    /// 开启向右翻页动画（本方案产品分页列表向右点击上一页表示向右滑动产品菜单所以名称为NextPage）
    /// </summary>
    /// <param name="transform"></param>
    public override void NextPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        // Slides the list 1000 units left, then calls Complete so the page change can finish after
        // the motion.
        List.GetComponent<RectTransform>().DOLocalMoveX(-1000, AnimSpeed).OnComplete(() =>
        {
            Complete();
        });
    }

    /// <summary>
    /// 开启向左翻页动画（本方案产品分页列表向左点击上一页表示向左滑动产品菜单所以名称为PrePage）
    /// </summary>
    /// <param name="transform"></param>
    public override void ProPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        List.GetComponent<RectTransform>().DOLocalMoveX(1000, AnimSpeed).OnComplete(() =>
        {
            Complete();
        });
    }

    /// <summary>
    /// 通过传入产品数据显示产品菜单内容
    /// </summary>
    /// <param name="Items"></param>
    public override void SetPageOrItems(ArrayList Items)
    {
        // Both calls use the method name, because a string-started coroutine can only be stopped
        // by name; an earlier fill still running is stopped before the new one starts.
        StopCoroutine("ISetProduct");
        StartCoroutine("ISetProduct", Items);
    }

    /// <summary>
    /// 填充产品菜单内容
    /// </summary>
    private IEnumerator ISetProduct(ArrayList Items)
    {
        // Items is indexed against GameObjectItems, so each entry needs a pooled object at the
        // same index.
        for (int i = 0; i < Items.Count; i++)
        {
            ProductData temp = (ProductData)Items[i];
            GameObjectItems[i].transform.FindChild("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritByPath(temp.Product_Path, true);
            // The favourite area is hidden for offline logins (Loginway "0") and the free role
            // "5".
            if (UserDataHelper.Loginway == "0" || UserDataHelper.Role == "5")                   // 如果是免费用户或离线状态隐藏收藏区域
            {
                GameObjectItems[i].transform.FindChild("Collection").gameObject.SetActive(false);
            }
            else
            {
                GameObjectItems[i].transform.FindChild("Collection").gameObject.SetActive(true);
            }
            // The object name becomes the product ID; Product_Click and Collection_Click both read
            // it back from here.
            GameObjectItems[i].name = temp.Product_ID;
            GameObjectItems[i].transform.FindChild("ProductName").GetComponent<Text>().text = "编号：" + temp.Product_Name;
            GameObjectItems[i].SetActive(true);
            // One item per frame, so loading many images does not freeze a single frame.
            yield return null;
        }
        if (ColliderGamgObject != null)
        {
            ColliderGamgObject.SetActive(false);                        // 加载完后关闭动画阻截面板
        }
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// 产品菜单点击后动作（点击后弹出详细面板交由Product类处理）
    /// </summary>
    /// <param name="Btn"></param>
    public void ItemClick(Button Btn)
    {
        if (Item_Click != null)
        {
            Item_Click(Btn);
        }
    }


    /// <summary>
    /// 收藏按钮点击
    /// </summary>
    /// <param name="Item"></param>
    public void Collection_Click(GameObject Item)
    {
        // Sends a pointer-exit to the item first, which clears its hover state before the request
        // begins.
        ExecuteEvents.Execute(Item, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
        string pid = Item.name;
        UpdateCollection(pid);
    }
    /// <summary>
    /// 更新收藏
    /// </summary>
    /// <param name="Pid"></param>
    private void UpdateCollection(string Pid)
    {
        WWWForm re = new WWWForm();
        re.AddField("a", "Add_Userfavorite");
        re.AddField("proid", Pid);
        re.AddField("username", UserDataHelper.User_Name);
        re.AddField("brandid", UserDataHelper.Brand);

        WWW result = new WWW(GlobalClass.NetworkApi, re);

        UguiWaitingBox.Show("添加到收藏...", result, (WWW WWWResult) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                // The reply is "status*text": "1" shows a success notice, "-1" shows the server's
                // text after the '*', and any other status shows nothing.
                string[] State = WWWResult.text.Split('*');
                switch (State[0])
                {
                    case "1":
                        UguiNoticeBox.Show("收藏成功");
                        break;
                    case "-1":
                        UguiNoticeBox.Show(State[1]);
                        break;
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "添加失败，请检查网络连接");
            }
        });
    }

}
