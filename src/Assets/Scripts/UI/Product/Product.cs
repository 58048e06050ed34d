/*
 * Runs the product browsing screen. A tree menu chooses a category, and GetProduct turns the
 * matching nodes of GlobalClass.ProductNodes into ProductData lists for the ProductPage pager. The
 * pager's Item_Click event opens the detail panel, where CreatProductContent builds one toggle per
 * image from the chosen node's numbered attributes, and ChangeImage swaps the picture and labels
 * when a toggle turns on. The open product is held in ContentNode and ProductShareUrl; share, QR
 * save and print read them, and Back clears them. Text search, QR scanning and image recognition
 * all end by handing a ProductData list to the same pager.
 */
using System;
using System.IO;
using UnityEngine;
using System.Xml;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections.Generic;
using UnityEngine.Events;
using DG.Tweening;
using UnityEngine.SceneManagement;
using System.Xml.Serialization;

public class Product : MonoBehaviour {

    /// <summary>
    /// Static handle to the first instance; Awake only sets it while it is null, so a later
    /// instance never replaces it.
    /// </summary>
    public static Product Init;

    public GameObject ProductPanelObjcet;               // 主面板窗口

	public ProductPage PPage;                                   // 分页控制器

    public GameObject ProductContent;                   // 产品内容窗口

    public RectTransform ContentBtnList;                // 显示内容列表

    public RectTransform FilterPanel;                   // 筛选面板

    public GameObject FilterBlocker;                    // 筛选面板阻隔器

    /// <summary>
    /// True while a filter panel slide tween runs; both show and hide return early while it is set,
    /// so a second click cannot start an overlapping tween.
    /// </summary>
    private bool AnimPlay;                              // 动画是否正在播放

    public MyTreeView TreeViewMenu;                  // Tree菜单目录

    /// <summary>
    /// Node of the product open in the detail panel; set by CreatProductContent, read by
    /// ChangeImage, ShareProduct, SaveQRImage and PrintQR, and reset to null by Back.
    /// </summary>
    private XmlNode ContentNode;                     // 当前识别的产品XML节点

    public static string ProductId;                     // 当前识别的产品节点ID

    public InputField SelectInputField;                 // 搜索输入框控件

    public GameObject PrintListBtn;                     // 打印标签列表按钮

    [Header("免费用户功能")]
    public GameObject EditProductBtn;                   // 编辑产品按钮

    public RectTransform EditProductPanel;              // 编辑产品面板

    /// <summary>
    /// Built per product in CreatProductContent and used for the QR image, sharing, saving and
    /// printing; empty again after Back.
    /// </summary>
    private string ProductShareUrl=string.Empty;        // 产品的分享链接

    public GameObject FavoritesBtn;                     // 收藏

    public GameObject EditProductWindows;               // 编辑产品总窗口

    public GameObject QRButton;                         // 二维码Button

	void Awake () {
	    if(Init == null)
        {
            Init = this;
        }
	}

    private void Start()
    {
        // Frees assets left unreferenced by the previous screen before this one loads its own
        // images.
        Resources.UnloadUnusedAssets();
        // Subscribes before the tree is initialised, so the pager can already report clicks once
        // products are listed.
        PPage.Item_Click += Product_Click;                  // 产品点击开启产品详细查看功能
        ProductContent.SetActive(false);                    // 隐藏产品详细面板
        GlobalClass.SetProductMenuAndContent();             // 填充Tree菜单
        // The tree starts from the freshly filled ProductMenuNodes; its first automatic selection
        // reaches MenuStart, which loads that category.
        TreeViewMenu.Initialize(GlobalClass.ProductMenuNodes, "6");          // 初始化Tree控件
        EditProductWindows.SetActive(false);                // 隐藏产品编辑窗口

        //----------------免费用户显示功能--------------------------------
        if (UserDataHelper.Role == "5")
        {
            EditProductBtn.SetActive(true);
            ProductContent.transform.Find("QrCodeImage").gameObject.SetActive(false);
            QRButton.SetActive(false);
            FavoritesBtn.SetActive(false);
            // Invoked by name after half a second so the prompt appears once the screen is up; it
            // only shows if EditProduct still reports the default state.
            Invoke("Message", 0.5f);
            PrintListBtn.SetActive(false);
        }
        else
        {
            EditProductBtn.SetActive(false);
        }
    }


