/*
 * Shows a list of orders fetched from the server, filtered by state and search text, and a detail
 * view for one order. GetOrder is called by ManageMenu with the menu id minus "Order", so "3Order"
 * gives "3" and "allOrder" gives "all". It records the state, labels it, and posts an orderlist
 * request whose XML reply becomes OrderData objects for OPage. ShowInformation swaps the list
 * panel for the detail panel, fills the header from the clicked row's ManageOrderBase, then posts
 * orderinfo and builds product rows in a coroutine. CloseInformation empties the detail panel and
 * returns to the list.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using UnityEngine.UI;

public class ManageOrderAdmin : MonoBehaviour
{
    public InputField SelectInput = null;
    public OrderPage OPage = null;
    public Text TypeText = null;
    public RectTransform ProductList = null;
    public GameObject OrderWindows = null;
    public GameObject OrderInformation = null;
    public GameObject NullText = null;
    //图片订单小图 订单有关信息
    private Image SceneImage; private Text NumberText, TimeText, WayText, OtherExpensesText;
    private Text TotalText, PayText, StateText, NameAndPhoneText, AddressText, NoteText;
    /// <summary>
    /// Large-image location copied from the clicked row in GetOrderInformation and given to
    /// uguiShowProduct by ShowBigImage. It is reset to empty when the detail closes.
    /// </summary>
    private string BigImage = string.Empty;
    //当前查看分类
    public string State = "all";
    //方案查看
    public ManageOrderPaving PavingInit = null;
    /// <summary>
    /// Plan file linked to the open order, taken from the xml node's paving attribute. It is empty
    /// when the order has none, and null until a detail has been loaded.
    /// </summary>
    private string PavingFilePath;
    //搜索
    private string SelectText = string.Empty;

    /// <summary>
    /// Each path is relative to OrderInformation. A missing child makes FindChild return null, so
    /// the GetComponent call throws here.
    /// </summary>
    private void Start()
    {
        SceneImage = this.OrderInformation.transform.FindChild("OrderPanel/Product/SceneImage").GetComponent<Image>();
        NumberText = this.OrderInformation.transform.FindChild("OrderPanel/Other/NumberText").GetComponent<Text>();
        TimeText = this.OrderInformation.transform.FindChild("OrderPanel/Other/TimeText").GetComponent<Text>();
        WayText = this.OrderInformation.transform.FindChild("OrderPanel/Other/WayText").GetComponent<Text>();
        OtherExpensesText = this.OrderInformation.transform.FindChild("OrderPanel/Other/OtherExpensesText").GetComponent<Text>();
        TotalText = this.OrderInformation.transform.FindChild("OrderPanel/Other/TotalText").GetComponent<Text>();
        PayText = this.OrderInformation.transform.FindChild("OrderPanel/Other/PayText").GetComponent<Text>();
        StateText = this.OrderInformation.transform.FindChild("OrderPanel/Other/StateText").GetComponent<Text>();
        NameAndPhoneText = this.OrderInformation.transform.FindChild("OrderPanel/Other/NameAndPhoneText").GetComponent<Text>();
        AddressText = this.OrderInformation.transform.FindChild("OrderPanel/Other/AddressText").GetComponent<Text>();
        NoteText = this.OrderInformation.transform.FindChild("OrderPanel/Other/NoteText").GetComponent<Text>();
    }

    /// <summary>
    /// Maps a state code to its label. "all" is accepted because it is a list filter. Any unknown
    /// code gives an empty string, so the label shows only its prefix.
    /// </summary>
    private string ConversionState(string _orderState)
    {
        string state = string.Empty;
        switch (_orderState)
        {
            case "all":
                state = "全部订单";
                break;
            case "0":
                state = "订单确认中";
                break;
            case "1":
                state = "未付款";
                break;
            case "2":
                state = "已付款";
                break;
            case "3":
                state = "处理中";
                break;
            case "4":
                state = "已发货";
                break;
            case "5":
                state = "已收货";
                break;
            case "6":
                state = "退货";
                break;
            case "7":
                state = "已完成";
                break;
            case "8":
                state = "异常订单";
                break;
        }
        return state;
    }

    //获取订单列表
    public void GetOrder(string _state)
    {
        // The stored state is sent with every later refresh, so UpdateDate and Select keep the
        // current category.
        this.State = _state;
        this.TypeText.text = "当前分类：" + ConversionState(_state);

        GetNetOrder();
    }

    private void GetNetOrder()
    {
        //联网更新订单数据
        WWWForm form = new WWWForm();
        // The request carries the action name, the logged-in user, the state filter and the search
        // box text. The search text is read from SelectInput, not from SelectText.
        form.AddField("a", "orderlist");
        form.AddField("username", UserDataHelper.User_Name);
        form.AddField("state", this.State);
        form.AddField("select", this.SelectInput.text);

        WWW OrderInfo = new WWW(GlobalClass.NetworkApi, form);
        // The callback gets the finished WWW and closes the waiting box first, so any message
        // below appears without it.
        UguiWaitingBox.Show("获取数据中...", OrderInfo, (WWW WWWResult) =>
        {
            UguiWaitingBox.Close();
            //网络连接失败检查
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                // A parse failure jumps to the catch and shows a server-fault message, and OPage
                // gets no list. This includes a missing attribute, because the indexer returns
                // null and .Value throws.
                try
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(WWWResult.text);
                    // Expected reply: a note root whose children each describe one order through
                    // attributes.
                    XmlNodeList nodes = xDoc.SelectSingleNode("note").ChildNodes;
                    System.Collections.ArrayList OrderDatas = new System.Collections.ArrayList();
                    // The empty-list hint follows the raw child count and is set before any node
                    // is parsed.
                    this.NullText.SetActive(nodes.Count == 0);
                    foreach (XmlNode node in nodes)
                    {
                        string _id = node.Attributes["id"].Value;        //id
                        string _orderid = node.Attributes["orderid"].Value;    //订单编号
                        string _time = node.Attributes["time"].Value;      //下单时间
                        string _total = node.Attributes["total"].Value;      //合计
                        string _paid = node.Attributes["paid"].Value;       //支付
                        string _state = node.Attributes["state"].Value;      //订单状态
                        string _shipping = node.Attributes["shipping"].Value;  //配送方式
                        string _remaks = node.Attributes["remaks"].Value;    //备注
                        string _minthumb = node.Attributes["minthumb"].Value;  //小图
                        string _thumb = node.Attributes["thumb"].Value;    //大图
                        string _username = node.Attributes["username"].Value;  //用户名
                        string _phone = node.Attributes["phone"].Value;     //用户电话
                        string _address = node.Attributes["address"].Value;   //用户地址

                        //添加到列表
                        OrderDatas.Add(new OrderData(_id, _orderid, _time, _total, _paid, _state, _shipping, _remaks, _minthumb, _thumb, _username, _phone, _address));
                    }
                    // OPage gets the whole list in one call, only after every node has parsed.
                    this.OPage.SetItems(OrderDatas);
                }
                catch { UguiMessageBox.Show("提示", "服务器故障，请重试"); }
            }
            else
                UguiMessageBox.Show("提示", "网络连接失败");
        });
    }

    /// <summary>
    /// Sends the list request again with the stored State and the current search text.
    /// </summary>
    public void UpdateDate()
    {
        GetNetOrder();
    }

    //触发搜索
    public void Select(InputField InputText)
    {
        // Only a changed string sends a request, so submitting the same text twice does nothing. A
        // first search with an empty box also does nothing, because SelectText starts empty.
        if (InputText.text != this.SelectText)
        {
            this.SelectText = InputText.text;
            UpdateDate();
        }
    }

    //查看订单详细
    public void ShowInformation(GameObject Item)
    {
        // The panels are swapped before the request, so the detail panel is already shown while
        // the waiting box runs.
        this.OrderWindows.SetActive(false);
        this.OrderInformation.SetActive(true);

        GetOrderInformation(Item);
    }

    private void GetOrderInformation(GameObject Item)
    {
        //联网更新订单数据
        WWWForm form = new WWWForm();
        form.AddField("a", "orderinfo");
        // The clicked row's GameObject name is sent as the order id, so list rows must be named by
        // id.
        form.AddField("id", Item.name);

        WWW OrderInfo = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("获取数据中...", OrderInfo, (WWW WWWResult) =>
        {
            UguiWaitingBox.Close();
            //网络连接失败检查
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(WWWResult.text);
                XmlNodeList nodes = xDoc.SelectSingleNode("note").ChildNodes;

                // The header comes from the row's cached ManageOrderBase fields, not from this
                // reply. The reply only supplies the nodes that CreatProducts handles. OrderWay is
                // already text there, while OrderState is still a code and is converted here.
                ManageOrderBase OrderData = Item.GetComponent<ManageOrderBase>();
                SceneImage.sprite = OrderData.MinImage;
                NumberText.text = "订单编号：" + OrderData.OrderNumber;
                TimeText.text = "下单时间：" + OrderData.OrderTime;
                WayText.text = "提货方式：" + OrderData.OrderWay;
                TotalText.text = "合计：" + OrderData.OrderTotal;
                PayText.text = "实际付款：" + OrderData.OrderPay;
                StateText.text = "订单状态：" + ConversionState(OrderData.OrderState);
                NameAndPhoneText.text = "姓名：" + OrderData.CustomerName + "       联系电话：" + OrderData.CustomerPhone;
                AddressText.text = "地址：" + OrderData.CustomerAddress;
                BigImage = OrderData.BigImage;
                // The rows are built in a coroutine because each product waits for its thumbnail
                // file to load.
                StartCoroutine(this.CreatProducts(nodes));

            }
            else
                UguiMessageBox.Show("提示", "网络连接错误");
        });
    }

    /// <summary>
    /// Walks the orderinfo children in order. Each pro node becomes one product row, and the xml
    /// node fills in other fees, the linked plan and the remark. A pro whose proid matches no cid
    /// in GlobalClass.ProductNodes produces no row.
    /// </summary>
    private IEnumerator CreatProducts(XmlNodeList nodes)
    {
        WWW LoadTexture = null;
        //从订单列表中取出产品编号
        foreach (XmlNode node in nodes)
        {
            //获取产品订单
            if (node.Name == "pro")
            {
                //取出产品编号
                string ProductId = node.Attributes["proid"].Value;
                //从产品目录找出产品订单
                foreach (XmlNode pnode in GlobalClass.ProductNodes)
                {
                    // Only the first catalog entry with this cid is used, because of the break
                    // below.
                    if (pnode.Attributes["cid"].Value == ProductId)
                    {
                        //添加产品列表Item
                        GameObject Item = Instantiate(Resources.Load("Manage/OrderProductBase")) as GameObject;
                        // The row is named by product id because ShowProduct reads this name back
                        // through the image button's parent.
                        Item.name = ProductId;
                        Item.transform.SetParent(ProductList, false);
                        //读取信息（编号、规格、价格、数量、备注）
                        Item.transform.FindChild("ProductText").GetComponent<Text>().text = "编号：" + pnode.Attributes["title"].Value
                                                                                            + "\n规格：" + pnode.Attributes["size"].Value;
                        Item.transform.FindChild("PeiceText").GetComponent<Text>().text = node.Attributes["price"].Value;
                        Item.transform.FindChild("SumText").GetComponent<Text>().text = node.Attributes["number"].Value;
                        Item.transform.FindChild("NoteText").GetComponent<Text>().text = node.Attributes["remaks"].Value;

                        //读取小图
                        LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + pnode.Attributes["src"].Value));
                        // Waits for this thumbnail before moving to the next product. On a load
                        // error the row keeps the prefab's image but still gets the click handler.
                        yield return LoadTexture;
                        if (string.IsNullOrEmpty(LoadTexture.error))
                            Item.transform.Find("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 60, 60, true, true, false);

                        //添加点击事件
                        Item.transform.FindChild("ProductImage").GetComponent<ButtonClick>().ButtonOnClick += this.ShowProduct;
                        break;
                    }
                }
            }
            else if (node.Name == "xml")
            {
                //其他费用
                OtherExpensesText.text = "其他费用：" + node.Attributes["other"].Value;
                //方案关联
                PavingFilePath = node.Attributes["paving"] != null ? node.Attributes["paving"].Value : string.Empty;
                //备注
                NoteText.text = "备注：" + node.Attributes["remaks"].Value;
            }
        }

        UguiWaitingBox.Close();
    }

    /// <summary>
    /// Finds the catalog entry whose cid equals the clicked button's parent name, which is the row
    /// name set in CreatProducts. It then shows that entry's puthumb image with a caption. An empty
    /// title or size is left out; for example, an empty size leaves only the number label and its
    /// trailing spaces.
    /// </summary>
    private void ShowProduct(Button Btn)
    {
        foreach (XmlNode pnode in GlobalClass.ProductNodes)
        {
            if (pnode.Attributes["cid"].Value == Btn.transform.parent.name)
            {
                //编号
                string title = pnode.Attributes["title"].Value;
                //副编号
                string size = pnode.Attributes["size"].Value;
                //文字
                string content = string.Empty;
                if (!string.IsNullOrEmpty(title))
                    content = "产品编号：" + title + "        ";
                if (!string.IsNullOrEmpty(size))
                    content += "产品尺寸：" + size;

                string url = "file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + pnode.Attributes["puthumb"].Value);
                uguiShowProduct.Show(url, content);
                break;
            }
        }
    }

    /// <summary>
    /// Shows the large image of the order opened last. It is empty after CloseInformation.
    /// </summary>
    public void ShowBigImage()
    {
        uguiShowProduct.Show(BigImage, string.Empty);
    }

    /// <summary>
    /// Blanks every detail text and product row so the next order starts empty, then swaps back to
    /// the list panel.
    /// </summary>
    public void CloseInformation()
    {
        //清空
        SceneImage.sprite = null;
        NumberText.text = string.Empty;
        TimeText.text = string.Empty;
        WayText.text = string.Empty;
        TotalText.text = string.Empty;
        PayText.text = string.Empty;
        NameAndPhoneText.text = string.Empty;
        StateText.text = string.Empty;
        AddressText.text = string.Empty;
        BigImage = string.Empty;
        OtherExpensesText.text = string.Empty;
        NoteText.text = string.Empty;
        ClearList(this.ProductList);
        Resources.UnloadUnusedAssets();

        this.OrderWindows.SetActive(true);
        this.OrderInformation.SetActive(false);
    }

    /// <summary>
    /// Destroy waits until the end of the frame, so childCount stays fixed during the loop and
    /// every child is reached. DetachChildren then empties the list at once, so new rows are not
    /// mixed with ones still being destroyed.
    /// </summary>
    private void ClearList(RectTransform List)
    {
        //清空
        for (int i = 0; i < List.childCount; i++)
            Destroy(List.GetChild(i).gameObject);
        List.DetachChildren();
        Resources.UnloadUnusedAssets();
    }

    //查看方案
    public void ShowPaving()
    {
        // Passes whatever path the last detail load left, which can be empty or null.
        PavingInit.LoadPaving(this.PavingFilePath);
    }

    //语音识别
    public void ASR(InputField CallBackField)
    {
        ASRController.Show(CallBackField);
    }
}
