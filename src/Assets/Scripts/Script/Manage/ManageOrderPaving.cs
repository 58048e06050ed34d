/*
 * Builds a list of paving cards from an XML file fetched by URL, where each child of the root
 * "note" element gives an object name, a paving name, a paving number and a '$'-separated list of
 * product ids. LoadPaving clears the list and starts the download behind a waiting box. The
 * callback parses the XML into an ordered dictionary, and the SetProducts coroutine then creates a
 * PavingBase card per entry, filling it with PackageBase rows matched against
 * GlobalClass.ProductNodes by cid. Whether the download fails or the cards finish, the order
 * window is hidden, the package window shown and the waiting box closed; BackOrderWindows reverses
 * that switch.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Xml;
using DG.Tweening;
using System.Collections.Generic;

public class ManageOrderPaving : MonoBehaviour
{

    /// <summary>
    /// Panel made visible once the paving cards are built or the download has failed, and hidden
    /// again by BackOrderWindows.
    /// </summary>
    public GameObject PackageWindows;

    /// <summary>
    /// Panel hidden at the same moments PackageWindows is shown, and shown again on going back.
    /// </summary>
    public GameObject OrderWindows;

    /// <summary>
    /// Container that receives one PavingBase card per paving entry; it is emptied before each load
    /// and when going back.
    /// </summary>
    public RectTransform PavingList;

    //加载铺贴信息
    public void LoadPaving(string url)
    {
        CreatPavingInformation(url);
    }

    //内嵌铺贴信息创建
    void CreatPavingInformation(string xmlpath)
    {
        // Old cards are removed and the list is scrolled back to zero, so a new load never shows
        // leftover cards or a stale scroll offset.
        ClearList(PavingList);
        PavingList.anchoredPosition = new Vector2(0, 0);
        WWW WWWResult = new WWW(xmlpath);
        // The callback runs when the download ends; on success the waiting box stays open until
        // SetProducts closes it after the last card.
        UguiWaitingBox.Show("信息加载中...", WWWResult, (WWW) =>
        {
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external entities or DTDs referenced by the downloaded XML are
                // not fetched.
                doc.XmlResolver = null;
                doc.LoadXml(WWWResult.text);
                // Every child must carry productnames, objectname, pavingname and pavingnum
                // attributes; a missing attribute makes the lookup throw inside the callback.
                XmlNodeList nodeList = doc.SelectSingleNode("note").ChildNodes;
                // OrderedDictionary keeps the XML order for the cards and is keyed by objectname,
                // so a repeated objectname makes Add throw.
                System.Collections.Specialized.OrderedDictionary paving = new System.Collections.Specialized.OrderedDictionary();
                foreach (XmlNode node in nodeList)
                {
                    ArrayList productNames = new ArrayList();
                    // Splitting "A01$B02" gives two names; an empty attribute still gives one
                    // empty name, which matches no product and leads to the "removed" message on
                    // that card.
                    for (int i = 0; i < node.Attributes["productnames"].Value.Split('$').Length; i++)
                    {
                        productNames.Add(node.Attributes["productnames"].Value.Split('$')[i]);
                    }
                    paving.Add(node.Attributes["objectname"].Value, new ModePavingInformation(node.Attributes["pavingname"].Value, node.Attributes["pavingnum"].Value,
                        productNames));
                }
                // Cards are built in a coroutine because each product image is awaited before the
                // next row is added.
                StartCoroutine(SetProducts(paving));
            }
            else
            {
                // A failed download still switches windows, so the user lands on an empty package
                // window instead of waiting forever.
                Resources.UnloadUnusedAssets();
                OrderWindows.SetActive(false);
                PackageWindows.SetActive(true);
                UguiWaitingBox.Close();
            }
        });
    }

    /// <summary>
    /// Walks the entries in dictionary order; it yields once per matched product image and once
    /// more after each row is attached, so rows appear one at a time.
    /// </summary>
    IEnumerator SetProducts(System.Collections.Specialized.OrderedDictionary PavingModes)
    {
        foreach (DictionaryEntry temp in PavingModes)
        {
            ModePavingInformation paving = (ModePavingInformation)temp.Value;
            if (paving.ProductNames.Count > 0)
            {
                GameObject pav = Instantiate(Resources.Load("Manage/PavingBase")) as GameObject;
                pav.transform.SetParent(PavingList, false);
                // The card is named by its paving number, which is also shown uppercased under the
                // paving name.
                pav.name = paving.PavingNum;
                pav.transform.localScale = new Vector3(1, 1, 1);
                pav.transform.FindChild("PavingText").GetComponent<Text>().text = paving.PavingName + "\n" + paving.PavingNum.ToUpper();
                // The paving name chooses the image folder and the file is "<pavingnum>.jpg"; a
                // name that matches no case leaves the prefab's image unchanged.
                switch (paving.PavingName)
                {
                    case "常规铺贴":
                        pav.transform.FindChild("PavingImage").GetComponent<RawImage>().texture = ImageTool.LoadTexture2DByPath(GlobalClass.GetConventionImage_Path() + "/" + paving.PavingNum + ".jpg", true)
                            ;
                        break;
                    case "组合铺贴":
                        pav.transform.FindChild("PavingImage").GetComponent<RawImage>().texture = ImageTool.LoadTexture2DByPath(GlobalClass.GetHuapianImage_Path() + "/" + paving.PavingNum + ".jpg", true)
                           ;
                        break;
                    case "不规则铺贴":
                        pav.transform.FindChild("PavingImage").GetComponent<RawImage>().texture = ImageTool.LoadTexture2DByPath(GlobalClass.GetIrregularImage_Path() + "/" + paving.PavingNum + ".jpg", true)
                            ;
                        break;
                    case "拼花":
                        pav.transform.FindChild("PavingImage").GetComponent<RawImage>().texture = ImageTool.LoadTexture2DByPath(GlobalClass.GetPinhuaImage_Path() + "/" + paving.PavingNum + ".jpg", true)
                           ;
                        break;
                }
                for (int i = 0; i < paving.ProductNames.Count; i++)
                {
                    WWW LoadTexture = null;
                    // Ids are compared case-insensitively against the cid of every product node;
                    // every match adds a row, so two nodes sharing a cid give two rows.
                    foreach (XmlNode node in GlobalClass.ProductNodes)
                    {
                        if (node.Attributes["cid"].Value.ToUpper() == paving.ProductNames[i].ToString().ToUpper())
                        {
                            GameObject pack = Instantiate(Resources.Load("Manage/PackageBase")) as GameObject;
                            pack.name = node.Attributes["title"].Value;
                            pack.transform.FindChild("ProductName").GetComponent<Text>().text = node.Attributes["title"].Value;
                            pack.transform.FindChild("ProductType").GetComponent<Text>().text = node.Attributes["ptitle"].Value;
                            pack.transform.FindChild("ProductSize").GetComponent<Text>().text = node.Attributes["size"].Value;
                            // Products whose parentid equals UserProductPid come from the user
                            // product folder; all others come from the shared product folder.
                            if (node.Attributes["parentid"].Value == GlobalClass.UserProductPid)
                            {
                                LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetUserProduct_Path() + "/" + node.Attributes["src"].Value));
                            }
                            else
                            {
                                LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value));
                            }
                            // Waits for the local image; if it fails, the row keeps the prefab's
                            // image but is still added.
                            yield return LoadTexture;

                            if (string.IsNullOrEmpty(LoadTexture.error))
                            {
                                pack.transform.FindChild("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 80, 80, true, true, false);
                            }
                            pack.transform.SetParent(pav.transform.FindChild("ProductList").transform, false);
                            pack.transform.localScale = new Vector3(1, 1, 1);
                            // The row is named by the product title, which ShowProduct compares
                            // with the clicked image's parent name to find the node again.
                            pack.transform.FindChild("ProductImage").GetComponent<ButtonClick>().ButtonOnClick += new ButtonClick.ButtonClickEventHandler(ShowProduct);
                            LoadTexture = null;
                            yield return null;
                        }
                    }
                }
                // No matched products leaves ProductList empty, so a message stating the product
                // is no longer available is shown instead.
                if (pav.transform.FindChild("ProductList").transform.childCount == 0)
                {
                    pav.transform.FindChild("Message").GetComponent<Text>().text = "该产品已经下架";
                    pav.transform.FindChild("Message").gameObject.SetActive(true);
                }
            }

        }
        // Runs only after every card is built, freeing unused assets before the window switch.
        Resources.UnloadUnusedAssets();
        OrderWindows.SetActive(false);
        PackageWindows.SetActive(true);
        UguiWaitingBox.Close();
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so DetachChildren is needed to make childCount
    /// zero at once and keep a new load from mixing with the old cards.
    /// </summary>
    void ClearList(RectTransform List)
    {
        for (int i = 0; i < List.childCount; i++)
        {
            Destroy(List.GetChild(i).gameObject);
        }
        List.DetachChildren();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Climbs the product menu tree by tid and parentid until it reaches a node whose parentid is
    /// "6" and returns that node's title, or an empty string if no tid matches; e.g. "12" finds tid
    /// 12 with parent "8", then tid 8 with parent "6", whose title is returned.
    /// </summary>
    string GetTypeFromProduct(string parentid)
    {
        string type = string.Empty;
        foreach (XmlNode node in GlobalClass.ProductMenuNodes)
        {
            if (node.Attributes["tid"].Value == parentid)
            {
                if (node.Attributes["parentid"].Value == "6")
                {
                    type = node.Attributes["title"].Value;
                    break;
                }
                else
                {
                    type = GetTypeFromProduct(node.Attributes["parentid"].Value);
                    break;
                }
            }
        }
        return type;
    }

    /// <summary>
    /// Uses the first product whose title matches the clicked card's name, ignoring case, and shows
    /// its puthumb image with a caption of number and size; either part is left out when that
    /// attribute is empty.
    /// </summary>
    void ShowProduct(Button Btn)
    {
        foreach (XmlNode node in GlobalClass.ProductNodes)
        {
            if (node.Attributes["title"].Value.ToUpper() == Btn.transform.parent.name.ToUpper())
            {
                string title = node.Attributes["title"].Value;
                string size = node.Attributes["size"].Value;
                string TextStr = string.Empty;
                if (!string.IsNullOrEmpty(title))
                {
                    TextStr = "产品编号：" + title + "        ";
                }
                if (!string.IsNullOrEmpty(size))
                {
                    TextStr = TextStr + "产品尺寸：" + size;
                }
                // Starts from the shared product folder and switches to the user folder for user
                // products, the same rule used when building the rows.
                string path = "file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["puthumb"].Value);
                if (node.Attributes["parentid"].Value == GlobalClass.UserProductPid)
                {
                    path = "file://" + GlobalClass.EscapeURL(GlobalClass.GetUserProduct_Path() + "/" + node.Attributes["puthumb"].Value);
                }
                uguiShowProduct.Show(path, TextStr);
                break;
            }
        }
    }

    //返回
    public void BackOrderWindows()
    {
        // Cards are cleared while the package window is hidden, so the order window opens with no
        // pending cards.
        PackageWindows.SetActive(false);
        ClearList(PavingList);
        OrderWindows.SetActive(true);
        Resources.UnloadUnusedAssets();
    }
}