    /// <summary>
    /// 如果是免费用户没有添加过产品则提示添加产品
    /// </summary>
    void Message()
    {
        if (EditProduct.IsDefault())
        {
            UguiMessageBox.Show("提示", "您是免费用户，请点击右上角《添加产品》按钮先来添加一款属于您自己的产品吧");
        }
    }


    /// <summary>
    /// Tree第一次创建时自动选中的动作
    /// </summary>
    /// <param name="Tree"></param>
    public void MenuStart(MyTreeView Tree)
    {
        // Loads the products of the item the tree selected on creation, so the list is filled
        // without a user click.
        StartCoroutine(GetProduct(Tree.FristSelectItemId));
    }

    /// <summary>
    /// Tree目录点击后动作
    /// </summary>
    /// <param name="Tree"></param>
    public void MenuClick(MyTreeView Tree)
    {
        // Only leaf items load products; clicking an item that has children starts no product
        // query here.
        if (!Tree.SelectItem.HaveChild)
        {
            StartCoroutine(GetProduct(Tree.SelectItem.Data.Id));            // 如果该节点没有子节点则载入改节点下的产品
        }
    }

    /// <summary>
    /// 帮助按钮点击后显示相应帮助
    /// </summary>
    public void Help_Click()
    {
        HelpController.HelpShow("ProductHelp");
    }

    /// <summary>
    /// 更新菜单及内容源
    /// </summary>
    public void UpdateData()
    {
        // Closes the editor, then drops both cached node sets so SetProductMenuAndContent fills
        // them again and the tree is rebuilt from the new data.
        EditProductWindows.SetActive(false);
        GlobalClass.ProductNodes = null;
        GlobalClass.ProductMenuNodes = null;
        GlobalClass.SetProductMenuAndContent();             // 填充Tree菜单
        TreeViewMenu.Initialize(GlobalClass.ProductMenuNodes, "6");          // 初始化Tree控件
    }

    /// <summary>
    /// 显示编辑产品面板
    /// </summary>
    public void ShowEditProduct()
    {
        EditProductWindows.SetActive(true);
        EditProduct.ShowEditProduct(EditProductPanel);
    }

    /// <summary>
    /// 清除产品内容列表
    /// </summary>
    /// <param name="List"></param>
    private void ClearList(RectTransform List)
    {
        // Destroy is deferred until the end of the frame, so childCount does not shrink inside
        // this loop and every child is reached by its index.
        for (int i = 0; i < List.childCount; i++)
        {
            Destroy(List.GetChild(i).gameObject);
        }
        // Detaching makes childCount drop to zero at once, so buttons created afterwards are
        // counted alone even before the old ones are really gone.
        List.DetachChildren();
        Resources.UnloadUnusedAssets();
    }




    /// <summary>
    /// 查询产品下属所有产品
    /// </summary>
    /// <param name="parentid"></param>
    /// <returns></returns>
    IEnumerator GetProduct(string parentid)
    {
        ArrayList products = new ArrayList();
        // Every node must carry parentid, cid, title and src attributes; a missing one makes the
        // attribute lookup null and throws.
        foreach (XmlNode node in GlobalClass.ProductNodes)
        {
            if (node.Attributes["parentid"].Value == parentid)      // 查询所有父ID为parentid的产品节点
            {
                ProductData temp = new ProductData(node.Attributes["cid"].Value,            // 查询到的产品集成到数据结构
                                                   node.Attributes["title"].Value,
                                                   GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value,
                                                   string.Empty);
                products.Add(temp);
            }
        }
        // The list is handed over even when empty; after one frame the "no products" notice is
        // shown.
        PPage.SetItems(products);                                                           // 将数据内容传递到分页控制器
        yield return null;
        if (products.Count == 0)
        {
            UguiMessageBox.Show("提示", "该系列暂无产品", UguiMessageButtonStyle.Ok);
        }
    }


    /// <summary>
    /// 产品点击后触发事件
    /// </summary>
    /// <param name="Btn"></param>
    private void Product_Click(Button Btn)
    {
        ProductPanelObjcet.gameObject.SetActive(false);
        ProductContent.SetActive(true);
        StartCoroutine(CreatProductContent(Btn.name));                  // 开启产品内容显示
    }


