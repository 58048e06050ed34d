/*
 * A page of product toggles built on PageListBase. SetPageOrItems starts a coroutine that loads
 * each product image over WWW one at a time and fills the pooled GameObjectItems in order, naming
 * each item after its product id. The selection lives in SelectProduts, keyed by item name, so it
 * outlasts page changes and is reapplied when items are refilled. Select_Click keeps the selection
 * within SelectCount, where -1 means no limit. ClearItem resets a pooled item, and the page-change
 * animations slide List sideways by 800 units before calling back.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
public class SelectProductPage : PageListBase
{
    public Text SelectCountText;
    /// <summary>
    /// -1 means unlimited; any other value is the most products that may be selected.
    /// </summary>
    public int SelectCount = -1;
    /// <summary>
    /// Keys are product ids and values are null; ProductViewer.AddProduct reads the keys.
    /// </summary>
    public Hashtable SelectProduts = new Hashtable();
    /// <summary>
    /// True while SetProduct fills items. Setting a Toggle's isOn from code fires its value-changed
    /// event, and this flag keeps Select_Click from changing SelectProduts during that time.
    /// </summary>
    private bool IsLoadPage;

    public override void ClearItem(GameObject Item)
    {
        Item.SetActive(false);
        // Restores the neutral name so a stale product id cannot match a selection.
        Item.name = "ProductBase";
        Item.transform.FindChild("ProductImage").GetComponent<Image>().sprite = null;
        Item.transform.FindChild("ProductName").GetComponent<Text>().text = string.Empty;
        Item.GetComponent<Toggle>().isOn = false;
    }
    public override void NextPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        // Next page slides List to x -800, previous page to +800; Complete runs after 0.3 s.
        List.GetComponent<RectTransform>().DOLocalMoveX(-800, 0.3f).OnComplete(() =>
        {
            Complete();
        });
    }
    public override void ProPageAnimation(Transform transform, ChangePageAmimationOnCompleteEvent Complete)
    {
        List.GetComponent<RectTransform>().DOLocalMoveX(800, 0.3f).OnComplete(() =>
        {
            Complete();
        });
    }
    public override void SetPageOrItems(ArrayList Items)
    {
        StartCoroutine(SetProduct(Items));
    }

    IEnumerator SetProduct(ArrayList templist)
    {
        IsLoadPage = true;
        yield return null;
        WWW LoadTexture = null;
        // pindex advances only for images that loaded without error, so failures leave no gaps.
        // For example, if item 1 of 0, 1, 2 fails, slots 0 and 1 are filled. GameObjectItems needs
        // at least as many entries as successful loads.
        int pindex = 0;
        for (int i = 0; i < templist.Count; i++)
        {
            ProductData temp = (ProductData)templist[i];
            LoadTexture = new WWW(temp.Product_Path);
            // Waits for the download to finish before starting the next one.
            yield return LoadTexture;
            //如果无错误
            if (string.IsNullOrEmpty(LoadTexture.error))
            {
                //设置开关值
                if (SelectProduts.Contains(temp.Product_ID))
                {
                    GameObjectItems[pindex].transform.GetComponent<Toggle>().isOn = true;
                }
                else
                {
                    GameObjectItems[pindex].transform.GetComponent<Toggle>().isOn = false;
                }
                // The sprite is scaled to 168 x 168 by ImageTool, with the flags passed as they
                // stand.
                GameObjectItems[pindex].transform.FindChild("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 168, 168, true, true, false);
                GameObjectItems[pindex].name = temp.Product_ID;
                GameObjectItems[pindex].transform.FindChild("ProductName").GetComponent<Text>().text = "编号：" + temp.Product_Name;
                GameObjectItems[pindex].SetActive(true);
                pindex++;
            }
        }
        LoadTexture = null;
        // Deactivated only after every image in the list has been handled.
        ColliderGamgObject.SetActive(false);
        Resources.UnloadUnusedAssets();
        IsLoadPage = false;
    }
    public void Select_Click(Toggle Tog)
    {
        if (IsLoadPage)
        {
            return;
        }
        if (Tog.isOn)
        {
            // A product already in the table is not added twice.
            if (!SelectProduts.Contains(Tog.name))
            {
                //判断最大的值是否大于-1，如果等于-1，表示产品选择不限制数量
                if (SelectCount == -1)
                {
                    SelectProduts.Add(Tog.name, null);
                }
                //否则可选数量小于最大数量就可以加入到列表中                    
                else if (SelectProduts.Count < SelectCount)
                {

                    SelectProduts.Add(Tog.name, null);
                }
                //否则就是选着值已达最大值则取消本次设置
                else
                {
                    Tog.isOn = false;
                    UguiNoticeBox.Show("最多可选择" + SelectCount + "款产品");
                }
            }
        }
        else
        {
            //如果已经包含了，则去掉
            if (SelectProduts.Contains(Tog.name))
            {
                SelectProduts.Remove(Tog.name);
            }
        }
        // Refreshed on every call, even when the selection did not change.
        SelectCountText.text = "已选" + SelectProduts.Count + "款产品";
    }
    public void AllSelect()
    {
        for (int a = 0; a < List.childCount; a++)
        {
            // With SelectCount -1 the count never equals it, so every active item is switched on.
            // Otherwise this check relies on each isOn change reaching Select_Click and growing
            // the table.
            if (SelectProduts.Count == SelectCount)
            {
                break;
            }
            if (List.GetChild(a).gameObject.activeSelf)
            {
                if (!List.GetChild(a).GetComponent<Toggle>().isOn)
                {
                    List.GetChild(a).GetComponent<Toggle>().isOn = true;
                }
            }
        }
    }
    public void AllCancel()
    {
        for (int i = 0; i < List.childCount; i++)
        {
            // Only active children are touched, so hidden pooled items keep their state.
            if (List.GetChild(i).gameObject.activeSelf)
            {
                if (List.GetChild(i).GetComponent<Toggle>().isOn)
                {
                    List.GetChild(i).GetComponent<Toggle>().isOn = false;
                }
            }
        }
    }
}
