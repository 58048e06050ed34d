/*
 * Drives the order (shopping-cart) window that sits beside a plan window: it builds a product list
 * from a plan's paving.xml, keeps a running total, collects consignee details and posts the order
 * to the network API. SetOrderInformation starts the CreatOrder coroutine, which fills the list
 * and then shows the order window. Each product row is a prefab instance named after its product
 * id, and that name is how rows are matched back to product nodes and sent to the server. Price
 * changes, other expenses and row deletions all feed CalculateTotal, whose result Sumbit checks
 * and SumbitNetWork sends. CloseOrderWindows resets every field and hands control back to the plan
 * window.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

/// <summary>
/// 装修设计控制器
/// </summary>
public class ManageOrderController : MonoBehaviour
{
    /// <summary>
    /// 初始化
    /// </summary>
    public static ManageOrderController Init;
    /// <summary>
    /// 规划界面
    /// </summary>
    public RectTransform PlanWindows;
    /// <summary>
    /// 购物车界面
    /// </summary>
    public RectTransform OrderWindows;

    /// <summary>
    /// Thumbnail of the plan's scene image; CloseOrderWindows clears it and CreatOrder refills it.
    /// </summary>
    private Image SceneImage;

    /// <summary>
    /// Parent of the product rows; its children are the order, so totals, submission and the
    /// add-product filter all iterate over them.
    /// </summary>
    private RectTransform ProductList;
    /// <summary>
    /// Scrolled to the bottom after products are added so the new rows come into view.
    /// </summary>
    private ScrollRect ProductScrollRect;
    /// <summary>
    /// Delete-mode toggle; it is forced off on close and before adding products.
    /// </summary>
    private Toggle DeleteProductSwitch;

    /// <summary>
    /// Other expenses; the text is kept parseable as a number because CalculateTotal calls
    /// double.Parse on it.
    /// </summary>
    private InputField OtherExpenses;
    private Text Total;

    /// <summary>
    /// Editor fields for a consignee typed by hand; AddCustomer reads them once all three are
    /// non-empty.
    /// </summary>
    private InputField NameInput;
    private InputField PhoneInput;
    private InputField AddressInput;
    private InputField NoteInput;

    /// <summary>
    /// The read-only consignee summary and the editor are shown one at a time; Sumbit treats an
    /// active summary as confirmed delivery details.
    /// </summary>
    private Text AddressText;
    private GameObject AddressEdit;
    private GameObject AddressInformation;

    /// <summary>
    /// 收货人
    /// </summary>
    public string CustomerName;
    /// <summary>
    /// 收货人手机
    /// </summary>
    public string CustomerPhone;
    /// <summary>
    /// 收货地址
    /// </summary>
    public string CustomerAddress;
    /// <summary>
    /// 订单合计
    /// </summary>
    public double OrderTotal;

    /// <summary>
    /// Folder of the current plan, holding SceneImage.jpg and paving.xml; it is set by
    /// SetOrderInformation and read when previewing, submitting and saving.
    /// </summary>
    private string PlanPath = string.Empty;
    /// <summary>
    /// Shown in the scene preview caption only.
    /// </summary>
    private string SceneNumber = string.Empty;

    /// <summary>
    /// 货运方式“0：物流；1：自提”
    /// </summary>
    public string Way = "0";

    /// <summary>
    /// Keeps the first instance as the static Init; later instances do not replace it.
    /// </summary>
    private void Awake()
    {
        // Only the first instance to wake is registered.
        if (Init == null)
        {
            Init = this;
        }
    }

    // Use this for initialization
    void Start()
    {
        // Looks up every control by its path under OrderWindows, so the hierarchy names must match
        // these strings; the other methods use these references and assume Start has already run.
        SceneImage = OrderWindows.FindChild("Product/SceneImage").GetComponent<Image>();

        ProductList = OrderWindows.FindChild("Product/ProductPanel/Viewport/List").GetComponent<RectTransform>();
        ProductScrollRect = OrderWindows.FindChild("Product/ProductPanel").GetComponent<ScrollRect>();
        DeleteProductSwitch = OrderWindows.FindChild("Product/ProductEditor/DeleteProductBtn").GetComponent<Toggle>();

        OtherExpenses = OrderWindows.FindChild("Other/Expenses/ExpensesInputField").GetComponent<InputField>();
        Total = OrderWindows.FindChild("Other/Total/TotalText").GetComponent<Text>();

        NameInput = OrderWindows.FindChild("Other/Address/AddressEditor/NameInputField").GetComponent<InputField>();
        PhoneInput = OrderWindows.FindChild("Other/Address/AddressEditor/PhoneInputField").GetComponent<InputField>();
        AddressInput = OrderWindows.FindChild("Other/Address/AddressEditor/AddressInputField").GetComponent<InputField>();
        NoteInput = OrderWindows.FindChild("Other/NoteInputField").GetComponent<InputField>();

        AddressText = OrderWindows.FindChild("Other/Address/AddressInformation/AddressText").GetComponent<Text>();
        AddressEdit = OrderWindows.FindChild("Other/Address/AddressEditor").gameObject;
        AddressInformation = OrderWindows.FindChild("Other/Address/AddressInformation").gameObject;
    }

    /// <summary>
    /// 关闭购物车界面
    /// </summary>
    public void CloseOrderWindows()
    {
        // Resets the window to its empty state: no image, no rows, delete mode off, zero expenses,
        // blank inputs and totals.
        SceneImage.sprite = null;

        // Rows are detached at once inside ClearList, so the list is already empty for the next
        // order.
        ClearList(ProductList);
        DeleteProductSwitch.isOn = false;

        // Resetting to "0" rather than empty keeps the double.Parse in CalculateTotal valid.
        OtherExpenses.text = "0";
        Total.text = string.Empty;

        NameInput.text = string.Empty;
        PhoneInput.text = string.Empty;
        AddressInput.text = string.Empty;
        NoteInput.text = string.Empty;

        CustomerName = CustomerPhone = CustomerAddress = string.Empty;
        OrderTotal = 0;
        // Clears the consignee fields again and brings the address editor back in place of the
        // summary.
        EditAddress();

        // Hiding the order window and showing the plan window is the last step, after the state is
        // reset.
        OrderWindows.gameObject.SetActive(false);
        PlanWindows.gameObject.SetActive(true);
    }

    /// <summary>
    /// 清空产品列表
    /// </summary>
    /// <param name="List"></param>
    void ClearList(RectTransform List)
    {
        // Destroy only takes effect at the end of the frame, so the loop can index children
        // without them shifting.
        for (int i = 0; i < List.childCount; i++)
        {
            Destroy(List.GetChild(i).gameObject);
        }
        // Detaching makes childCount zero right away; without it, code that runs in the same frame
        // would still count the doomed rows in totals or submissions.
        List.DetachChildren();
        // Frees textures and sprites left unreferenced by the destroyed rows.
        Resources.UnloadUnusedAssets();
    }

    #region 其他费用
    /// <summary>
    /// 其他费用确认
    /// </summary>
    public void OtherExpensesEndEdit()
    {
        // Runs when editing ends: any text that does not parse, including an empty field, becomes
        // "0", and then the total is recomputed.
        double Expenses;
        if (!double.TryParse(OtherExpenses.text, out Expenses))
        {
            OtherExpenses.text = "0";
        }
        CalculateTotal();
    }

    /// <summary>
    /// 其他费用输入
    /// </summary>
    public void OtherExpensesEdit()
    {
        // Cuts the text to two decimal places while typing: for "12.345" the dot is at index 2 and
        // 2 < 5 - 2, so it becomes "12.34"; "12.3" and "12.34" stay unchanged.
        if (OtherExpenses.text.Contains(".") && OtherExpenses.text.IndexOf(".") < OtherExpenses.text.Length - 2)
        {
            OtherExpenses.text = OtherExpenses.text.Substring(0, OtherExpenses.text.IndexOf(".") + 3);
        }
        // Drops one leading zero unless a dot follows it, so "05" becomes "5" while "0.5" stays;
        // "005" loses only one zero per edit.
        if (OtherExpenses.text.Length > 1 && OtherExpenses.text.Substring(0, 1) == "0" && OtherExpenses.text.Substring(1, 1) != ".")
        {
            OtherExpenses.text = OtherExpenses.text.Remove(0, 1);
        }
    }
    #endregion

    #region 产品&场景区域
    /// <summary>
    /// 显示产品预览
    /// </summary>
    /// <param name="Btn">按钮控件</param>
    void ShowProduct(Button Btn)
    {
        // The clicked button is the row's ProductImage, so its parent's name is the row's product
        // id; the first product node with that cid gives the preview.
        foreach (XmlNode node in GlobalClass.ProductNodes)
        {
            if (node.Attributes["cid"].Value == Btn.transform.parent.name)
            {
                string title = node.Attributes["title"].Value;
                string size = node.Attributes["size"].Value;
                string infotext = string.Empty;//产品信息文本
                // Each part appears only when its attribute is non-empty, with eight spaces
                // between them when both are present.
                if (!string.IsNullOrEmpty(title)) { infotext = "产品编号：" + title + "        "; }
                if (!string.IsNullOrEmpty(size)) { infotext = infotext + "产品尺寸：" + size; }

                // The preview uses the node's puthumb image, not the src image used for the row
                // thumbnail.
                string path = "file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["puthumb"].Value);
                uguiShowProduct.Show(path, infotext);
                break;
            }
        }
    }

    /// <summary>
    /// 显示场景图预览
    /// </summary>
    public void ShowSceneImage()
    {
        // Depends on PlanPath and SceneNumber from the last SetOrderInformation call.
        uguiShowProduct.Show("file://" + GlobalClass.EscapeURL(PlanPath + "/SceneImage.jpg"), "场景编号：" + SceneNumber);
    }
    #endregion
    /// <summary>
    /// 从规划界面初始化当前位置信息
    /// </summary>
    /// <param name="_PlanName">方案名</param>
    /// <param name="_SceneNumber">场景编号</param>
    /// <param name="_PlanPath">场景图位置</param>
    public void SetOrderInformation(string _PlanName, string _SceneNumber, string _PlanPath)
    {
        // Stores the plan location for later preview, submission and saving, then builds the order
        // asynchronously.
        PlanPath = _PlanPath;
        SceneNumber = _SceneNumber;
        StartCoroutine(CreatOrder(_PlanName, _PlanPath));
    }

    /// <summary>
    /// 从规划界面初始化当前位置信息
    /// </summary>
    /// <param name="planName">方案名</param>
    /// <param name="planPath">方案位置</param>
    IEnumerator CreatOrder(string planName, string planPath)
    {
        // Yielding one frame lets the waiting box show before the loads start.
        UguiWaitingBox.Show("信息采集中...");
        yield return null;

        //获取场景图内容
        WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(planPath + "/SceneImage.jpg"));
        // A failed scene image load is skipped silently and the order still continues.
        yield return LoadTexture;
        if ((string.IsNullOrEmpty(LoadTexture.error)))
        {
            // Scales the thumbnail to 200 pixels wide while keeping the aspect ratio: an 800x600
            // image gives 600 * 200 / 800 = 150.
            int height = Mathf.FloorToInt(LoadTexture.texture.height * 200f / LoadTexture.texture.width);
            SceneImage.sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 200, height,true,true,false);
        }

        // Old rows are removed before the new plan's products are added.
        ClearList(ProductList);
        string xmlpath = planPath + "/paving.xml";
        WWW LoadXml = new WWW("file://" + GlobalClass.EscapeURL(xmlpath));
        yield return LoadXml;
        if (string.IsNullOrEmpty(LoadXml.error))
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(LoadXml.text);
            // Every child of the root note element has a productnames attribute listing product
            // ids separated by '$'.
            XmlNodeList pavnodes = xmldoc.SelectSingleNode("note").ChildNodes;
            ArrayList Products = new ArrayList();
            foreach (XmlNode node in pavnodes)
            {
                // Empty pieces are skipped and repeats keep only their first position, so "A$$B$A"
                // gives A then B.
                string[] TempProducts = node.Attributes["productnames"].Value.Split(new char[] { '$' });
                for (int i = 0; i < TempProducts.Length; i++)
                {
                    if (TempProducts[i] != string.Empty)
                    {
                        string ProductId = TempProducts[i];
                        if (Products.Contains(ProductId) == false)
                        {
                            Products.Add(ProductId);
                        }
                    }
                }
            }

            // Each id makes at most one row, from the first matching catalogue node whose parentid
            // is not UserProductPid; ids with no such node get no row.
            for (int i = 0; i < Products.Count; i++)
            {
                string ProductId = Products[i].ToString();
                foreach (XmlNode node in GlobalClass.ProductNodes)
                {
                    if (node.Attributes["cid"].Value == ProductId && node.Attributes["parentid"].Value != GlobalClass.UserProductPid)
                    {
                        // Row setup: named by product id, placed under the list without keeping
                        // world position, then labelled with title and size.
                        GameObject go = Instantiate(Resources.Load("Order/OrderProductBase")) as GameObject;
                        go.name = ProductId;
                        go.transform.SetParent(ProductList, false);

                        go.transform.FindChild("ProductText").GetComponent<Text>().text = "编号：" + node.Attributes["title"].Value + "\n规格：" + node.Attributes["size"].Value;

                        LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value));
                        // Thumbnails load one after another, pausing the coroutine for each
                        // product.
                        yield return LoadTexture;
                        if (string.IsNullOrEmpty(LoadTexture.error))
                        {
                            go.transform.Find("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 60, 60, true, true, false);
                        }

                        // Wiring the row's price event, image click and delete button here is what
                        // lets totals, previews and deletes work for rows built from the plan.
                        go.GetComponent<OrderProduct>().PriceChange += new OrderProduct.PriceChangeEventHandler(CalculateTotal);
                        go.transform.FindChild("ProductImage").GetComponent<ButtonClick>().ButtonOnClick += new ButtonClick.ButtonClickEventHandler(ShowProduct);
                        go.transform.FindChild("DeletePanel/DeleteBtn").GetComponent<ButtonClick>().ButtonOnClick += new ButtonClick.ButtonClickEventHandler(DeleteProduct);
                        break;
                    }
                }
            }

            // The order window is shown only when paving.xml loaded; otherwise the error is shown
            // and the plan window comes back once the message is dismissed.
            UguiWaitingBox.Close();
            OrderWindows.gameObject.SetActive(true);
        }
        else
        {
            UguiWaitingBox.Close();
            UguiMessageBox.Show("提示", LoadXml.error, UguiMessageButtonStyle.Ok, (Ubtn) => { PlanWindows.gameObject.SetActive(true); });
        }
    }

    #region 购物车编辑
    /// <summary>
    /// 计算合计
    /// </summary>
    public void CalculateTotal()
    {
        // Sums price times quantity over the rows now in the list, then adds other expenses: 12.5
        // x 2 + 30 x 1 + 5 gives "60.00".
        double total = 0;
        for (int i = 0; i < ProductList.childCount; i++)
        {
            double priceCost = ProductList.GetChild(i).GetComponent<OrderProduct>().Price;
            int sum = ProductList.GetChild(i).GetComponent<OrderProduct>().Sum;
            total += priceCost * sum;
        }

        total += double.Parse(OtherExpenses.text);
        Total.text = total.ToString("0.00");
        // OrderTotal changes only here and on close, so it stays 0 until something triggers a
        // recalculation.
        OrderTotal = total;
    }

    /// <summary>
    /// 切换货运方式
    /// </summary>
    /// <param name="Tog">当前控件</param>
    public void ChangeWay(Toggle Tog)
    {
        // The checked toggle is locked so it cannot be unchecked directly, and its GameObject name
        // becomes Way, which is sent as the shipping field.
        if (Tog.isOn)
        {
            Tog.interactable = false;
            Way = Tog.name;
        }
        else
        {
            Tog.interactable = true;
        }
    }

    /// <summary>
    /// 切换产品列表删除模式
    /// </summary>
    /// <param name="Tog">当前控件</param>
    public void SwitchDeleteProduct(Toggle Tog)
    {
        // Shows or hides the DeletePanel on each row that is in the list right now.
        if (Tog.isOn)
        {
            for (int i = 0; i < ProductList.childCount; i++)
            {
                ProductList.GetChild(i).FindChild("DeletePanel").gameObject.SetActive(true);
            }
        }
        else
        {
            for (int i = 0; i < ProductList.childCount; i++)
            {
                ProductList.GetChild(i).FindChild("DeletePanel").gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 从购物车列表中删除产品
    /// </summary>
    /// <param name="Btn">当前控件</param>
    void DeleteProduct(Button Btn)
    {
        // Removal happens only after the user confirms.
        UguiMessageBox.Show("提示", "您确定要从列表中删除该产品吗？", UguiMessageButtonStyle.OkAndCanel, (Ubtn) => {
            if (Ubtn == UguiMessageButton.Ok)
            {
                // The button sits in DeletePanel inside the row, so parent.parent is the row;
                // detaching it first keeps the deferred Destroy from leaving it counted by
                // CalculateTotal.
                Btn.transform.parent.parent.parent = null;
                Destroy(Btn.transform.parent.parent.gameObject);
                CalculateTotal();
            }
        });
    }
    #endregion

    #region 收货人信息修改
    /// <summary>
    /// 调出选择客户列表
    /// </summary>
    public void SelectCustomer()
    {
        // The viewer returns name, phone and address at indexes 0, 1 and 2.
        CustomerViewer.Show((Results) =>
        {
            SetAddress(Results[0], Results[1], Results[2]);
        });
    }

    /// <summary>
    /// 添加客户
    /// </summary>
    public void AddCustomer()
    {
        // Checks name, then phone, then address, and only the first empty field is reported.
        if (NameInput.text != string.Empty)
        {
            if (PhoneInput.text != string.Empty)
            {
                if (AddressInput.text != string.Empty)
                {
                    // Either button accepts the typed details into the order and shows the
                    // summary; only Ok also saves them to the server's customer list.
                    UguiMessageBox.Show("提示", "是否将信息添加到客户列表？", UguiMessageButtonStyle.OkAndCanel, (Ubtn) =>
                    {
                        CustomerName = NameInput.text;
                        CustomerPhone = PhoneInput.text;
                        CustomerAddress = AddressInput.text;

                        AddressText.text = "姓名：" + NameInput.text + "    联系电话：" + PhoneInput.text + "\n地址：" + AddressInput.text;

                        AddressEdit.SetActive(false);
                        AddressInformation.SetActive(true);

                        if (Ubtn == UguiMessageButton.Ok)
                        {
                            AddCustomer(CustomerName, CustomerPhone, CustomerAddress);
                        }
                    });
                }
                else
                {
                    UguiMessageBox.Show("提示", "请输入地址");
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "请输入联系电话");
            }
        }
        else
        {
            UguiMessageBox.Show("提示", "请输入姓名");
        }
    }

    /// <summary>
    /// 提交客户信息
    /// </summary>
    /// <param name="cName">姓名</param>
    /// <param name="cPhone">手机号码</param>
    /// <param name="cAddress">地址</param>
    void AddCustomer(string cName, string cPhone, string cAddress)
    {
        // Posts an addcustomer request for the current user; the reply is split on '*': "1" means
        // success, "-1" has its message in the second part, and anything else is a generic
        // failure.
        WWWForm form = new WWWForm();
        form.AddField("a", "addcustomer");
        form.AddField("username", UserDataHelper.User_Name);
        form.AddField("customername", cName);
        form.AddField("customerphone", cPhone);
        form.AddField("customeraddress", cAddress);

        WWW http = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("添加客户中...", http, (WWWResult) =>
        {
            UguiWaitingBox.Close();

            if (string.IsNullOrEmpty(WWWResult.error))
            {
                string[] result = WWWResult.text.Split('*');
                switch (result[0])
                {
                    case "1":
                        UguiMessageBox.Show("提示", "客户添加成功");
                        break;
                    case "-1":
                        UguiMessageBox.Show("提示", result[1]);
                        break;
                    default:
                        UguiMessageBox.Show("提示", "系统故障，请重试");
                        break;
                }
            }
            else
            {
                // On a network error the user may retry, which resends the same values through
                // this method.
                UguiMessageBox.Show("提示", "添加失败，是否重试？", UguiMessageButtonStyle.OkAndCanel, (Ubtn) =>
                {
                    if (Ubtn == UguiMessageButton.Ok)
                    {
                        AddCustomer(cName, cPhone, cAddress);
                    }
                });
            }
        });
    }

    /// <summary>
    /// 修改收货地址
    /// </summary>
    public void EditAddress()
    {
        // Clearing the customer fields and showing the editor means Sumbit refuses the order until
        // details are confirmed again.
        CustomerName = string.Empty;
        CustomerPhone = string.Empty;
        CustomerAddress = string.Empty;
        AddressInformation.SetActive(false);
        AddressEdit.SetActive(true);
    }

    /// <summary>
    /// 设置收货人信息
    /// </summary>
    /// <param name="cName">姓名</param>
    /// <param name="cPhone">联系电话</param>
    /// <param name="cAddress">地址</param>
    public void SetAddress(string cName, string cPhone, string cAddress)
    {
        // Used by the customer picker; it fills the fields and shows the summary, just as
        // AddCustomer's dialog does.
        CustomerName = cName;
        CustomerPhone = cPhone;
        CustomerAddress = cAddress;

        AddressText.text = "姓名：" + cName + "    联系电话：" + cPhone + "\n地址：" + cAddress;

        AddressEdit.SetActive(false);
        AddressInformation.SetActive(true);
    }
    #endregion

    #region 提交订单
    /// <summary>
    /// 订单提交
    /// </summary>
    public void Sumbit()
    {
        // Checks in order: confirmed consignee, at least one row, then a prompt when the total is
        // exactly zero.
        if (AddressInformation.activeSelf)
        {
            if (ProductList.childCount != 0)
            {
                // A zero OrderTotal can also mean no recalculation has happened since the window
                // opened, and this prompt covers that case as well.
                if (OrderTotal == 0)
                {
                    UguiMessageBox.Show("提示", "该订单合计为‘0’，确定要提交吗？", UguiMessageButtonStyle.OkAndCanel, (Ubtn) =>
                    {
                        if (Ubtn == UguiMessageButton.Ok)
                        {
                            SumbitNetWork();
                        }
                    });
                }
                else
                {
                    SumbitNetWork();
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "请至少选择一个产品");
            }

        }
        else
        {
            UguiMessageBox.Show("提示", "请确定收货信息");
        }
    }

    /// <summary>
    /// 提交网络
    /// </summary>
    void SumbitNetWork()
    {

        // Encodes each row as id*price*quantity*note, with rows joined by '$', for example
        // "A1*12.5*2*$B7*30*1*gift".
        string products = string.Empty;
        for (int i = 0; i < ProductList.childCount; i++)
        {
            OrderProduct product = ProductList.GetChild(i).GetComponent<OrderProduct>();

            string pricetext = product.Price.ToString();
            string sumtext = product.Sum.ToString();
            string notetext = product.Note;
            string proid = ProductList.GetChild(i).name;
            products = products + proid + "*" + pricetext + "*" + sumtext + "*" + notetext;

            if (i != ProductList.childCount - 1)
            {
                products = products + "$";
            }
        }

        // The scene image and paving.xml are read from the plan folder and uploaded with the
        // order.
        byte[] sceneImage = File.ReadAllBytes(PlanPath + "/SceneImage.jpg");
        byte[] paving = File.ReadAllBytes(PlanPath + "/paving.xml");

        WWWForm form = new WWWForm();
        form.AddField("a", "orderadd");
        form.AddBinaryData("post", sceneImage);
        form.AddBinaryData("paving", paving, "paving.xml");
        form.AddField("pro", products);
        form.AddField("shipping", Way);
        form.AddField("other", OtherExpenses.text);
        form.AddField("remaks", NoteInput.text);
        form.AddField("sname", CustomerName);
        form.AddField("saddress", CustomerAddress);
        form.AddField("stel", CustomerPhone);
        // The total is sent from OrderTotal, not worked out again from the rows.
        form.AddField("total", OrderTotal.ToString("0.00"));
        form.AddField("username", UserDataHelper.User_Name);

        Debug.Log("post:" + sceneImage.Length.ToString() + "\npro:" + products + "\nshipping:" + Way + "\nother:" + OtherExpenses.text + "\nremaks:" + NoteInput.text + "\nsname:" + CustomerName + "\nsaddress:" + CustomerAddress + "\nstel:" + CustomerPhone + "\ntotal:" + OrderTotal.ToString() + "\nusername:" + UserDataHelper.User_Name);

        WWW http = new WWW(GlobalClass.NetworkApi, form);
        // The reply uses the same '*' format as adding a customer; on success the second part is
        // the order number and the window is reset and closed.
        UguiWaitingBox.Show("提交订单中...", http, (WWWResult) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                string[] result = WWWResult.text.Split('*');
                switch (result[0])
                {
                    case "1":
                        UguiMessageBox.Show("提示", "订单提交成功。\n订单编号是：" + result[1]);
                        CloseOrderWindows();
                        break;
                    case "-1":
                        UguiMessageBox.Show("提示", result[1]);
                        break;
                    default:
                        UguiMessageBox.Show("提示", "系统故障，请重试");
                        break;
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "网络连接错误，请重试");
            }
        });
    }
    #endregion

    #region 添加产品
    /// <summary>
    /// 显示添加产品列表
    /// </summary>
    public void ShowAddProduct()
    {
        // Delete mode is turned off before the picker opens.
        DeleteProductSwitch.isOn = false;

        // The keys are the names of the rows already in the list, so the viewer knows which
        // products are already selected; the values are unused.
        Hashtable SelectProducts = new Hashtable();
        for (int i = 0; i < ProductList.childCount; i++)
        {
            SelectProducts.Add(ProductList.GetChild(i).name, null);
        }

        ProductViewer.Show(SelectProducts, AddProductInList);

    }

    /// <summary>
    /// 添加产品到列表
    /// </summary>
    /// <param name="SelectProducts">选择的产品</param>
    void AddProductInList(ArrayList SelectProducts)
    {
        // Rows are built in a coroutine because each thumbnail load yields.
        StartCoroutine(CreatProduct(SelectProducts));
    }

    /// <summary>
    /// 生成新加入的产品
    /// </summary>
    /// <param name="SelectProducts"></param>
    IEnumerator CreatProduct(ArrayList SelectProducts)
    {
        // Adds rows to the current list in the same way CreatOrder does, with the same catalogue
        // match, skip rule and event wiring.
        UguiWaitingBox.Show("添加中...");

        for (int i = 0; i < SelectProducts.Count; i++)
        {
            string ProductId = SelectProducts[i].ToString();
            foreach (XmlNode node in GlobalClass.ProductNodes)
            {
                if (node.Attributes["cid"].Value == ProductId && node.Attributes["parentid"].Value != GlobalClass.UserProductPid)
                {
                    GameObject go = Instantiate(Resources.Load("Order/OrderProductBase")) as GameObject;
                    go.name = ProductId;
                    go.transform.SetParent(ProductList, false);

                    go.transform.FindChild("ProductText").GetComponent<Text>().text = "编号：" + node.Attributes["title"].Value + "\n规格：" + node.Attributes["size"].Value;

                    WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value));
                    yield return LoadTexture;
                    if (string.IsNullOrEmpty(LoadTexture.error))
                    {
                        go.transform.Find("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 60, 60, true, true, false);
                    }

                    go.GetComponent<OrderProduct>().PriceChange += new OrderProduct.PriceChangeEventHandler(CalculateTotal);
                    go.transform.FindChild("ProductImage").GetComponent<ButtonClick>().ButtonOnClick += new ButtonClick.ButtonClickEventHandler(ShowProduct);
                    go.transform.FindChild("DeletePanel/DeleteBtn").GetComponent<ButtonClick>().ButtonOnClick += new ButtonClick.ButtonClickEventHandler(DeleteProduct);

                    break;
                }
            }
        }
        // A vertical normalized position of 0 is the bottom, where the new rows were appended.
        UguiWaitingBox.Close();
        ProductScrollRect.verticalNormalizedPosition = 0;
    }
    #endregion

    /// <summary>
    /// 保存场景图到设备
    /// </summary>
    public void SaveToPicture()
    {
        // The saved image is named after the last segment of PlanPath plus "SceneImage", so
        // ".../P01" gives "P01SceneImage"; a notice appears only if SaveImage returns true.
        string name = PlanPath.Split('/')[PlanPath.Split('/').Length - 1] + "SceneImage";
        if (ImageViewer.SaveImage(PlanPath + "/SceneImage.jpg", name))
        {
            UguiNoticeBox.Show("图片已经保存到相册中");
        }
    }
}
