/*
 * Opens a customer picker. Show instantiates the CustomerCanvas prefab, stores the callback and
 * requests the list with a POST of a=customerlist and the user name. The XML reply's note element
 * has children whose id, name, phone and address attributes become CustomerData rows for CPage.
 * Picking a row calls back with name, phone and address, then destroys the window.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Xml;

/// <summary>
/// 选择客户窗口：从服务器取用户的客户列表，选中后回调 [0]姓名 [1]电话 [2]地址
/// </summary>
public class CustomerViewer : MonoBehaviour
{
    public CustomerPage CPage;
    /// <summary>
    /// 没有客户时的提示
    /// </summary>
    public GameObject NullText;

    private UnityAction<string[]> CallBack;

    public static void Show(UnityAction<string[]> _callback)
    {
        GameObject go = Instantiate(Resources.Load("CustomerCanvas")) as GameObject;
        go.name = "CustomerCanvas";
        CustomerViewer Viewer = go.GetComponent<CustomerViewer>();
        Viewer.CallBack = _callback;
        Viewer.GetNetCustomer();
    }

    //联网获取客户列表
    private void GetNetCustomer()
    {
        WWWForm form = new WWWForm();
        form.AddField("a", "customerlist");
        form.AddField("username", UserDataHelper.User_Name);
        WWW www = new WWW(GlobalClass.NetworkApi, form);
        // The lambda runs when the request finishes, and it closes the waiting box first in both
        // branches.
        UguiWaitingBox.Show("获取客户中...", www, (WWW WWWResult) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                // A missing note element or a missing attribute throws and lands in the catch. The
                // message box then shows, and the page keeps its previous items.
                try
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(WWWResult.text);
                    XmlNodeList nodes = xDoc.SelectSingleNode("note").ChildNodes;
                    ArrayList Customers = new ArrayList();
                    foreach (XmlNode node in nodes)
                    {
                        Customers.Add(new CustomerData(node.Attributes["id"].Value, node.Attributes["name"].Value,
                            node.Attributes["phone"].Value, node.Attributes["address"].Value));
                    }
                    // The empty-list hint is shown only when note has no children.
                    NullText.SetActive(nodes.Count == 0);
                    CPage.SetItems(Customers);
                }
                catch { UguiMessageBox.Show("提示", "服务器故障，请重试"); }
            }
            else
            {
                UguiMessageBox.Show("提示", "网络连接失败");
            }
        });
    }

    /// <summary>
    /// 选择这一行的客户
    /// </summary>
    public void Select_Click(GameObject Item)
    {
        CustomerData Data = CPage.GetCustomer(Item);
        // The callback runs before the window is destroyed, with the array ordered name, phone,
        // address.
        CallBack(new string[] { Data.CustomerName, Data.CustomerPhone, Data.CustomerAddress });
        Close();
    }

    public void Close()
    {
        Destroy(gameObject);
    }
}
