/*
 * Provides a Unity screen for editing the product catalogue, which is kept in two XML files under
 * the path from GlobalClass: products_menu.xml holds the categories and products_content.xml holds
 * the products, each under a "note" root whose "index" attribute is the next id to hand out. Start
 * loads both files into in-memory lists, builds one toggle per category, and subscribes to the
 * delete, change and edit events of the two grid views. Each add, change or delete loads the XML
 * again, edits it, saves it, and then updates the matching list entry and UI item. The lists, the
 * XML child order and the toggle order share positions, and several methods depend on this. A
 * product save writes three JPG files into the product folder before the XML is updated.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class EditProduct : MonoBehaviour {

    /// <summary>
    /// Holds the result of the last IsDefault check. AddProduct also sets it to false after any
    /// product is created or changed.
    /// </summary>
    public static bool IsAllDefault=true;

    /// <summary>
    /// Creates the "EditProduct" prefab from Resources under Parent. Passing false to SetParent
    /// keeps the prefab's local layout instead of its world position.
    /// </summary>
    public static void ShowEditProduct(RectTransform Parent) {
        GameObject obj = GameObject.Instantiate(Resources.Load("EditProduct")) as GameObject;
        obj.name="EditProduct";
        obj.transform.SetParent(Parent,false);
    }

    /// <summary>
    /// Scans every product node and stops at the first one that has no "type" attribute or has type
    /// "0", returning false. It returns true only when every node has a non-"0" type, and also when
    /// the file has no products. The static flag is updated on both paths.
    /// </summary>
    public static bool IsDefault() {
        string XmlPath = GlobalClass.GetXml_Path()+"/products_content.xml";
        XmlDocument document=new XmlDocument();
        document.Load(XmlPath);
        XmlNodeList nodes=document.SelectNodes("note/xml");
        for (int i = 0; i < nodes.Count; i++)
        {
            XmlNode node=nodes[i];
            if (node.Attributes["type"]==null) {
                IsAllDefault = false;
                return false;
            }
            if (node.Attributes["type"].Value=="0") {
                IsAllDefault = false;
                return false;
            }
        }
        IsAllDefault = true;
        return true;
    }

    /// <summary>
    /// Both paths are set in Start and must be set before any load or save method runs.
    /// </summary>
    private string ProductMenuXmlPath;
    private string ProductXmlPath;

    /// <summary>
    /// Index i of this list matches the i-th category node in the XML and the i-th toggle under
    /// MenuList. DeleteProductMenu and ChangeProductMenu use one index for all three.
    /// </summary>
    private List<ProductMenuData> MenuDataList = new List<ProductMenuData>();
    /// <summary>
    /// Kept in the same order as the product nodes in the XML: new products are appended to both.
    /// DeleteProduct and DeleteProductsByMenuId remove entries by XML index.
    /// </summary>
    private List<EditProductData> Products = new List<EditProductData>();

    #region 菜单编辑
	[Header("左侧菜单滑动空间")]
    public UnityEngine.UI.ToggleGroup MenuToggleGroup;
    public ScrollRect SR;
    public RectTransform MenuList;

    [Header("菜单编辑面板")]
    public GameObject EditMenuPanel;
    public EditMenuGridView MenuGridView;

    public InputField MenuNameInputField;
    public Dropdown MenuTypeDropdown;
    public Toggle ProdiyToggle;

    [Header("产品编辑面板")]
    public GameObject EditProductPanel;
    /// <summary>
    /// Set by ShowEditProduct when a category is opened. ShowCreatProduct and AddProduct read its
    /// Id, Name and Type, so a category must be selected before a product can be created.
    /// </summary>
    private ProductMenuData SelectMenuData;
    public Text MenuNameText;
    public Text TypeText;
    public Text ProdiyText;

    [Header("创建产品")]
    public GameObject CreatProductPanel;
    public CutImageMask CutMask;
    public TransformImageMask TransMask;
    public InputField Width;
    public InputField Height;
    public InputField ProductName;
    public Dropdown ProductType;
    public Image ShowImage;
    public GameObject OpneCutBtn;
    public GameObject CutPanel;
    public GameObject TransBtn;
    public GameObject TransPanel;
    public Text SizeText;
    #endregion

    [Header("产品列表")]
    public GameObject ProductPanel;
    public EditProductGridView ProductGridView;

    public Text NavigationText;


    /// <summary>
    /// Points to the first instance that ran Awake. Later instances do not replace it.
    /// </summary>
    public static EditProduct Init;

    private void Awake()
    {
        if (Init == null) {
            Init = this;
        }
    }

    /// <summary>
    /// Calls Product.Init.UpdateData before the panel is destroyed, so the other view reloads data
    /// that this screen may have changed.
    /// </summary>
    public void Close()
    {
        Product.Init.UpdateData();
        Destroy(gameObject);
    }

    // Use this for initialization
    void Start()
    {
        // The paths must be assigned before the two load calls, which create the files if they are
        // missing.
        ProductMenuXmlPath=GlobalClass.GetXml_Path()+"/products_menu.xml";
        ProductXmlPath=GlobalClass.GetXml_Path()+"/products_content.xml";
        LoadUserProductMenu();
        LoadProducts();
        // The grid views report deletes and edits through these delegates. The bool results of the
        // delete and change handlers signal success or failure back to them.
        MenuGridView.DeleteItem += DeleteProductMenu;
        MenuGridView.ChangeItem += ChangeProductMenu;
        ProductGridView.DeleteItem+=DeleteProduct;
        ProductGridView.EditItem+=EditItemProduct;

        OpneCutBtn.SetActive(false);
        TransBtn.SetActive(false);
        CutPanel.SetActive(false);
        TransPanel.SetActive(false);
        EditProductPanel.SetActive(false);
        // The screen always opens on category management.
        ShowEditMenu();
    }

    /// <summary>
    /// Rebuilds MenuDataList and the toggle list from the menu XML, so the two keep the same order
    /// as the nodes. Each node must have tid, title, parentid, prodiy and protype, or reading
    /// .Value on the missing attribute throws.
    /// </summary>
    public void LoadUserProductMenu()
    {
        MenuDataList.Clear();
        GlobalClass.ClearList(MenuList);
        //加载xml保存的数据
        if (!File.Exists(ProductMenuXmlPath))
        {
            // A missing file is created with an empty root whose counter starts at 0, so the first
            // category gets id "0".
            string intiText = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><note index='0'></note>";
            File.WriteAllText(ProductMenuXmlPath,intiText);
        }
        XmlDocument document = new XmlDocument();
        document.Load(ProductMenuXmlPath);
        Object objTemp = Resources.Load("MenuBase");
        XmlNodeList nodes=document.SelectNodes("note/xml");
        for (int i = 0; i < nodes.Count; i++)
        {
            XmlNode node=nodes[i];
            string Id = node.Attributes["tid"].Value;
            string Name = node.Attributes["title"].Value;
            string ParentId = node.Attributes["parentid"].Value;
            string Prodiy = node.Attributes["prodiy"].Value;
            string ProductType = node.Attributes["protype"].Value;

            MenuDataList.Add(new ProductMenuData(Id, Name, ParentId, Prodiy, ProductType));

            GameObject obj = GameObject.Instantiate(objTemp) as GameObject;
            // The toggle is named with the category id. MenuChangeValue passes this name to
            // ShowEditProduct as the id.
            obj.name=Id;
            obj.transform.Find("Text").GetComponent<Text>().text=Name;
            obj.transform.SetParent(MenuList, false);
            obj.GetComponent<Toggle>().group=MenuToggleGroup;
            obj.GetComponent<UIEvent>().OnToggleValueChange += MenuChangeValue;
        }
    }

    /// <summary>
    /// Reads every product node into Products. Each node needs all nine attributes read below, or
    /// the loop throws.
    /// </summary>
    private void LoadProducts()
    {
        Products.Clear();
        //加载xml保存的数据
        if (!File.Exists(ProductXmlPath))
        {
            string intiText = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><note index='0'></note>";
            File.WriteAllText(ProductXmlPath,intiText);
        }
        XmlDocument document = new XmlDocument();
        document.Load(ProductXmlPath);
        XmlNodeList nodes=document.SelectNodes("note/xml");
        for (int i = 0; i < nodes.Count; i++)
        {
            XmlNode node=nodes[i];
            string Id = node.Attributes["cid"].Value;
            string Name = node.Attributes["title"].Value;
            string ParentId = node.Attributes["parentid"].Value;
            string ProductType = node.Attributes["protype"].Value;
            string Src = node.Attributes["src"].Value;
            string PutThumb = node.Attributes["puthumb"].Value;
            string BigThumb = node.Attributes["bigthumb"].Value;
            string Size = node.Attributes["size"].Value;
            string ParentName = node.Attributes["ptitle"].Value;

            Products.Add(new EditProductData(Id, Name, Src, PutThumb, BigThumb, ProductType, ParentId, ParentName, Size));
        }
    }

    /// <summary>
    /// The menu grid view is given the same list object as MenuDataList, not a copy made here.
    /// </summary>
    private void ShowEditMenu()
    {
        NavigationText.text="--  分类管理";
        EditMenuPanel.SetActive(true);
        ProductGridView.ClearGridView();
        EditProductPanel.SetActive(false);

        MenuGridView.Items=MenuDataList;
    }

    /// <summary>
    /// A toggle that is on is made non-interactable, so clicking the active one cannot turn it off.
    /// The toggle named "EditMenuToggle" opens category management; any other name is treated as a
    /// category id.
    /// </summary>
    public void MenuChangeValue(Toggle Tog)
    {
        Tog.interactable=!Tog.isOn;
        if (Tog.isOn)
        {
            if (Tog.name=="EditMenuToggle")
            {
                ShowEditMenu();
            }
            else
            {
                ShowEditProduct(Tog.name);
            }
        }
    }

    /// <summary>
    /// Waits one frame so the layout includes the toggle that was just added. It then sets the
    /// vertical position to 0, which is the bottom of a Unity ScrollRect, so the new entry is
    /// visible.
    /// </summary>
    IEnumerator UpdateSR() {
        yield return null;
        SR.verticalNormalizedPosition=0;

    }

    #region 产品菜单
    /// <summary>
    /// Adds a category only if a name is entered and no existing category has exactly that name.
    /// Otherwise a message box explains why nothing was added.
    /// </summary>
    public void AddProudctMenu()
    {
        if (MenuNameInputField.text != string.Empty)
        {
            if (!ExistsMenuName(MenuNameInputField.text))
            {
                XmlDocument document = new XmlDocument();
                document.Load(ProductMenuXmlPath);
                XmlNode Node = document.SelectSingleNode("note");
                int index = int.Parse(Node.Attributes["index"].Value);
                // Id 6 is never given out. For example, with a stored counter of 6 the new
                // category gets "7" and the counter is saved as 8. For a counter of 5 it gets "5"
                // and the counter becomes 6.
                if (index==6) {
                    index++;
                }
                string Id = index.ToString();
                string Name = MenuNameInputField.text;
                // Every category added here gets parentid "6".
                string ParentId = "6";
                // A toggle that is on is stored as "0". ShowEditProduct shows "0" as "DIY场景显示".
                string Prodiy = ProdiyToggle.isOn ? "0":"1";
                string ProductType = GetTypeValue(MenuTypeDropdown.captionText.text);

                XmlElement Element = document.CreateElement("xml");
                Element.SetAttribute("tid", Id);
                Element.SetAttribute("title", Name);
                Element.SetAttribute("parentid", ParentId);
                Element.SetAttribute("prodiy", Prodiy);
                Element.SetAttribute("protype", ProductType);

                Node.AppendChild(Element);
                index++;
                Node.Attributes["index"].Value = index.ToString();
                // The file is saved before the in-memory list and UI are updated. If Save throws,
                // neither the list nor the toggle is changed.
                document.Save(ProductMenuXmlPath);

                MenuDataList.Add(new ProductMenuData(Id, Name, ParentId, Prodiy, ProductType));
                // MenuDataList and the grid view are given two separate but equal ProductMenuData
                // objects.
                MenuGridView.AddItem(new ProductMenuData(Id, Name, ParentId, Prodiy, ProductType));

                #region 生成Toggle
                Object objTemp = Resources.Load("MenuBase");
                GameObject obj = GameObject.Instantiate(objTemp) as GameObject;
                obj.name=Id;
                obj.transform.Find("Text").GetComponent<Text>().text=Name;
                obj.transform.SetParent(MenuList, false);
                obj.GetComponent<Toggle>().group=MenuToggleGroup;
                obj.GetComponent<UIEvent>().OnToggleValueChange += MenuChangeValue;
                #endregion
                StartCoroutine(UpdateSR());
            }
            else
            {
                UguiMessageBox.Show("提示", "分类名称已经存在");
            }
        }
        else
        {
            UguiMessageBox.Show("提示", "请输入分类名称");
        }
    }

    /// <summary>
    /// Products of the category are deleted first, and the category node is removed only if that
    /// succeeded. Any exception, or a failure while deleting products, returns false. An id that
    /// matches no node still saves the unchanged file and returns true.
    /// </summary>
    public bool DeleteProductMenu(string Id)
    {
        try
        {
            XmlDocument document = new XmlDocument();
            document.Load(ProductMenuXmlPath);
            XmlNode Node = document.SelectSingleNode("note");
            XmlNodeList nodes=Node.ChildNodes;
            for (int i = 0; i < nodes.Count; i++)
            {
                XmlNode node=nodes[i];
                if (node.Attributes["tid"].Value==Id)
                {
                    if (DeleteProductsByMenuId(Id))
                    {
                        Node.RemoveChild(node);
                        // Uses the XML child index for the list and the toggle too, which relies
                        // on all three sharing one order.
                        MenuDataList.RemoveAt(i);
                        Destroy(MenuList.GetChild(i).gameObject);
                    }
                    else
                    {
                        return false;
                    }
                    break;
                }
            }
            document.Save(ProductMenuXmlPath);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Walks the product nodes from last to first. Removing index i from Products and from the XML
    /// then leaves the indices of earlier nodes unchanged. Image files that fail to delete are
    /// ignored and do not stop the node from being removed.
    /// </summary>
    private bool DeleteProductsByMenuId(string ParentId)
    {
        try
        {
            XmlDocument document = new XmlDocument();
            document.Load(ProductXmlPath);
            XmlNode Node = document.SelectSingleNode("note");
            XmlNodeList nodes=document.SelectNodes("note/xml");
            for (int i = nodes.Count-1; i >= 0; i--)
            {
                XmlNode node=nodes[i];
                if (node.Attributes["parentid"].Value==ParentId)
                {
                    //删除图片
                    try
                    {
                        File.Delete(GlobalClass.GetProduct_Path()+"/"+node.Attributes["src"].Value);
                        File.Delete(GlobalClass.GetProduct_Path()+"/"+node.Attributes["puthumb"].Value);
                        File.Delete(GlobalClass.GetProduct_Path()+"/"+node.Attributes["bigthumb"].Value);
                    }
                    catch
                    {}
                    // Removing by index assumes Products is in the same order as the XML nodes.
                    Products.RemoveAt(i);
                    Node.RemoveChild(node);
                }
            }
            document.Save(ProductXmlPath);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Finds the node by tid and copies the four editable fields into it. It then replaces the list
    /// entry at the same index and relabels the toggle at that index. An unknown id saves the
    /// unchanged file and returns true; any exception returns false.
    /// </summary>
    public bool ChangeProductMenu(ProductMenuData pmdata)
    {
        try
        {
            XmlDocument document = new XmlDocument();
            document.Load(ProductMenuXmlPath);
            XmlNode Node = document.SelectSingleNode("note");
            XmlNodeList nodes=Node.ChildNodes;
            for (int i = 0; i < nodes.Count; i++)
            {
                XmlNode node=nodes[i];
                if (node.Attributes["tid"].Value==pmdata.Id)
                {
                    node.Attributes["title"].Value = pmdata.Name;
                    node.Attributes["prodiy"].Value = pmdata.Prodiy;
                    node.Attributes["parentid"].Value = pmdata.ParentId;
                    node.Attributes["protype"].Value = pmdata.Type;
                    MenuDataList[i] = pmdata;
                    MenuList.GetChild(i).Find("Text").GetComponent<Text>().text=pmdata.Name;
                    break;
                }
            }
            document.Save(ProductMenuXmlPath);
            return true;
        }
        catch
        {
            return false;
        }
    }

    #endregion

    /// <summary>
    /// Uses exact, case-sensitive string equality on the names in memory.
    /// </summary>
    private bool ExistsMenuName(string MenuName) {
        for (int i = 0; i < MenuDataList.Count; i++) {
            if (MenuDataList[i].Name==MenuName) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Converts a dropdown caption into the value stored in protype. Any caption other than the two
    /// listed maps to "public".
    /// </summary>
    public static string GetTypeValue(string TypeText) {
        string value="public";
        switch(TypeText) {
            case "背景墙":
                value="beijingqiang";
                break;
            case "腰线":
                value="yaoxian";
                break;
        }
        return value;
    }

    /// <summary>
    /// Does the reverse of GetTypeValue for display. Any unlisted value, including "public", maps
    /// to "通用类型".
    /// </summary>
    public static string GetTextType(string Value) {
        string value="通用类型";
        switch(Value) {
            case "beijingqiang":
                value="背景墙";
                break;
            case "yaoxian":
                value="腰线";
                break;
        }
        return value;
    }

    /// <summary>
    /// Returns the index of the first option whose text equals Value, or -1 when none matches.
    /// </summary>
    public static int GetTypeDropdownValue(List<Dropdown.OptionData> options,string Value) {
        for (int i = 0; i < options.Count; i++) {
            if (options[i].text==Value) {
                return i;
            }
        }
        return -1;
    }

    #region 显示产品列表

    /// <summary>
    /// Switches to product management for one category and lists only the products whose ParentId
    /// equals its id. The panel changes only when the entry returned by SearchTool has the
    /// requested id.
    /// </summary>
    private void ShowEditProduct(string MenuId) {
        NavigationText.text="--  产品管理";
        if (CreatProductPanel.activeSelf)
        {
            HideCreatProduct();
        }
        ProductMenuData Pemu=SearchTool.SearchData(MenuDataList, MenuId);
        if (Pemu.Id==MenuId) {
            SelectMenuData=Pemu;
            MenuGridView.ClearGridView();

            MenuNameText.text=Pemu.Name;
            TypeText.text=GetTextType(Pemu.Type);
            ProdiyText.text=Pemu.Prodiy=="0" ? "DIY场景显示" : "DIY场景不显示";

            EditMenuPanel.SetActive(false);
            CreatProductPanel.SetActive(false);
            EditProductPanel.SetActive(true);
            ProductPanel.SetActive(true);

            List<EditProductData> Data = new List<EditProductData>();
            for (int i = 0; i < Products.Count; i++) {
                if (Products[i].ParentId==Pemu.Id) {
                    Data.Add(Products[i]);
                }
            }
            ProductGridView.Items=Data;
        }
    }

    /// <summary>
    /// OldId starts out null, so on the first call the null-versus-empty check is true and the
    /// reset runs. Every call leaves OldId empty, which tells AddProduct to create a new product
    /// instead of editing one.
    /// </summary>
    public void ShowCreatProduct() {
        NavigationText.text="--  添加产品";
        if(OldId!=string.Empty)
        {
            OldId=OldName=OldSize=OldType=string.Empty;
            OldTexture=null;
            ShowImage.sprite=null;
            ShowImage.gameObject.SetActive(false);
            SizeText.text=string.Empty;
            OpneCutBtn.SetActive(false);
            TransBtn.SetActive(false);
            Width.text=string.Empty;
            Height.text=string.Empty;
            ProductName.text=string.Empty;
            // Lets textures released by the reset above be unloaded.
            Resources.UnloadUnusedAssets();
        }

        ProductPanel.SetActive(false);
        CreatProductPanel.SetActive(true);
        // Preselects the product type from the selected category's type.
        ProductType.value=GetTypeDropdownValue(ProductType.options,GetTextType(SelectMenuData.Type));
    }

    /// <summary>
    /// Clears every input, the preview and the cut and transform images, and returns to the product
    /// list. Setting OldId to empty also ends any edit in progress.
    /// </summary>
    public void HideCreatProduct() {
        ProductPanel.SetActive(true);
        CreatProductPanel.SetActive(false);
        CutMask.OriginalImage.texture=null;
        TransPanel.SetActive(false);
        TransMask.OriginalImage.texture=null;
        SizeText.text=string.Empty;

        ShowImage.sprite=null;
        ShowImage.gameObject.SetActive(false);
        ProductName.text=Width.text=Height.text=string.Empty;
        
        OpneCutBtn.SetActive(false);
        TransBtn.SetActive(false);
        OldId=OldName=OldSize=OldType=string.Empty;
        OldTexture=null;
        Width.text=string.Empty;
        Height.text=string.Empty;
        ProductName.text=string.Empty;
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// The viewer hands back the chosen texture through the callback, which shows it as the
    /// preview.
    /// </summary>
    public void OpenImage(GameObject Btn)
    {
        ImageViewer.GetImageForPhoto(delegate(Texture2D Tex)
        {
            SetShowImageSprite(Tex);
        },Btn);
    }

    /// <summary>
    /// A new image enables the cut and transform buttons. The size text shows the texture's pixel
    /// size, for example "尺寸：800x600".
    /// </summary>
    private void SetShowImageSprite(Texture2D Tex) {
        ShowImage.sprite=ImageTool.CreatSprite(Tex);
        ShowImage.gameObject.SetActive(true);
        OpneCutBtn.SetActive(true);
        TransBtn.SetActive(true);
        SizeText.text="尺寸："+ShowImage.sprite.texture.width.ToString()+"x"+ShowImage.sprite.texture.height.ToString();
    }

    /// <summary>
    /// The panel is opened before the image is handed over and closed again if CutMask rejects its
    /// size.
    /// </summary>
    public void OpenCut() {
        CutPanel.SetActive(true);
        if(!CutMask.SetOriginalImage(ShowImage.sprite.texture)){
            CutPanel.SetActive(false);
            UguiMessageBox.Show("提示","图片尺寸不满足切割需求");
        }
    }

    /// <summary>
    /// The cut result becomes the new preview before the cut panel clears its own texture.
    /// </summary>
    public void SaveCut() {
        SetShowImageSprite(CutMask.GetCutTex());
        CancelCut();
        Resources.UnloadUnusedAssets();
    }

    public void CancelCut() {
        CutPanel.SetActive(false);
        CutMask.OriginalImage.texture=null;
    }

    public void OpenTrans() {
        TransPanel.SetActive(true);
        if (!TransMask.SetOriginalImage(ShowImage.sprite.texture, false))
        {
            TransPanel.SetActive(false);
            UguiMessageBox.Show("提示","图片尺寸不满足变换需求");
        }
    }

    /// <summary>
    /// The transformed texture must be read before CancelTrans sets OriginalImage.texture to null.
    /// </summary>
    public void SaveTrans() {
        Texture2D Tex = TransMask.OriginalImage.texture as Texture2D;
        SetShowImageSprite(Tex);
        CancelTrans();
        Resources.UnloadUnusedAssets();
    }

    public void CancelTrans() {
        TransPanel.SetActive(false);
        TransMask.OriginalImage.texture=null;
    }

    #endregion

    /// <summary>
    /// Checks name, width, height and image in that order and shows a message for the first one
    /// missing. An empty OldId creates a new product; any other value updates the product with that
    /// cid. OldId is null until ShowCreatProduct or HideCreatProduct runs, and null takes the
    /// update branch. Width and height go through int.Parse, which throws on non-numeric text.
    /// </summary>
    public void AddProduct()
    {
        if (ProductName.text!=string.Empty) {
            if (Width.text!=string.Empty) {
                if (Height.text!=string.Empty) {
                    if (ShowImage.sprite==null) {
                        UguiMessageBox.Show("提示","请选择产品图片");
                        return;
                    }
                    if (OldId==string.Empty) {
                        // Product names must be unique, but this check is made only when a product
                        // is created.
                        for (int i = 0; i < Products.Count; i++) {
                            if (Products[i].Name==ProductName.text) {
                                UguiMessageBox.Show("提示","产品编号已经存在");
                                return;
                            }
                        }

                        int width = int.Parse(Width.text);
                        int height = int.Parse(Height.text);
                        Texture2D OriTex = ShowImage.sprite.texture;

                        // The base name is a number from 0 to 999 followed by the time with a
                        // 12-hour hour field, for example "42" + "20240101093015" + ".jpg". The
                        // "0" and "1" prefixes make the other two file names.
                        string Name = UnityEngine.Random.Range(0,1000)+System.DateTime.Now.ToString("yyyyMMddhhmmss")+".jpg";
                        string SrcName = "0"+Name;
                        string BigThumbName = "1"+Name;

                        //原图
                        Texture2D Src = ImageTool.ZoomTextureByTexture(OriTex, width, height, false, false);
                        // The image resized to exactly the entered width and height is saved under
                        // the base name, which the XML stores as "puthumb".
                        File.WriteAllBytes(GlobalClass.GetProduct_Path()+"/"+Name, Src.EncodeToJPG(100));

                        //一级缩略图
                        float Scale=Mathf.Max(width/336f,height/336f);
                        Texture2D PutThumb = ImageTool.ZoomTextureByTexture(OriTex, Mathf.FloorToInt(width/Scale), Mathf.FloorToInt(height/Scale), false, false);
                        File.WriteAllBytes(GlobalClass.GetProduct_Path()+"/"+SrcName, PutThumb.EncodeToJPG(100));

                        //二级缩略图
                        float BigThumbScale = Mathf.Max(OriTex.width/1024f,OriTex.height/1024f);
                        if (BigThumbScale>1)
                        {
                            Texture2D BigThumb = ImageTool.ZoomTextureByTexture(OriTex, Mathf.FloorToInt(OriTex.width/BigThumbScale), Mathf.FloorToInt(OriTex.height/BigThumbScale), false, false);
                            File.WriteAllBytes(GlobalClass.GetProduct_Path()+"/"+BigThumbName, BigThumb.EncodeToJPG(100));
                        }
                        else {
                            File.WriteAllBytes(GlobalClass.GetProduct_Path()+"/"+BigThumbName, OriTex.EncodeToJPG(100));
                        }

                        //写xml文档
                        XmlDocument document = new XmlDocument();
                        document.Load(ProductXmlPath);
                        XmlNode Node = document.SelectSingleNode("note");
                        // The id comes from the root counter, which is then increased and saved.
                        // Ids therefore keep growing even after products are deleted.
                        int index = int.Parse(Node.Attributes["index"].Value);
                        string Id = index.ToString();
                        string PName = ProductName.text;
                        string PSrcName = SrcName;
                        string PPutThumbName = Name;
                        string PBigThumbName = BigThumbName;
                        string PParentId = SelectMenuData.Id;
                        string PParentName = SelectMenuData.Name;
                        // Size is saved as "<width>X<height>mm", for example "600X1200mm".
                        // EditItemProduct parses this format back.
                        string PSize = width.ToString()+"X"+height.ToString()+"mm";
                        string PType = GetTypeValue(ProductType.captionText.text);

                        XmlElement Element = document.CreateElement("xml");
                        Element.SetAttribute("cid", Id);
                        Element.SetAttribute("title", PName);
                        Element.SetAttribute("src", PSrcName);
                        Element.SetAttribute("puthumb", PPutThumbName);
                        Element.SetAttribute("bigthumb", PBigThumbName);
                        Element.SetAttribute("parentid", PParentId);
                        Element.SetAttribute("ptitle", PParentName);
                        // New nodes get no "type" attribute.
                        Element.SetAttribute("protype", PType);
                        Element.SetAttribute("size", PSize);

                        Node.AppendChild(Element);
                        index++;
                        Node.Attributes["index"].Value=index.ToString();
                        document.Save(ProductXmlPath);

                        EditProductData epdata = new EditProductData(Id, PName, PSrcName, PPutThumbName, PBigThumbName, PType, PParentId, PParentName, PSize);
                        Products.Add(epdata);

                        HideCreatProduct();

                        // HideCreatProduct runs before the grid update, so the editor is already
                        // closed when the new item appears.
                        ProductGridView.AddItem(epdata);

                        IsAllDefault=false;
                    }
                    else {
                      
                        int width = int.Parse(Width.text);
                        int height = int.Parse(Height.text);
                        Texture2D OriTex = ShowImage.sprite.texture;
                        string newSize = width.ToString()+"X"+height.ToString()+"mm";
                        string Type = GetTypeValue(ProductType.captionText.text);
                        string newName = ProductName.text;
                        // The texture test compares references. The image counts as unchanged only
                        // when the preview still shows the same texture object that
                        // EditItemProduct loaded. If nothing changed, the editor just closes and
                        // no files are written.
                        if (newName==OldName && Type==OldType && OriTex==OldTexture && newSize==OldSize)
                        {

                            HideCreatProduct();
                        }
                        else
                        {
                            // The new image files are written before the old ones are deleted.
                            // File-name collisions between the old and new sets only happen if the
                            // random part and the timestamp both repeat.
                            string Name = UnityEngine.Random.Range(0,1000)+System.DateTime.Now.ToString("yyyyMMddhhmmss")+".jpg";
                            string SrcName = "0"+Name;
                            string BigThumbName = "1"+Name;

                            //原图
                            Texture2D Src = ImageTool.ZoomTextureByTexture(OriTex, width, height, false, false);
                            File.WriteAllBytes(GlobalClass.GetProduct_Path()+"/"+Name, Src.EncodeToJPG(100));

                            //一级缩略图
                            float Scale = Mathf.Max(width/336f, height/336f);
                            Texture2D PutThumb = ImageTool.ZoomTextureByTexture(OriTex, Mathf.FloorToInt(width/Scale), Mathf.FloorToInt(height/Scale), false, false);
                            File.WriteAllBytes(GlobalClass.GetProduct_Path()+"/"+SrcName, PutThumb.EncodeToJPG(100));

                            //二级缩略图
                            float BigThumbScale = Mathf.Max(OriTex.width/1024f, OriTex.height/1024f);
                            if (BigThumbScale>1)
                            {
                                Texture2D BigThumb = ImageTool.ZoomTextureByTexture(OriTex, Mathf.FloorToInt(OriTex.width/BigThumbScale), Mathf.FloorToInt(OriTex.height/BigThumbScale), false, false);
                                File.WriteAllBytes(GlobalClass.GetProduct_Path()+"/"+BigThumbName, BigThumb.EncodeToJPG(100));
                            }
                            else {
                                File.WriteAllBytes(GlobalClass.GetProduct_Path()+"/"+BigThumbName, OriTex.EncodeToJPG(100));
                            }

                            //写xml文档
                            XmlDocument document = new XmlDocument();
                            document.Load(ProductXmlPath);
                            XmlNode Node = document.SelectSingleNode("note");
                            XmlNodeList nodes = Node.ChildNodes;
                            string PSrcName = SrcName;
                            string PPutThumbName = Name;
                            string PBigThumbName = BigThumbName;
                            string PParentId = SelectMenuData.Id;
                            string PParentName = SelectMenuData.Name;
                            string PId = OldId;
                            for (int i = 0; i < nodes.Count; i++)
                            {
                                XmlNode node = nodes[i];
                                // The node is found by cid. Its parentid and ptitle are left as
                                // they are, and the old image files are deleted with any error
                                // ignored.
                                if (node.Attributes["cid"].Value==OldId)
                                {
                                    //删除图片
                                    try
                                    {
                                        string SrcPath = GlobalClass.GetProduct_Path()+"/"+node.Attributes["src"].Value;
                                        string PutThumbPath = GlobalClass.GetProduct_Path()+"/"+node.Attributes["puthumb"].Value;
                                        string BigThumbPath = GlobalClass.GetProduct_Path()+"/"+node.Attributes["bigthumb"].Value;
                                        File.Delete(SrcPath);
                                        File.Delete(PutThumbPath);
                                        File.Delete(BigThumbPath);
                                       
                                    }
                                    catch
                                    { }
                                    //保存xml信息
                                    node.Attributes["title"].Value=newName;
                                    node.Attributes["src"].Value=PSrcName;
                                    node.Attributes["puthumb"].Value=PPutThumbName;
                                    node.Attributes["bigthumb"].Value=PBigThumbName;
                                    node.Attributes["protype"].Value=Type;
                                    node.Attributes["size"].Value=newSize;
                                    // An existing "type" is set to "0", so the next IsDefault call
                                    // returns false.
                                    if (node.Attributes["type"] != null)
                                    {
                                        node.Attributes["type"].Value="0";
                                    }
                                    EditProductData epdata = new EditProductData(PId, newName, PSrcName, PPutThumbName, PBigThumbName, Type, PParentId, PParentName, newSize);
                                    //保存列表中的数据
                                    for (int j = 0; j < Products.Count; j++)
                                    {
                                        // Products is searched by id here rather than by XML
                                        // index.
                                        if (Products[j].Id==epdata.Id)
                                        {
                                            Products[j]=epdata;
                                            break;
                                        }
                                    }
                                    HideCreatProduct();

                                    ProductGridView.UpdateItem(epdata);

                                    break;
                                }
                            }
                            // Saves even when no node matched OldId. In that case the new image
                            // files stay on disk and the file content is unchanged.
                            document.Save(ProductXmlPath);

                            IsAllDefault=false;
                        }
                    }
                }
                else {
                    UguiMessageBox.Show("提示","请输入产品高度");
                }
            }
            else {
                UguiMessageBox.Show("提示","请输入产品宽度");
            }
        }
        else {
            UguiMessageBox.Show("提示","请输入产品编号");
        }
    }

    /// <summary>
    /// Deletes the first product whose cid matches, together with its image files; failed file
    /// deletes are ignored. The same index is removed from Products. Returns false without saving
    /// when no node matches.
    /// </summary>
    public bool DeleteProduct(string ProductId) {
        XmlDocument document = new XmlDocument();
        document.Load(ProductXmlPath);
        XmlNode Node = document.SelectSingleNode("note");
        XmlNodeList nodes=document.SelectNodes("note/xml");
        for (int i = 0; i < nodes.Count; i++)
        {
            XmlNode node=nodes[i];
            if (node.Attributes["cid"].Value==ProductId)
            {
                //删除图片
                try
                {
                    File.Delete(GlobalClass.GetProduct_Path()+"/"+node.Attributes["src"].Value);
                    File.Delete(GlobalClass.GetProduct_Path()+"/"+node.Attributes["puthumb"].Value);
                    File.Delete(GlobalClass.GetProduct_Path()+"/"+node.Attributes["bigthumb"].Value);
                }
                catch
                {}
                Products.RemoveAt(i);
                Node.RemoveChild(node);
                document.Save(ProductXmlPath);
                return true;
            }
        }
        return false;//没找到
    }

    /// <summary>
    /// These fields hold the editing state. An empty OldId means a new product; otherwise the
    /// fields keep the stored values that AddProduct compares with the form to detect changes.
    /// </summary>
    private string OldId;
    private Texture2D OldTexture;
    private string OldName;
    private string OldType;
    private string OldSize;

    /// <summary>
    /// Loads the product's "puthumb" image, which is the full-size resized file, and fills the
    /// form. The loaded texture is kept in OldTexture so AddProduct can tell whether the image was
    /// replaced.
    /// </summary>
    public void EditItemProduct(string ProductId) {
        NavigationText.text="--  修改产品信息";

        XmlDocument document = new XmlDocument();
        document.Load(ProductXmlPath);
        XmlNode Node = document.SelectSingleNode("note");
        XmlNodeList nodes=document.SelectNodes("note/xml");
        for (int i = 0; i < nodes.Count; i++)
        {
            XmlNode node=nodes[i];
            if (node.Attributes["cid"].Value==ProductId)
            {
                string path = GlobalClass.GetProduct_Path()+"/"+node.Attributes["puthumb"].Value;
                OldId=ProductId;
                OldTexture=ImageTool.LoadTexture2DByPath(path,false);
                OldName=node.Attributes["title"].Value;
                OldType=node.Attributes["protype"].Value;
                OldSize=node.Attributes["size"].Value;

                CreatProductPanel.SetActive(true);
                try
                {
                    // The try block swallows parse errors, so a size without an 'X' leaves the
                    // width and height fields as they were. The image is still shown.
                    ProductType.value=GetTypeDropdownValue(ProductType.options, GetTextType(OldType));
                    ProductName.text=OldName;
                    // For "600X1200mm", Width gets "600" and Height gets "1200" once "mm" is
                    // removed.
                    Width.text=OldSize.Split(new char[] {'X'})[0];
                    Height.text=OldSize.Replace("mm","").Split(new char[] {'X'})[1];
                }
                catch { }
                SetShowImageSprite(OldTexture);
            }
        }
    }
}
