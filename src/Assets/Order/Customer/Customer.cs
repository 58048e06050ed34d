/*
 * One row of a customer list with swipe-to-reveal buttons and inline editing. A horizontal drag of
 * more than 10 pixels to the left slides ButtonPanel in, and one to the right slides it back. The
 * static ShowCustomerBase holds the row whose panel is open, so another row will not open until it
 * is cleared, and a click on any row closes it. Edit_Click swaps the text labels for input fields,
 * and Save_Click checks and posts changes. A success reply updates the row and the parent
 * CustomerPage before editing ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine.UI;

public class Customer : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerClickHandler
{
    public RectTransform ButtonPanel;

    /// <summary>
    /// Pointer x at drag start; OnEndDrag compares the end x against it.
    /// </summary>
    private float OldX;

    /// <summary>
    /// 是否打开状态
    /// </summary>
    public bool IsShow = false;

    /// <summary>
    /// 有打开的客户单位
    /// </summary>
    public static Customer ShowCustomerBase;

    #region 组件对象

    //Information 3个
    private Text NameText;
    private Text PhoneText;
    private Text AddressText;

    //Edit 3个
    private InputField NameInput;
    private InputField PhoneInput;
    private InputField AddressInput;

    #endregion

    //是否编辑中状态
    public bool IsEdit = false;

    /// <summary>
    /// Children are found by fixed paths, so renaming them in the prefab makes GetComponent throw
    /// here.
    /// </summary>
    void Awake()
    {       
        //Information 3个
        NameText = transform.FindChild("CustomerInformation/NameText").GetComponent<Text>();
        PhoneText = transform.FindChild("CustomerInformation/PhoneText").GetComponent<Text>();
        AddressText = transform.FindChild("CustomerInformation/AddressText").GetComponent<Text>();

        //Edit 3个
        NameInput = transform.FindChild("CustomerEdit/NameInputField").GetComponent<InputField>();
        PhoneInput = transform.FindChild("CustomerEdit/PhoneInputField").GetComponent<InputField>();
        AddressInput = transform.FindChild("CustomerEdit/AddressInputField").GetComponent<InputField>();
    }

    #region 滑动事件接口


    public void OnBeginDrag(PointerEventData eventData)
    {
        OldX = eventData.position.x;
    }

    //在拖动过程
    public void OnDrag(PointerEventData eventData)
    {

    }

    //结束拖动
    public void OnEndDrag(PointerEventData eventData)
    {

        // While editing, swipes neither open nor close the panel.
        if (IsEdit)
            return;

        // Only the net x movement counts: from 300 to 280 is -20 and opens the panel, while from
        // 300 to 305 is inside the ±10 dead zone and does nothing.
        float endX = eventData.position.x;

        //当往右边移动
        if (endX - OldX > 10)
        {
            if (IsShow)
            {
                // IsShow and ShowCustomerBase are cleared only when the 0.3 s slide finishes, so
                // during the slide the row still counts as open.
                ButtonPanel.DOAnchorPos(new Vector2(0, 0), 0.3f, true).OnComplete(()=> { ButtonPanel.gameObject.SetActive(false);
                    IsShow = false;
                    ShowCustomerBase = null;
                }); ;
            }
        }
        else if (endX - OldX < -10)
        {
            //当如果没有打开的情况
            if (!IsShow && ShowCustomerBase == null)
            {
                // The panel is activated before sliding so the motion is visible; it moves to
                // minus its own width, e.g. width 200 gives x -200.
                ButtonPanel.gameObject.SetActive(true);
                ButtonPanel.DOAnchorPos(new Vector2(-ButtonPanel.sizeDelta.x, 0), 0.3f, true).OnComplete(()=> { IsShow = true;
                    ShowCustomerBase = this;
                });
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Unity's bool conversion is false for a null or destroyed row. A click on any row closes
        // whichever row is open.
        if (ShowCustomerBase && ShowCustomerBase.IsShow)
        {
            // The open row is captured in a local, so the completion callback acts on that row
            // even if ShowCustomerBase changes meanwhile.
            Customer Opened = ShowCustomerBase;
            Opened.ButtonPanel.DOAnchorPos(new Vector2(0, 0), 0.3f, true).OnComplete(() => {
                Opened.ButtonPanel.gameObject.SetActive(false);
                Opened.IsShow = false;
                ShowCustomerBase = null;
            }); ;
        }
    }

    #endregion

    #region 编辑按钮

    //开始编辑的时候，先隐藏按钮
    public void Edit_Click()
    {
        // Unlike a swipe, this closes the panel instantly without a tween and releases
        // ShowCustomerBase.
        transform.FindChild("CustomerInformation").gameObject.SetActive(false);
        transform.FindChild("CustomerEdit").gameObject.SetActive(true);

        //先赋予修改的值
        NameInput.text = NameText.text;
        PhoneInput.text = PhoneText.text;
        AddressInput.text = AddressText.text;

        ButtonPanel.gameObject.SetActive(false);
        ButtonPanel.anchoredPosition = new Vector2(0, 0);
        IsShow = false;
        ShowCustomerBase = null;
        IsEdit = true;
    }

    public void EndEdit_Click()
    {
        transform.FindChild("CustomerInformation").gameObject.SetActive(true);
        transform.FindChild("CustomerEdit").gameObject.SetActive(false);

        // The inputs are cleared so the next Edit_Click fills them again from the labels.
        NameInput.text = string.Empty;
        PhoneInput.text = string.Empty;
        AddressInput.text = string.Empty;
        IsEdit = false;
    }


    /// <summary>
    /// 编辑状态，按了删除，或者按了发票直接原来弹出的刷子，如果有弹开需要隐藏
    /// </summary>
    public void HideEdit()
    {
        // Resets the panel at once, without a tween, for use while editing.
        ButtonPanel.anchoredPosition = new Vector2(0, 0);
        ButtonPanel.gameObject.SetActive(false);
        IsShow = false;
        ShowCustomerBase = null;
    }

    public void Save_Click()
    {
        // Checks name, then phone, then address; the first empty one shows its message. No request
        // is sent when all three match the current labels.
        if (NameInput.text != string.Empty)
        {
            if (PhoneInput.text != string.Empty)
            {
                if (AddressInput.text != string.Empty)
                {
                    //当数据改变了，那么才提交
                    if ((NameInput.text != NameText.text)
                        || (PhoneInput.text != PhoneText.text)
                        || (AddressInput.text != AddressText.text))
                    {
                        // The row's GameObject name is sent as the customer id.
                        SaveNetwork(gameObject.name, NameInput.text, PhoneInput.text, AddressInput.text);
                    }
                    else
                        UguiMessageBox.Show("提示", "信息没有变动");
                }
                else
                    UguiMessageBox.Show("提示", "请输入地址");
            }
            else
                UguiMessageBox.Show("提示", "请输入联系电话");
        }
        else
            UguiMessageBox.Show("提示", "请输入姓名");

    }


    #region 网络部分

    //提交时候的网络
    void SaveNetwork(string Id, string cName, string cPhone, string cAddress)
    {
        WWWForm form = new WWWForm();
        form.AddField("a", "editcustomer");
        form.AddField("id", Id);
        form.AddField("customername", cName);
        form.AddField("customerphone", cPhone);
        form.AddField("customeraddress", cAddress);
        WWW Request = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("保存中...", Request, (WWW WWWResult) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                // The reply is split on '*': "1" means success, and "-1*text" shows text as the
                // message; any other first part gets a generic failure message.
                var data = WWWResult.text.Split('*');
                switch (data[0])
                {
                    case "1":
                        UguiMessageBox.Show("提示", "保存成功");
                        NameText.text = cName;
                        PhoneText.text = cPhone;
                        AddressText.text = cAddress;
                        // The row's grandparent must carry a CustomerPage, which is told about the
                        // new values.
                        transform.parent.parent.GetComponent<CustomerPage>().UpdateItem(gameObject, cName, cPhone, cAddress);

                        // Runs after the labels are updated, because it clears the inputs that
                        // held the new values.
                        EndEdit_Click();
                        break;
                    case "-1":
                        UguiMessageBox.Show("提示", data[1]);
                        break;
                    default:
                        UguiMessageBox.Show("提示", "系统故障，请重试");
                        break;
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "网络连接错误");
            }
        });
    }

    #endregion
    #endregion
}
