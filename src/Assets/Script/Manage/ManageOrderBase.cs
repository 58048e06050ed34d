/*
 * Holds one order row of the list. SetOrderInformation stores the order's values in public fields
 * and writes them to the row's texts and image, and Clear blanks both.
 * ManageOrderAdmin.GetOrderInformation later reads these public fields to fill its detail panel,
 * so they must be set before a row is clicked. Child controls are looked up lazily on first use.
 */
using UnityEngine;
using UnityEngine.UI;

public class ManageOrderBase : MonoBehaviour
{
    //ui 面板
    private Text OrderNumberText = null, OrderTimeText = null, OrderWayText = null;
    private Text OrderTotalText = null;
    private Text OrderPayText = null;
    private Text CustomerNameText = null,CustomerPhoneText = null, CustomerAddressText = null;
    private Text OrderStateText = null;
    private Image OrderImage;
    //缓冲数据
    public string OrderNumber, OrderTime, OrderWay, OrderTotal, OrderPay, OrderState, CustomerName, CustomerPhone, CustomerAddress;
    public Sprite MinImage;
    public string BigImage;

    /// <summary>
    /// Looks up the child controls once. OrderImage is assigned last, so a non-null OrderImage
    /// marks the lookup as done.
    /// </summary>
    public void GetUIControls()
    {
        if (this.OrderImage == null)
        {
            OrderNumberText = this.transform.FindChild("OrderNumber").GetComponent<Text>();
            OrderTimeText = this.transform.FindChild("Information/TimeText").GetComponent<Text>();
            OrderWayText = this.transform.FindChild("Information/WayText").GetComponent<Text>();
            OrderTotalText = this.transform.FindChild("Information/TotalText").GetComponent<Text>();
            OrderPayText = this.transform.FindChild("Information/PayText").GetComponent<Text>();
            OrderStateText = this.transform.FindChild("Information/StateText").GetComponent<Text>();

            CustomerNameText = this.transform.FindChild("Information/CustomerNameText").GetComponent<Text>();
            CustomerPhoneText = this.transform.FindChild("Information/CustomerPhoneText").GetComponent<Text>();
            CustomerAddressText = this.transform.FindChild("Information/CustomerAddressText").GetComponent<Text>();

            OrderImage = this.transform.FindChild("OrderImage").GetComponent<Image>();
        }
    }

    public void SetOrderInformation(string _orderNumber, string _orderTime, string _orderWay, string _orderTotal, string _orderPay, string _orderState,
                                                string _customerName, string _customerPhone, string _customerAddress, Sprite _image,string _bigImage)
    {
        GetUIControls();
        this.OrderNumber = _orderNumber;
        this.OrderTime = _orderTime;
        // Way code "0" becomes the logistics label. Every other value, including an empty one,
        // becomes the pickup label.
        this.OrderWay = _orderWay == "0" ? "物流" : "自提";
        this.OrderTotal = _orderTotal;
        this.OrderPay = _orderPay;
        this.OrderState = _orderState;
        this.CustomerName = _customerName;
        this.CustomerPhone = _customerPhone;
        this.CustomerAddress = _customerAddress;
        this.MinImage = _image;
        this.BigImage = _bigImage;

        OrderImage.sprite = _image;
        OrderNumberText.text = this.OrderNumber;
        OrderTimeText.text = "下单时间：" + this.OrderTime;
        OrderWayText.text = "提货方式：" + this.OrderWay;
        OrderTotalText.text = "合计：" + this.OrderTotal;
        OrderPayText.text = "实际付款：" + this.OrderPay;
        OrderStateText.text = "订单状态：" + ConversionState(_orderState);
        CustomerNameText.text = "姓名：" + this.CustomerName;
        CustomerPhoneText.text = "电话：" + this.CustomerPhone;
        CustomerAddressText.text = "地址：" + this.CustomerAddress;

        // The delete button is shown only for states 0, 1 and 7. Any other code, including an
        // unknown one, hides it.
        if (_orderState == "0" || _orderState == "1"||_orderState=="7")
            this.transform.FindChild("Edit/DeleteBtn").gameObject.SetActive(true);
        else
            this.transform.FindChild("Edit/DeleteBtn").gameObject.SetActive(false);
    }

    /// <summary>
    /// Same mapping as ManageOrderAdmin's, but without "all". An unknown code gives an empty label
    /// after the prefix.
    /// </summary>
    private string ConversionState(string _orderState)
    {
        string state = string.Empty;
        switch (_orderState)
        {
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

    public void Clear()
    {
        // Runs the lookup first, so Clear also works on a row that was never filled.
        GetUIControls();
        OrderImage.sprite = null;
        OrderNumberText.text = string.Empty;
        OrderTimeText.text = string.Empty;
        OrderWayText.text = string.Empty;
        OrderTotalText.text = string.Empty;
        OrderPayText.text = string.Empty;
        CustomerNameText.text = string.Empty;
        CustomerPhoneText.text = string.Empty;
        CustomerAddressText.text = string.Empty;
        OrderStateText.text = string.Empty;

        OrderNumber = string.Empty;
        OrderTime = string.Empty;
        OrderWay = string.Empty;
        OrderTotal = string.Empty;
        OrderPay = string.Empty;
        OrderState = string.Empty;
        CustomerName = string.Empty;
        CustomerPhone = string.Empty;
        CustomerAddress = string.Empty;
        MinImage = null;
        BigImage = string.Empty;
    }
}
