/*
 * Presents a product picker: a static Show loads the "ProductViewerCanvas" prefab and gives it
 * either a table of product ids to leave out or a selection limit, plus a callback. After the
 * window slides in, the navigation menu is built from GlobalClass.ProductMenuNodes, and its start
 * and click events filter GlobalClass.ProductNodes by parentid into ProductData lists for the
 * SelectProductPage. Search filters the same nodes by a case-insensitive title match. AddProduct
 * passes the page's selected ids to the callback, then slides the window out and destroys it.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using System.Xml;
using UnityEngine.Events;
using System.Collections.Generic;
using DG.Tweening;
public class ProductViewer : MonoBehaviour {
    public SelectProductPage PList;
    public NavigationMenu Menu;
    public RectTransform Windows;
    /// <summary>
    /// Keys are product cid values; any node whose cid is a key is dropped from both menu listings
    /// and search results. It stays empty when the count overload of Show is used.
    /// </summary>
    Hashtable ToruleoutProductList = new Hashtable();
    /// <summary>
    /// Invoked only from AddProduct; closing through CloseWindows alone never calls it.
    /// </summary>
    UnityAction<ArrayList> CallBack;
    /// <summary>
    /// Each overload sets only one of the exclusions or SelectCount, so the other keeps its
    /// default. The fields are assigned right after Instantiate, before Start runs, so IStart
    /// already sees them.
    /// </summary>
    public static void Show(Hashtable ToruleoutProduct,UnityAction<ArrayList> callback)
    {
        GameObject Canvas = Instantiate(Resources.Load("ProductViewerCanvas")) as GameObject;
        Canvas.GetComponent<ProductViewer>().ToruleoutProductList = ToruleoutProduct;
        Canvas.GetComponent<ProductViewer>().CallBack = callback;
    }
    public static void Show(int SelectCount, UnityAction<ArrayList> callback)
    {
        GameObject Canvas = Instantiate(Resources.Load("ProductViewerCanvas")) as GameObject;
        Canvas.GetComponent<ProductViewer>().PList.SelectCount = SelectCount;
        Canvas.GetComponent<ProductViewer>().CallBack = callback;
    }
    void Start()
    {
        StartCoroutine(IStart());
    }
    IEnumerator IStart()
    {
        yield return null;
        Windows.DOAnchorPosY(0, 0.3f).OnComplete(() =>
        {
            // The menu is built only once the slide-in tween completes; "6" is passed as it
            // stands.
            Menu.Initialize(GlobalClass.ProductMenuNodes, "6");
        });
    }
    public void MenuStart(NavigationMenu navigation)
    {
        // The first load uses FristSelectMenuId, while later clicks use SelectMenuId.
        StartCoroutine(GetProduct(navigation.FristSelectMenuId));
    }
    public void MenuClick(NavigationMenu navigation)
    {
        StartCoroutine(GetProduct(navigation.SelectMenuId));
    }

    IEnumerator GetProduct(string parentid)
    {
        ArrayList products = new ArrayList();
        foreach (XmlNode node in GlobalClass.ProductNodes)
        {
            // Each product node must carry parentid, cid, title and src attributes; if one is
            // missing, the indexer yields null and the .Value access throws.
            if (node.Attributes["parentid"].Value == parentid && !ToruleoutProductList.Contains(node.Attributes["cid"].Value))
            {
                ProductData temp = new ProductData(node.Attributes["cid"].Value, node.Attributes["title"].Value, "file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value),string.Empty);
                products.Add(temp);
            }
        }
        // The list goes to the page even when empty, unlike search, and the notice follows a frame
        // later.
        PList.SetItems(products);
        yield return null;
        if (products.Count == 0)
        {
            UguiMessageBox.Show("提示", "该系列暂无产品", UguiMessageButtonStyle.Ok);
        }
    }
    //产品搜索
    public void SelectProduct(InputField SelectText)
    {
        // An empty search box starts no search.
        if (SelectText.text != string.Empty)
        {
            StartCoroutine(GetSelectProduct(SelectText.text));
        }
    }

    IEnumerator GetSelectProduct(string SelectText)
    {
        yield return null;
        ArrayList products = new ArrayList();
        foreach (XmlNode node in GlobalClass.ProductNodes)
        {
            // Both sides are upper-cased, so "ab" matches a title "XAB1".
            if (node.Attributes["title"].Value.ToUpper().Contains(SelectText.ToUpper()) && !ToruleoutProductList.Contains(node.Attributes["cid"].Value))
            {
                ProductData temp = new ProductData(node.Attributes["cid"].Value, node.Attributes["title"].Value, "file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value),string.Empty);
                products.Add(temp);
            }
        }
        // When nothing matches, the current page is left as it was and only the message is shown.
        if (products.Count == 0)
        {
            UguiMessageBox.Show("提示", "没有搜索到符合条件的产品！", UguiMessageButtonStyle.Ok);
        }
        else
        {
            PList.SetItems(products);
        }
        Resources.UnloadUnusedAssets();
    }
    public void AddProduct()
    {
        if (PList.SelectProduts.Count > 0)
        {
            ArrayList SelectArry = new ArrayList();
            foreach (DictionaryEntry DE in PList.SelectProduts)
            {
                // SelectProduts keys are the toggle names, which are product ids. The order
                // follows Hashtable enumeration, not the order of selection.
                SelectArry.Add(DE.Key);
            }
            if (CallBack != null)
            {
                CallBack(SelectArry);
            }
            // The window closes whether or not a callback was supplied.
            CloseWindows();
        }
        else
        {
            UguiMessageBox.Show("提示", "请选择要添加的产品");
        }
    }
    public void CloseWindows()
    {
        // Slides up to y 700 over 0.3 s, then destroys the whole canvas.
        Windows.DOAnchorPosY(700, 0.3f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
}
