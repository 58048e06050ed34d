/*
 * Builds the order's paving view. LoadPaving reads paving.xml from a given directory, and a
 * coroutine turns each paving entry into a card with a preview image and one child entry per
 * matching product from GlobalClass.ProductNodes. When the coroutine finishes it hides
 * OrderWindows and shows PackageWindows; BackOrderWindows does the reverse and empties the list.
 * Clicking a product image opens its large picture with number and size text through ShowProduct.
 * PavingList is the shared container, and ClearList empties it before each fill and on going back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;


public class OrderPaving : MonoBehaviour {
    public GameObject PackageWindows;
    public GameObject OrderWindows;
    public RectTransform PavingList;

    /// <summary>
    /// 产品铺贴信息的加载
    /// </summary>
    /// <param name="dirPath"></param>
    public void LoadPaving(string dirPath) {
        // Only the file name is appended, so dirPath is used without a trailing slash; "orders/1"
        // gives "orders/1/paving.xml".
        string XmlPath = dirPath + "/paving.xml";

        StartCoroutine(CreatPavingInformation(XmlPath));
    }

    /// <summary>
    /// Runs across frames because it waits for the XML read and for every product image, so cards
    /// fill in one product at a time.
    /// </summary>
    private IEnumerator CreatPavingInformation(string xmlpath) {
        ClearList(PavingList);
        // Resets the scroll position so the new list starts at the top-left rather than where the
        // previous list was scrolled.
        PavingList.anchoredPosition = new Vector2(0, 0);
        #region 加载产品铺贴列表
        // The path is escaped and read as a local file URL; the coroutine pauses here until the
        // read completes.
        WWW LoadXml = new WWW("file://" + GlobalClass.EscapeURL(xmlpath));
        yield return LoadXml;

        // On a read error only a log line is written, yet the window switch at the end still runs,
        // leaving an empty package window.
        if (string.IsNullOrEmpty(LoadXml.error)) {
            XmlDocument Doc = new XmlDocument();
            Doc.LoadXml(LoadXml.text);

            // Expects a root element named note. Each child must carry productnames, objectname,
            // pavingname and pavingnum, because a missing attribute makes .Value throw and ends
            // the coroutine.
            XmlNodeList PavNodes = Doc.SelectSingleNode("note").ChildNodes;

            System.Collections.Specialized.OrderedDictionary PavingModes = new System.Collections.Specialized.OrderedDictionary();

            foreach (XmlNode node in PavNodes) {
                ArrayList ProductNames = new ArrayList();
                // productnames is a '$'-separated list, so "A01$B02" gives two names; an empty
                // value still yields one empty name.
                for (int n = 0; n < node.Attributes["productnames"].Value.Split('$').Length; n++) {
                    ProductNames.Add(node.Attributes["productnames"].Value.Split('$')[n]);
                }

                // OrderedDictionary keeps the cards in file order; a repeated objectname makes Add
                // throw.
                PavingModes.Add(node.Attributes["objectname"].Value, new ModePavingInformation(node.Attributes["pavingname"].Value,
                                                                                               node.Attributes["pavingnum"].Value,
                                                                                               ProductNames));
            }
            #endregion

            foreach (DictionaryEntry temp in PavingModes) {
                ModePavingInformation tempPaving = (ModePavingInformation)temp.Value;
                if (tempPaving.ProductNames.Count > 0) {
                    /*创建铺贴预制体*/
                    GameObject TempPavingGo = Instantiate(Resources.Load("Order/PavingBase")) as GameObject;
                    //添加到 PavingList 
                    TempPavingGo.transform.SetParent(PavingList, false);
                    //命名
                    TempPavingGo.name = tempPaving.PavingNum;
                    //变换大小与坐标
                    TempPavingGo.transform.localScale = new Vector3(1, 1, 1);

                    //更换铺贴文本
                    TempPavingGo.transform.FindChild("PavingText").GetComponent<Text>().text = tempPaving.PavingName + "\n" + tempPaving.PavingNum.ToUpper();

                    //加载铺贴图片
                    switch (tempPaving.PavingName) {
                        case "常规铺贴":
                            TempPavingGo.transform.FindChild("PavingImage").GetComponent<RawImage>().texture =
                             ImageTool.LoadTexture2DByPath(GlobalClass.GetConventionImage_Path() + "/" + tempPaving.PavingNum + ".jpg", true);
                            break;
                        case "组合铺贴":
                            TempPavingGo.transform.FindChild("PavingImage").GetComponent<RawImage>().texture =
                             ImageTool.LoadTexture2DByPath(GlobalClass.GetHuapianImage_Path() + "/" + tempPaving.PavingNum + ".jpg", true);
                            break;
                        case "不规则铺贴":
                            TempPavingGo.transform.FindChild("PavingImage").GetComponent<RawImage>().texture =
                             ImageTool.LoadTexture2DByPath(GlobalClass.GetIrregularImage_Path() + "/" + tempPaving.PavingNum + ".jpg", true);
                            break;
                        case "拼花":
                            TempPavingGo.transform.FindChild("PavingImage").GetComponent<RawImage>().texture =
                             ImageTool.LoadTexture2DByPath(GlobalClass.GetPinhuaImage_Path() + "/" + tempPaving.PavingNum + ".jpg", true);
                            break;
                    }


                    #region 产品的添加
                    // Every product name is checked against all ProductNodes by cid, ignoring
                    // case. A name that matches several nodes gives several entries, and a name
                    // that matches none gives no entry.
                    for (int n = 0; n < tempPaving.ProductNames.Count; n++) {
                        WWW LoadTexture = null;
                        foreach (XmlNode node in GlobalClass.ProductNodes) {
                            if (node.Attributes["cid"].Value.ToUpper() == tempPaving.ProductNames[n].ToString().ToUpper()) {
                                GameObject TempPackageGo = Instantiate(Resources.Load("Order/PackageBase")) as GameObject;
                                TempPackageGo.name = node.Attributes["title"].Value;
                                TempPackageGo.transform.FindChild("ProductName").GetComponent<Text>().text = node.Attributes["title"].Value;
                                TempPackageGo.transform.FindChild("ProductType").GetComponent<Text>().text = node.Attributes["ptitle"].Value;
                                TempPackageGo.transform.FindChild("ProductSize").GetComponent<Text>().text = node.Attributes["size"].Value;
                                // Products whose parentid equals UserProductPid take their image
                                // from the user product folder; all others use the shared product
                                // folder.
                                if (node.Attributes["parentid"].Value == GlobalClass.UserProductPid) {
                                    LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetUserProduct_Path() + "/" + node.Attributes["src"].Value));
                                } else {
                                    LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value));
                                }

                                // If the image fails to load, the entry is still added, just
                                // without a sprite.
                                yield return LoadTexture;
                                if (string.IsNullOrEmpty(LoadTexture.error)) {
                                    TempPackageGo.transform.FindChild("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 80, 80, true, true, false);
                                }
                                TempPackageGo.transform.SetParent(TempPavingGo.transform.FindChild("ProductList").transform, false);
                                TempPackageGo.transform.localScale = new Vector3(1, 1, 1);
                                // Clicking the image calls ShowProduct, which looks the product up
                                // by the entry's name, and that name is the product title.
                                TempPackageGo.transform.FindChild("ProductImage").GetComponent<ButtonClick>().ButtonOnClick += ShowProduct;
                                LoadTexture = null;
                                // Waits one frame before the next product.
                                yield return 0;
                            }
                        }
                    }

                    // No product matched, so the card shows the off-shelf message instead of an
                    // empty list.
                    if (TempPavingGo.transform.FindChild("ProductList").transform.childCount == 0) {
                        TempPavingGo.transform.FindChild("Message").GetComponent<Text>().text = "该产品已经下架";
                        TempPavingGo.transform.FindChild("Message").gameObject.SetActive(true);
                    }

                    #endregion
                }
            }
        } else {
            Debug.Log(LoadXml.error);
        }

        // Reached after all cards are built or after a failed read; unused assets are released and
        // the screen then passes to the package window.
        Resources.UnloadUnusedAssets();
        OrderWindows.SetActive(false);
        PackageWindows.SetActive(true);
    }

    /// <summary>
    /// Destroy only takes effect at the end of the frame, so childCount stays fixed through the
    /// loop. DetachChildren then empties the list at once, so entries created right afterwards are
    /// not mixed with the old ones.
    /// </summary>
    private void ClearList(RectTransform List) {
        for (int i = 0; i < List.childCount; i++) {
            Destroy(List.GetChild(i).gameObject);
        }
        List.DetachChildren();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// 查找产品的类型
    /// </summary>
    /// <param name="parentid"></param>
    /// <returns></returns>
    private string GetTypeFromProduct(string parentid) {
        string result = string.Empty;
        foreach (XmlNode node in GlobalClass.ProductMenuNodes) {
            if (node.Attributes["tid"].Value == parentid) {
                if (node.Attributes["parentid"].Value == "6") {
                    result = node.Attributes["title"].Value;
                    break;
                } else {
                    result = GetTypeFromProduct(node.Attributes["parentid"].Value);
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Compares the clicked button's parent name with product titles, ignoring case, and uses the
    /// first match; with no match nothing is shown.
    /// </summary>
    private void ShowProduct(Button Btn) {
        foreach (XmlNode node in GlobalClass.ProductNodes) {
            if (node.Attributes["title"].Value.ToUpper() == Btn.transform.parent.name.ToUpper()) {
                string IDString = node.Attributes["title"].Value; ;
                string SizeString = node.Attributes["size"].Value;

                // Each part is left out when its attribute is empty. Title "A01" with size
                // "600x600" gives both labels separated by spaces, while an empty size leaves only
                // the number label.
                string IDSizeString = string.Empty;
                if (!string.IsNullOrEmpty(IDString)) {
                    IDSizeString = "产品编号：" + IDString + "        ";
                }
                if (!string.IsNullOrEmpty(SizeString)) {
                    IDSizeString = IDSizeString + "产品尺寸：" + SizeString;
                }

                // The large picture comes from puthumb rather than src, and user products switch
                // to the user product folder, as the list images do.
                string PicPath = "file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["puthumb"].Value);
                if (node.Attributes["parentid"].Value == GlobalClass.UserProductPid) {
                    PicPath = "file://" + GlobalClass.EscapeURL(GlobalClass.GetUserProduct_Path() + "/" + node.Attributes["puthumb"].Value);
                }

                uguiShowProduct.Show(PicPath, IDSizeString);
                break;
            }
        }
    }

    /// <summary>
    /// Undoes the window switch made at the end of CreatPavingInformation and empties PavingList,
    /// then releases unused assets again.
    /// </summary>
    public void BackOrderWindows() {
        PackageWindows.SetActive(false);
        ClearList(PavingList);
        OrderWindows.SetActive(true);
        Resources.UnloadUnusedAssets();
    }

}
