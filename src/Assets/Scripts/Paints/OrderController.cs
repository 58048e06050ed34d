/*
 * Drives an order form for a saved plan folder that holds SceneImage.jpg and paving.xml.
 * SetOrderInformation records the folder and starts a coroutine that loads the scene preview,
 * collects the distinct product IDs named in paving.xml and builds one row per matching product in
 * ProductList. Row price events, added rows, deletions and the expenses field all feed
 * CalculateTotal, which caches OrderTotal. The recipient comes from the customer picker or the
 * address editor. Sumbit checks the recipient, the rows and the total, then SumbitNetWork posts
 * the products, both plan files and the form fields, and closes the window on success.
 */
using System;
using System.Collections;
using System.Xml; 
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class OrderController : MonoBehaviour {

	/// <summary>
	/// Set to the first instance that runs Awake; any later instance leaves it unchanged.
	/// </summary>
	public static OrderController Init;
    public RectTransform UIWindows;
	public RectTransform OrderWindows;
	public RectTransform OrderUI;
    public OrderPaving PavingInit;
    Image SceneImage;
	RectTransform ProductList;
    ScrollRect ProductScrollRect;
    Toggle DeleteProductSwitch;
	InputField OtherExpenses;
	Text Total;
	InputField NameInput;
	InputField PhoneInput;
	InputField AddressInput;
    InputField NoteInput;
	Text AddressText;
	GameObject AddressEdit;
	GameObject AddressInformation; 

	/// <summary>
	/// Plan folder and scene number from SetOrderInformation. ShowSceneImage, SumbitNetWork,
	/// ShowPaving and SaveToPicture build file paths from PlanPath, so they expect
	/// SetOrderInformation to have run first.
	/// </summary>
	private string PlanPath = string.Empty;
    private string SceneNumber = string.Empty;

    /// <summary>
    /// Name of the last toggle switched on in ChangeWay, posted as the "shipping" field.
    /// </summary>
    public string Way = "0";	
	/// <summary>
	/// Recipient data filled by SetAddress or the AddCustomer prompt and cleared by EditAddress and
	/// CloseOrderWindows; SumbitNetWork posts these values.
	/// </summary>
	public string CustomerName;
	public string CustomerPhone;
	public string CustomerAddress; 
    /// <summary>
    /// Cached result of the last CalculateTotal; Sumbit tests it for zero and SumbitNetWork posts
    /// it.
    /// </summary>
    public double OrderTotal;

	void Awake () {
		if(Init == null)
		{
			Init = this;
		}
	}

	void Start () {
		// Caches the form widgets by path under OrderWindows; FindChild returns null when a path
		// is missing, so these strings must match the prefab hierarchy.
		SceneImage = OrderWindows.FindChild("Product/SceneImage").GetComponent<Image>();
		ProductList = OrderWindows.FindChild("Product/ProductPanel/Viewport/List").GetComponent<RectTransform>() ;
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
	/// Resets every input and cached value for the next order, switches the recipient area back to
	/// the editor through EditAddress, then hides the order UI and shows UIWindows again.
	/// </summary>
	public void CloseOrderWindows()
	{ 
		SceneImage.sprite = null;
		ClearList(ProductList);
		DeleteProductSwitch.isOn = false;
		OtherExpenses.text = "0";
		Total.text = string.Empty;
		NameInput.text = string.Empty;
		PhoneInput.text = string.Empty;
		AddressInput.text = string.Empty;
        NoteInput.text = string.Empty;
		CustomerName = CustomerPhone = CustomerAddress = string.Empty;
		OrderTotal = 0.0;
		EditAddress();

		OrderWindows.gameObject.SetActive(false);
		OrderUI.gameObject.SetActive(false);
        UIWindows.gameObject.SetActive(true);
	} 

	/// <summary>
	/// Destroy only takes effect at the end of the frame, so DetachChildren is also called to make
	/// childCount drop to zero at once. Without it, rows built right after this call, or a
	/// CalculateTotal, would still count the dying rows.
	/// </summary>
	void ClearList(RectTransform List)
	{
		for(int i = 0 ; i < List.childCount ; ++i)
		{
			Destroy(List.GetChild(i).gameObject);
		}
		List.DetachChildren();
		Resources.UnloadUnusedAssets();
	}


	/// <summary>
	/// Resets unparsable text to "0" so that the double.Parse in CalculateTotal gets a number.
	/// </summary>
	public void OtherExpensesEndEdit()
	{
		double Expenses;
		if (!double.TryParse(OtherExpenses.text, out Expenses)) 
		{
			OtherExpenses.text = "0";
		}
		CalculateTotal();
	}

	/// <summary>
	/// Cuts the text to two decimal places: for "12.345" the dot is at index 2 and 2 &lt; 6 - 2, so
	/// Substring(0, 5) leaves "12.34". A leading zero that is not followed by a dot is dropped:
	/// "05" becomes "5", while "0.5" stays.
	/// </summary>
	public void OtherExpensesEdit()
	{
		if(OtherExpenses.text.Contains("."))
        {
			if(OtherExpenses.text.IndexOf(".") < OtherExpenses.text.Length -2)
            {
				OtherExpenses.text = OtherExpenses.text.Substring (0, OtherExpenses.text.IndexOf (".") + 3);
			}		
		}
        if(OtherExpenses.text.Length > 1 && OtherExpenses.text.Substring(0,1) == "0" && OtherExpenses.text.Substring(1,1) != ".")
        {
            OtherExpenses.text = OtherExpenses.text.Remove(0,1);
        }
	}

    /// <summary>
    /// The button sits on the row's ProductImage, so its parent is the row, whose name is the
    /// product ID. The first catalog node with that cid supplies the preview image path and a
    /// caption; the number and size parts of the caption are added only when non-empty.
    /// </summary>
    void ShowProduct(Button Btn)
    {
        foreach(XmlNode node in GlobalClass.ProductNodes)
        {
            if(node.Attributes["cid"].Value == Btn.transform.parent.name)
            {
                string _PTitle = node.Attributes["title"].Value;
                string _PSize = node.Attributes["size"].Value;
                string _Properties = string.Empty;
                if(!string.IsNullOrEmpty(_PTitle))
                _Properties = "产品编号：" + _PTitle + "        ";
                if(!string.IsNullOrEmpty(_PSize))
                _Properties = _Properties + "产品尺寸：" + _PSize;
                string _ImagePath = "file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["puthumb"].Value);
                uguiShowProduct.Show(_ImagePath, _Properties);
                break;
            }

        }
    }

    public void ShowSceneImage()
    {
        uguiShowProduct.Show("file://" + GlobalClass.EscapeURL(PlanPath + "/SceneImage.jpg"), "场景编号：" + SceneNumber);
    }

    //获取订单信息
    public void SetOrderInformation(string _PlanName, string _SceneNumber, string _PlanPath)
    {
        PlanPath = _PlanPath;
        SceneNumber = _SceneNumber;
        StartCoroutine(CreatOrder(_PlanName, _PlanPath));
    }

	/// <summary>
	/// One frame is yielded after the waiting box opens so it can draw before the loading starts.
	/// </summary>
	IEnumerator CreatOrder (string planName, string planPath) {
        UguiWaitingBox.Show("信息采集中...");
        yield return null;
		//加载效果图

		WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(planPath + "/SceneImage.jpg"));
		yield return LoadTexture;			
		if(string.IsNullOrEmpty(LoadTexture.error))
		{
			Texture2D texture = LoadTexture.texture;
			// Keeps the aspect ratio at a width of 200; for a 1600×900 image, 900 * 200 / 1600 =
			// 112.5, which floors to 112.
			int height = Mathf.FloorToInt( texture.height * 200f / texture.width);
			SceneImage.sprite = ImageTool.LoadSpritSelfZoomByPath(texture, 200, height, true, true, false);
		}

		// Clears rows left from an earlier order before new rows are added.
		ClearList(ProductList);
        string xmlpath = planPath + "/paving.xml";

        WWW LoadXml = new WWW("file://" + GlobalClass.EscapeURL(xmlpath));
		yield return LoadXml;
        if(string.IsNullOrEmpty(LoadXml.error))
        {
            XmlDocument XmLdoc = new XmlDocument();
            XmLdoc.LoadXml(LoadXml.text);
            XmlNodeList PavNodes = XmLdoc.SelectSingleNode("note").ChildNodes;
            // Collects IDs in first-seen order without duplicates. For example, productnames
            // "a$b$" and "b$c" give a, b, c, and the empty piece from a trailing '$' is skipped.
            ArrayList Products = new ArrayList();
            foreach (XmlNode node in PavNodes)
            {
                string[] TempProducts = node.Attributes["productnames"].Value.Split('$');
                for (int i = 0; i < TempProducts.Length; i++)
                {
                    if (TempProducts[i] != string.Empty)
                    {
                        string ProductId = TempProducts[i];
                        if (!Products.Contains(ProductId))
                        {
                            Products.Add(ProductId);
                        }
                    }
                }
            }

            // Each ID gets at most one row, because of the break. IDs whose catalog node has
            // parentid equal to GlobalClass.UserProductPid, or that have no catalog node, get no
            // row. Thumbnails load one after another because each one is yielded.
            for (int i = 0; i < Products.Count; i++)
            {
                string ProductId = Products[i].ToString();
                foreach (XmlNode node in GlobalClass.ProductNodes)
                {
                    if (node.Attributes["cid"].Value == ProductId && node.Attributes["parentid"].Value != GlobalClass.UserProductPid)
                    {
                        GameObject go = Instantiate(Resources.Load("Order/OrderProductBase")) as GameObject;
                        go.name = ProductId;
                        go.transform.SetParent(ProductList, false);
                        go.transform.FindChild("ProductText").GetComponent<Text>().text = "编号：" + node.Attributes["title"].Value + "\n规格：" + node.Attributes["size"].Value;
                        LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value));
                        yield return LoadTexture;
                        if (string.IsNullOrEmpty(LoadTexture.error))
                        {
                            go.transform.Find("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 60, 60, true, true, false);
                        }
                        // Hooks the row into the controller: price changes recompute the total,
                        // tapping the image opens ShowProduct, and the delete button asks through
                        // DeleteProduct.
                        go.GetComponent<OrderProduct>().PriceChange += CalculateTotal;
                        go.transform.FindChild("ProductImage").GetComponent<ButtonClick>().ButtonOnClick += ShowProduct;
                        go.transform.FindChild("DeletePanel/DeleteBtn").GetComponent<ButtonClick>().ButtonOnClick += DeleteProduct;
                        break;
                    }
                }
            }
			// The order windows open only when paving.xml loaded; otherwise the error text is
			// shown and UIWindows is reactivated once the box is dismissed.
			UguiWaitingBox.Close();
			OrderUI.gameObject.SetActive(true);
            OrderWindows.gameObject.SetActive(true);
        }
		else
		{
            UguiWaitingBox.Close();
			UguiMessageBox.Show("提示", LoadXml.error, UguiMessageButtonStyle.Ok, (UguiMessageButton MessageButton)=> {
                UIWindows.gameObject.SetActive(true);
            });
		}
	 }

	/// <summary>
	/// Sums Price × Sum over every row, then adds the expenses. For example, rows 12.5 × 2 and 30 ×
	/// 1 with expenses "10" give 25 + 30 + 10 = 65, shown as "65.00".
	/// </summary>
	public void CalculateTotal()
	{
		double _Total = 0;
		for(int i = 0 ; i < ProductList.childCount ; ++i)
		{
			double singleTotal = ProductList.GetChild(i).GetComponent<OrderProduct>().Price;
			int sum = ProductList.GetChild(i).GetComponent<OrderProduct>().Sum;
			_Total += singleTotal * sum;
		}
		_Total += double.Parse(OtherExpenses.text);
		Total.text = _Total.ToString("0.00"); 
		OrderTotal = _Total;
	}

	/// <summary>
	/// A toggle that is switched on becomes non-interactable, so clicking it again cannot switch it
	/// off. It regains interactivity when it is switched off by other means.
	/// </summary>
	public void ChangeWay(Toggle Tog)
	{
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
	/// Shows or hides the delete panel on every current row. Rows added later are not updated by
	/// this call.
	/// </summary>
	public void SwitchDeleteProduct(Toggle Tog)
	{
		if (Tog.isOn) 
		{
			for(int i = 0 ; i < ProductList.childCount ; ++i)
			{
				ProductList.GetChild(i).FindChild("DeletePanel").gameObject.SetActive(true);
			}
		} 
		else 
		{
			for(int i = 0 ; i < ProductList.childCount ; ++i)
			{
				ProductList.GetChild(i).FindChild("DeletePanel").gameObject.SetActive(false);
			}
		}
	}
	 
    /// <summary>
    /// The row is the button's grandparent. It is unparented before Destroy so that the
    /// CalculateTotal that follows no longer counts it, since Destroy is deferred to the end of the
    /// frame.
    /// </summary>
    private void DeleteProduct(Button Btn)
    {
        UguiMessageBox.Show("提示", "您确定要从列表中删除该产品吗？", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn)=> {
            if (Ubtn == UguiMessageButton.Ok)
            {
                Btn.transform.parent.parent.parent = null;
                Destroy(Btn.transform.parent.parent.gameObject);
                CalculateTotal();
            }
        }
        );
    }

	public void SelectCustomer()
	{
		// The picker's result array is read as name, phone and address, in that order.
		CustomerViewer.Show((string[] Results)=>{
			SetAddress(Results[0], Results[1], Results[2]);
		});
	}

	/// <summary>
	/// Name, phone and address must each be non-empty; the first empty one produces its own prompt.
	/// Whichever button closes the confirm box, the entered data becomes the order recipient and
	/// the information view is shown. Only Ok also posts the customer to the server.
	/// </summary>
	public void AddCustomer()
	{
		if (NameInput.text != string.Empty)
		{
			if (PhoneInput.text != string.Empty)
			{
				if (AddressInput.text != string.Empty)
				{                   
                    UguiMessageBox.Show("提示", "是否将信息添加到客户列表？", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) => {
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
                    }
                    );
				}
				else
				{
					UguiMessageBox.Show("提示","请输入地址");
				}
			}
			else
			{
				UguiMessageBox.Show("提示","请输入联系电话");
			}
		}
		else
		{
			UguiMessageBox.Show("提示","请输入姓名");
		}
	}

	/// <summary>
	/// The response is split on '*'. A first part of "1" means success, and "-1" shows the second
	/// part as the message. Any other value shows a generic failure. On a network error, choosing
	/// Ok resends the same data by calling this method again.
	/// </summary>
	private void AddCustomer(string cName, string cPhone, string cAddress)
	{
		WWWForm postcustomer = new WWWForm();
		postcustomer.AddField("a", "addcustomer");      
		postcustomer.AddField("username", UserDataHelper.User_Name);
        postcustomer.AddField("customername", cName);
        postcustomer.AddField("customerphone", cPhone);
        postcustomer.AddField("customeraddress", cAddress);
		WWW AddCustomerwww = new WWW(GlobalClass.NetworkApi, postcustomer);
		UguiWaitingBox.Show("添加客户中...", AddCustomerwww, (WWW WWWResult)=>{
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                string[] Results = WWWResult.text.Split('*');
                switch (Results[0])
                {
                    case "1":
                        UguiMessageBox.Show("提示", "客户添加成功");
                        break;
                    case "-1":
                        UguiMessageBox.Show("提示", Results[1]);
                        break;
                    default:
                        UguiMessageBox.Show("提示", "系统故障，请重试");
                        break;
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "添加失败，是否重试？", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn)=> {
                    if (Ubtn == UguiMessageButton.Ok)
                    {
                        AddCustomer(cName, cPhone, cAddress);
                    }
                }
                );
            }
        }
        );
	}

	/// <summary>
	/// Clearing the customer fields and showing the editor again means Sumbit will refuse the order
	/// until a recipient is confirmed.
	/// </summary>
	public void EditAddress()
	{
		CustomerName = string.Empty;
		CustomerPhone = string.Empty;
		CustomerAddress = string.Empty;
		AddressInformation.SetActive(false);
		AddressEdit.SetActive(true);
	}

	public void SetAddress(string cName, string cPhone, string cAddress)
	{
		CustomerName = cName;
		CustomerPhone = cPhone;
		CustomerAddress = cAddress;
		AddressText.text = "姓名：" + cName + "    联系电话：" + cPhone + "\n地址：" + cAddress;
		AddressEdit.SetActive(false);
		AddressInformation.SetActive(true);
	}

	/// <summary>
	/// The recipient counts as confirmed only while the information view is active. At least one
	/// row is required, and a total of exactly zero needs an extra confirmation.
	/// </summary>
	public void Sumbit()
	{
		if (AddressInformation.activeSelf) 
		{
			if (ProductList.childCount != 0) 
			{
                if(OrderTotal == 0)
                {
                    UguiMessageBox.Show("提示","该订单合计为‘0’，确定要提交吗？", UguiMessageButtonStyle.OkAndCanel,(UguiMessageButton Ubtn)=> {
                        if(Ubtn == UguiMessageButton.Ok)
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
				UguiMessageBox.Show("提示","请至少选择一个产品");
			}
		} 
		else
		{
            UguiMessageBox.Show("提示","请确定收货信息");
		}                        
	}

    private void SumbitNetWork()
    {
        string products = string.Empty;
        // Builds rows as id*price*sum*note joined by '$', for example "12*9.5*2*red$15*3*1*". A
        // '*' or '$' typed inside a note is not escaped.
        for (int i = 0; i < ProductList.childCount; i++)
        {
            OrderProduct product = ProductList.GetChild(i).GetComponent<OrderProduct>();
            string price = product.Price.ToString();
            string sum = product.Sum.ToString();
            string note = product.Note;                      
            string id = ProductList.GetChild(i).name;
            products += id + "*" + price + "*" + sum + "*" + note;                       
            if (i != ProductList.childCount - 1)
            {
                products += "$";
            }
        }
        // Both plan files are read synchronously from PlanPath while the form is built.
        byte[] _PlanScene = File.ReadAllBytes(PlanPath + "/SceneImage.jpg");
        byte[] _Paving = File.ReadAllBytes(PlanPath + "/paving.xml");

        WWWForm postorder = new WWWForm();
        postorder.AddField("a", "orderadd");
        postorder.AddBinaryData("post", _PlanScene);
        postorder.AddBinaryData("paving", _Paving, "paving.xml");
        postorder.AddField("pro", products);
        postorder.AddField("shipping", Way);
        postorder.AddField("other", OtherExpenses.text);
        postorder.AddField("remaks", NoteInput.text);
        postorder.AddField("sname", CustomerName);
        postorder.AddField("saddress", CustomerAddress);
        postorder.AddField("stel", CustomerPhone);
        postorder.AddField("total", OrderTotal.ToString("0.00")); 
        postorder.AddField("username", UserDataHelper.User_Name);

        WWW OrderSumbit = new WWW(GlobalClass.NetworkApi, postorder);
        UguiWaitingBox.Show("提交订单中...", OrderSumbit, (WWW WWWResult)=> {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
               
                // A "1" reply carries the order number in its second part, after which the form is
                // reset and closed. A "-1" reply shows its second part as the message.
                string[] Results = WWWResult.text.Split('*');
                switch(Results[0])
                {
                    case "1":
                        UguiMessageBox.Show("提示", "订单提交成功。\n订单编号是：" + Results[1]);
                        CloseOrderWindows();
                        break;
                    case "-1":
                        UguiMessageBox.Show("提示", Results[1]);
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
        }
        );
    }

    /// <summary>
    /// Passes the product IDs already listed, taken from the row names, as Hashtable keys to the
    /// picker; the rows it selects come back to AddProductInList.
    /// </summary>
    public void ShowAddProduct()
    {
        Hashtable SelectProducts = new Hashtable();
        for (int i = 0; i < ProductList.childCount; i++)
        {
            SelectProducts.Add(ProductList.GetChild(i).name, null);
        }
        ProductViewer.Show(SelectProducts, AddProductInList);
    }

    public void AddProductInList(ArrayList SelectProducts)
    {
        StartCoroutine(CreatProduct(SelectProducts));
    }

    /// <summary>
    /// Builds rows with the same lookup, filtering and event hooks as CreatOrder, then scrolls to
    /// the bottom, where a normalized position of 0 places the new rows.
    /// </summary>
    IEnumerator CreatProduct(ArrayList SelectProducts)
    {
        UguiWaitingBox.Show("添加中...");
        yield return null;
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
					if(string.IsNullOrEmpty(LoadTexture.error))
					{
						go.transform.Find("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 60, 60, true, true, false);
					}
                    go.GetComponent<OrderProduct>().PriceChange += CalculateTotal;
                    go.transform.FindChild("ProductImage").GetComponent<ButtonClick>().ButtonOnClick += ShowProduct;
                    go.transform.FindChild("DeletePanel/DeleteBtn").GetComponent<ButtonClick>().ButtonOnClick += DeleteProduct;
                    break;
                }
            }
        }
        UguiWaitingBox.Close();
        ProductScrollRect.verticalNormalizedPosition = 0.0f;
    }

    public void ShowPaving()
    {
        PavingInit.LoadPaving(PlanPath);
    }

	public void SaveToPicture()
	{
        // Names the saved image after the last path segment; for PlanPath "C:/plans/Plan01" the
        // name is "Plan01SceneImage". The notice appears only when SaveImage returns true.
        string _ImageName = PlanPath.Split('/')[PlanPath.Split('/').Length - 1] + "SceneImage";
		if(ImageViewer.SaveImage(PlanPath + "/SceneImage.jpg", _ImageName))
        {
            UguiNoticeBox.Show("图片已经保存到相册中");
        }
	}

}