    /// <summary>
    /// 搜索框内容提交后动作
    /// </summary>
    /// <param name="SelectText"></param>
    public void SelectProduct(InputField SelectText)
    {
        // An empty box starts no search, so the current list stays as it is.
        if (SelectText.text != string.Empty)
        {
            StartCoroutine(GetSelectProduct(SelectText.text));
        }
    }



    /// <summary>
    /// 搜索关键字
    /// </summary>
    /// <param name="SelectText"></param>
    /// <returns></returns>
    IEnumerator GetSelectProduct(string SelectText)
    {
        yield return null;
        ArrayList products = new ArrayList();
        foreach (XmlNode node in GlobalClass.ProductNodes)
        {
            // Both sides are upper-cased, so matching ignores case: "ab" finds the title "XAB-1".
            if (node.Attributes["title"].Value.ToUpper().Contains(SelectText.ToUpper()))
            {
                ProductData temp = new ProductData(node.Attributes["cid"].Value,
                                                   node.Attributes["title"].Value,
                                                   GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value,
                                                   string.Empty);
                products.Add(temp);
            }
        }
        // With no match the pager is left untouched and only a notice is shown, unlike GetProduct,
        // which always passes its list on.
        if (products.Count == 0)
        {
            UguiMessageBox.Show("提示", "没有搜索到符合条件的产品！", UguiMessageButtonStyle.Ok);
        }
        else
        {
            PPage.SetItems(products);
        }
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// 创建产品详细内容
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    IEnumerator CreatProductContent(string id)
    {
        // Kept in a static field so SceneBtn_Click can pass the product on to the cutting scene
        // after this panel is left.
        ProductId = id;
        RectTransform Content = ProductContent.GetComponent<RectTransform>();
        // Old image toggles are removed, the list is reset to the start and scrolling is locked
        // until the new button count is known.
        ClearList(ContentBtnList);
        Content.Find("ButtonList").GetComponent<ScrollRect>().horizontal = false;
        ContentBtnList.anchoredPosition = new Vector2(0, 0);
        // Waits one frame, so the buttons destroyed by ClearList are gone before new ones are
        // added.
        yield return null;


        foreach (XmlNode node in GlobalClass.ProductNodes)          // 搜索ID对应产品
        {
            // Only the first node whose cid equals the clicked button's name is used; the break at
            // the end of this block stops the search there.
            if (node.Attributes["cid"].Value == id)
            {
                ContentNode = node;
                // The picture stays hidden until a toggle loads one; ptitle is optional and falls
                // back to an empty series name, while title and size must exist.
                Content.FindChild("Image").gameObject.SetActive(false);
                Content.FindChild("ProductText/XilieName").GetComponent<Text>().text = node.Attributes["ptitle"] != null ? node.Attributes["ptitle"].Value : string.Empty;
                Content.FindChild("ProductText/ProducnName").GetComponent<Text>().text = node.Attributes["title"].Value;
                Content.FindChild("ProductText/ProductSize").GetComponent<Text>().text = node.Attributes["size"].Value;

                // NetworkUrl + "/front/?a=product&id=" + id + "&brandid=" + brand; QRShow later
                // reads the id parameter back out of URLs of this form.
                ProductShareUrl = GlobalClass.NetworkUrl + "/front/?a=product&id=" + id+"&brandid="+UserDataHelper.Brand;
                Content.Find("QrCodeImage").GetComponent<RawImage>().texture = QRTool.CreatQRTextureForString(ProductShareUrl);

                // The main image button is always created first and named "product", which is the
                // case name ChangeImage looks for.
                GameObject productBtn = Instantiate(Resources.Load("Prefabs/ProductContentBtn")) as GameObject;         // 创建产品图片选择器
                productBtn.name = "product";
                productBtn.transform.Find("Label").GetComponent<Text>().text = "产品主图";
                productBtn.transform.SetParent(ContentBtnList, false);
                productBtn.transform.localScale = new Vector3(1, 1, 1);
                // All buttons share the list's ToggleGroup, so turning one on turns the others
                // off.
                productBtn.GetComponent<Toggle>().group = ContentBtnList.GetComponent<ToggleGroup>();
                productBtn.GetComponent<ToggleValueChange>().ValueChange += ChangeImage;

                int i = 1;                                                  // 依次创建所有效果图控制器
                // i starts at 1 and only grows, so the loop ends only at the break: with xiaoguo1
                // and xiaoguo2 set and xiaoguo3 missing or empty, buttons xiaoguo1 and xiaoguo2
                // are made; a gap stops the count.
                while (i > 0)
                {
                    if (node.Attributes["xiaoguo" + i.ToString()] != null && node.Attributes["xiaoguo" + i.ToString()].Value != string.Empty)
                    {
                        GameObject XiaoGuoBtn = Instantiate(Resources.Load("Prefabs/ProductContentBtn")) as GameObject;
                        XiaoGuoBtn.name = "xiaoguo" + i.ToString();
                        XiaoGuoBtn.transform.Find("Label").GetComponent<Text>().text = "效果图" + i.ToString();
                        XiaoGuoBtn.transform.SetParent(ContentBtnList, false);
                        XiaoGuoBtn.transform.localScale = new Vector3(1, 1, 1);
                        XiaoGuoBtn.GetComponent<Toggle>().group = ContentBtnList.GetComponent<ToggleGroup>();
                        XiaoGuoBtn.GetComponent<ToggleValueChange>().ValueChange += ChangeImage;
                        i++;
                    }
                    else
                    {
                        break;
                    }
                }


                // Same scan for accessory images peijian1, peijian2 and so on; their button names
                // later select the pn and ps attributes in ChangeImage.
                i = 1;                                                      // 依次创建所有配件图控制器
                while (i > 0)
                {
                    if (node.Attributes["peijian" + i.ToString()] != null && node.Attributes["peijian" + i.ToString()].Value != string.Empty)
                    {
                        GameObject Peijian = Instantiate(Resources.Load("Prefabs/ProductContentBtn")) as GameObject;
                        Peijian.name = "peijian" + i.ToString();
                        Peijian.transform.Find("Label").GetComponent<Text>().text = "配件" + i.ToString();
                        Peijian.transform.SetParent(ContentBtnList, false);
                        Peijian.transform.localScale = new Vector3(1, 1, 1);
                        Peijian.GetComponent<Toggle>().group = ContentBtnList.GetComponent<ToggleGroup>();
                        Peijian.GetComponent<ToggleValueChange>().ValueChange += ChangeImage;
                        i++;
                    }
                    else
                    {
                        break;
                    }
                }

                // With the main button plus one more the list stays fixed; from three buttons on,
                // horizontal scrolling is enabled.
                if (ContentBtnList.childCount > 2)          // 显示效果图和产品主图
                {
                    Content.Find("ButtonList").GetComponent<ScrollRect>().horizontal = true;
                }


                // Turning the main toggle on raises its ValueChange subscription, which is how
                // ChangeImage loads and shows the main picture.
                productBtn.GetComponent<Toggle>().isOn = true;          // 默认选中产品主图控制器

                break;
            }
        }
    }


    /// <summary>
    /// 跳到切割界面
    /// </summary>
    public void SceneBtn_Click()
    {
        LoadProduct.ProductId = ProductId;
        MenuController.Init.SelectPeiZhuan();
    }


    /// <summary>
    /// 效果图预览
    /// </summary>
    /// <param name="XG"></param>
    public void XiaoGuoShow_Click(Image XG)
    {
        RectTransform Content = ProductContent.GetComponent<RectTransform>();
        // Reads the labels rather than the node, so the caption matches whichever toggle is shown,
        // main image or accessory.
        string ProductName = Content.FindChild("ProductText/ProducnName").GetComponent<Text>().text;
        string ProductSize = Content.FindChild("ProductText/ProductSize").GetComponent<Text>().text;
        string text = string.Empty;
        if (!string.IsNullOrEmpty(ProductName))
        {
            // Each part is added only when non-empty, so a missing name leaves just the size part
            // in the caption.
            text = "产品编号：" + ProductName + "        ";
        }
        if (!string.IsNullOrEmpty(ProductSize))
        {
            text += "产品尺寸：" + ProductSize;
        }
        uguiShowProduct.Show(XG.sprite, text);
    }


    /// <summary>
    /// Toggle值发生变化后触发动作
    /// </summary>
    /// <param name="Tog"></param>
    public void ChangeImage(Toggle Tog)
    {
        if (Tog.isOn)
        {
            RectTransform Content = ProductContent.GetComponent<RectTransform>();
            // The chosen toggle cannot be clicked off while it is on; when another toggle in the
            // group is chosen this one turns off and the else branch makes it clickable again.
            Tog.interactable = false;                                                               // 选中一个Toggle将不能再次触发该动作知道取消选中
            switch (Tog.name)
            {
                case "product":                                                                     // 载入产品主图参数
                    Content.FindChild("ProductText/ProducnName").GetComponent<Text>().text = ContentNode.Attributes["title"].Value;
                    Content.FindChild("ProductText/ProductSize").GetComponent<Text>().text = ContentNode.Attributes["size"].Value;

                    // The main image comes from the bigthumb attribute, not from src, which holds
                    // the list thumbnail.
                    Content.FindChild("Image").GetComponent<Image>().sprite = GetBigImage(ContentNode.Attributes["bigthumb"].Value);
                    Content.FindChild("Image").gameObject.SetActive(true);
                    break;

                default:                                                                            // 载入效果图及配件图
                    string NodeName = string.Empty;
                    if (Tog.name.Contains("xiaoguo"))
                    {
                        // The button name carries the attribute name, so "xiaoguo2" loads
                        // attribute xiaoguo2 with the product's own title and size.
                        NodeName = Tog.name.Replace("xiaoguo", string.Empty);
                        Content.FindChild("ProductText/ProducnName").GetComponent<Text>().text = ContentNode.Attributes["title"].Value;
                        Content.FindChild("ProductText/ProductSize").GetComponent<Text>().text = ContentNode.Attributes["size"].Value;

                        Content.FindChild("Image").GetComponent<Image>().sprite = GetBigImage(ContentNode.Attributes[Tog.name].Value);
                        Content.FindChild("Image").gameObject.SetActive(true);
                    }
                    else if (Tog.name.Contains("peijian"))
                    {
                        // "peijian2" leaves NodeName "2", so the labels come from pn2 and ps2 and
                        // the image from attribute peijian2.
                        NodeName = Tog.name.Replace("peijian", string.Empty);
                        Content.FindChild("ProductText/ProducnName").GetComponent<Text>().text = ContentNode.Attributes["pn" + NodeName].Value;
                        Content.FindChild("ProductText/ProductSize").GetComponent<Text>().text = ContentNode.Attributes["ps" + NodeName].Value;

                        Content.FindChild("Image").GetComponent<Image>().sprite = GetBigImage(ContentNode.Attributes[Tog.name].Value);
                        Content.FindChild("Image").gameObject.SetActive(true);
                    }
                    break;
            }
            Resources.UnloadUnusedAssets();
        }
        else
        {
            Tog.interactable = true;
        }
    }



    /// <summary>
    /// 读取图片资源
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    private Sprite GetBigImage(string fileName)
    {
        try
        {
            // A 1x1 texture is only a placeholder; LoadImage resizes it to the file's size, and
            // its true argument drops the CPU-side pixel copy after upload.
            Texture2D Tex = new Texture2D(1, 1, TextureFormat.RGB24, false);
            Tex.LoadImage(File.ReadAllBytes(GlobalClass.GetProduct_Path() + "/" + fileName), true);
            // The sprite covers the whole texture, with its pivot at the bottom-left corner.
            Sprite sp = Sprite.Create(Tex, new Rect(0, 0, Tex.width, Tex.height), new Vector2(0, 0));
            return sp;
        }
        catch
        {
            // Any failure, such as a missing file or undecodable data, yields null, so the Image
            // simply has no sprite.
            return null;
        }
    }





    /// <summary>
    /// 产品详细面板返回动作
    /// </summary>
    public void Back()
    {
        // Does nothing unless the detail panel is open; otherwise it clears the open product, its
        // labels, picture and QR texture, then returns to the list.
        if (ProductContent.gameObject.activeSelf)
        {
            ProductShareUrl = string.Empty;
            ProductContent.transform.FindChild("Image").GetComponent<Image>().sprite = null;
            ContentNode = null;
            ProductContent.transform.FindChild("ProductText/XilieName").GetComponent<Text>().text=string.Empty;
            ProductContent.transform.FindChild("ProductText/ProducnName").GetComponent<Text>().text = string.Empty;
            ProductContent.transform.FindChild("ProductText/ProductSize").GetComponent<Text>().text = string.Empty;
            ProductContent.transform.Find("QrCodeImage").GetComponent<RawImage>().texture = null;
            ProductPanelObjcet.gameObject.SetActive(true);
            ProductContent.SetActive(false);
            Resources.UnloadUnusedAssets();
        }
    }



    /// <summary>
    /// 显示筛选面板
    /// </summary>
    public void ShowFilterPanel()
    {
        if (AnimPlay)
        {
            return;
        }
        AnimPlay = true;
        FilterBlocker.SetActive(true);
        // Slides the panel to minus its width plus 50: a 400-wide panel ends at x = -350. The
        // blocker appears before the slide.
        FilterPanel.DOAnchorPosX(-FilterPanel.sizeDelta.x + 50, 0.3f).OnComplete(() =>
        {
            AnimPlay = false;
        });
    }

    /// <summary>
    /// 隐藏筛选面板（按钮调用）
    /// </summary>
    public void HideFilterPanel()
    {
        if (AnimPlay)
        {
            return;
        }
        AnimPlay = true;
        // Moves back to x = 50; the blocker is hidden only after the slide ends, so clicks stay
        // blocked during the animation.
        FilterPanel.DOAnchorPosX(50, 0.3f).OnComplete(() =>
        {
            AnimPlay = false;
            FilterBlocker.SetActive(false);
        });
    }

    /// <summary>
    /// 开启计算器
    /// </summary>
    public void ShowJSQ()
    {
        JSQView.Show();
    }

    /// <summary>
    /// 收藏产品
    /// </summary>
    public void Favorites_Click()
    {
        // Only Loginway "1" sends the request; any other value shows the offline-login notice.
        if (UserDataHelper.Loginway == "1")
        {
            GetFavorites();
        }
        else
        {
            UguiMessageBox.Show("提示", "当前是离线登录状态，请打开网络并重新登录！");
        }
    }


    /// <summary>
    /// 获取收藏
    /// </summary>
    private void GetFavorites()
    {
        WWWForm re = new WWWForm();
        re.AddField("a", "Get_Userfavorite");
        re.AddField("username", UserDataHelper.User_Name);
        re.AddField("brandid", UserDataHelper.Brand);

        WWW result = new WWW(GlobalClass.NetworkApi, re);

        UguiWaitingBox.Show("获取数据...", result, (WWW WWWResult) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                XmlDocument myDocument = new XmlDocument();
                // With no resolver, loading the reply does not fetch external DTDs or entities.
                myDocument.XmlResolver = null;
                myDocument.LoadXml(WWWResult.text);

                // Expects a root element "note" whose child elements each carry id and proid
                // attributes; each becomes one favourite entry.
                XmlNodeList data = myDocument.SelectSingleNode("note").ChildNodes;
                ArrayList ProductFavoriteList = new ArrayList();
                foreach (XmlNode temp in data)
                {
                    ProductFavoriteList.Add(new ProductFavoriteData(temp.Attributes["id"].Value, temp.Attributes["proid"].Value));
                }

                ProductFavorites.Show(ProductFavoriteList);
            }
            else
            {
                UguiMessageBox.Show("提示", "获取失败，请重试");
            }
        });
    }
 


    /// <summary>
    /// 分享当前产品
    /// </summary>
    public void ShareProduct()
    {
        if (ContentNode != null)
        {
            string ProductImage = GlobalClass.GetProduct_Path() + "/" + ContentNode.Attributes["src"].Value;           // 产品缩略图用来发给好友
            ShareController.CreatShare(ProductShareUrl, ProductImage);
        }
    }

    /// <summary>
    /// 保存当前产品对应的二维码到相册
    /// </summary>
    public void SaveQRImage()
    {
        if (ContentNode != null)
        {
            string ProductName = ContentNode.Attributes["title"].Value;
           
            // The saved picture is captioned brand name, "--", then the product title; the
            // callback writes it as JPEG at quality 100 under the product title.
            CreateImageView.Creat(QRTool.CreatQRTextureForString(ProductShareUrl, 0), UserDataHelper.Brand_Name+"--" + ProductName, (Texture2D texture) =>
            {
                byte[] Bytes = texture.EncodeToJPG(100);
                if (ImageViewer.SaveImage(Bytes, ProductName) == false)
                {
                    UguiMessageBox.Show("提示", "二维码保存失败");
                }
            });
        }
    }


    /// <summary>
    /// 二维码扫描，扫描的二维码如果是该公司网页产品则跳转到对应产品
    /// </summary>
    public void QRShow()
    {
        QRViewer.Show((string ResultText) =>
        {
            // Only codes whose text contains NetworkUrl are handled; others are ignored without a
            // message.
            if (ResultText.Contains(GlobalClass.NetworkUrl))                  // 如果该二维码内容为该公司产品二维码页面
            {
                string ProductID = GlobalClass.GetUrlParameter(ResultText, "id");         // 获取产品ID
                string ProductName = string.Empty;
                if (ProductID != string.Empty)
                {
                    // IDs are compared after trimming both sides, so stray spaces in the scanned
                    // code still match.
                    foreach (XmlNode node in GlobalClass.ProductNodes)
                    {
                        if (node.Attributes["cid"].Value.Trim() == ProductID.Trim())
                        {
                            ProductName = node.Attributes["title"].Value;
                            break;
                        }
                    }
                    if (ProductName != string.Empty)                                                 // 如果不是产品区产品内容则不做事件
                    {
                        // Searches by the matched title, so the list shows every product whose
                        // title contains it, not only the scanned one.
                        SelectInputField.text = ProductName;                                  // 将产品编号写入搜索框
                        StartCoroutine(GetSelectProduct(ProductName));                         // 查询该产品
                    }
                }
            }
        });
    }


    /// <summary>
    /// 语音识别
    /// </summary>
    /// <param name="CallBackField"></param>
    public void ASR(InputField CallBackField)
    {
        ASRController.Show(CallBackField);
    }

    /// <summary>
    /// 图像识别搜索
    /// </summary>
    public void ImageSearch()
    {
        ImageSearchController.Show((string Result) =>
        {
            // Result is "status*ids", with ids joined by '$' and each id followed by '-' and more
            // text: "1*12-a$7-b" lists cid 12, then cid 7.
            string Status = Result.Split('*')[0];
            switch (Status)
            {
                case "1":           // 搜索成功
                    string[] ProductIds = Result.Split('*')[1].Split('$');
                    ArrayList products = new ArrayList();
                    for (int i = 0; i < ProductIds.Length; i++)
                    {
                        foreach (XmlNode node in GlobalClass.ProductNodes)
                        {
                            // Only the part before '-' is compared to cid; the break keeps one
                            // entry per returned id, in the order the ids came back.
                            if (node.Attributes["cid"].Value == ProductIds[i].Split('-')[0])
                            {
                                ProductData temp = new ProductData(node.Attributes["cid"].Value,
                                                               node.Attributes["title"].Value,
                                                               GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value,
                                                               string.Empty);
                                products.Add(temp);
                                break;
                            }
                        }
                    }
                    if (products.Count == 0)
                    {
                        UguiMessageBox.Show("提示", "没有搜索到符合条件的产品！", UguiMessageButtonStyle.Ok);
                    }
                    else
                    {
                        PPage.SetItems(products);
                    }
                    break;
                // Statuses other than "1" and "-1" fall through without any message.
                case "-1":          // 搜索失败
                    UguiMessageBox.Show("提示", "检索错误");
                    break;
            }
        });
    }


    /// <summary>
    /// 打印该产品
    /// </summary>
    public void PrintQR()
    {
        // Prints the share URL of the open product with its title, size and the brand name, so a
        // product must have been opened first.
        PrintProductController.Show(ProductShareUrl, ContentNode.Attributes["title"].Value, UserDataHelper.Brand_Name, ContentNode.Attributes["size"].Value, null);
    }

    /// <summary>
    /// 打印列表
    /// </summary>
    public void PrintListShow()
    {
        PrintListController.Show();
    }
}
