using UnityEngine;
using System.IO;
using DG.Tweening;
using DG.Tweening.Core;

public class ManageMenu : MonoBehaviour
{
    public RectTransform FilterPanel = null;
    public GameObject FilterBlocker = null;

    private bool AnimPlay = false;

    public MyTreeView TreeViewMenu = null;
    public RectTransform ContentPanel = null;
    private GameObject ShowContentObject = null;

    private void Awake()
    {
        if (UserDataHelper.Role == "5")
            TreeViewMenu.MenuText = Resources.Load("Manage/ManageMenuFree") as TextAsset;
    }

    private void Start()
    {
        GlobalClass.SetProductMenuAndContent();
    }

    public void ShowFilterPanel()
    {
        if (AnimPlay)
            return;
        AnimPlay = true;
        FilterPanel.gameObject.SetActive(true);
        FilterBlocker.SetActive(true);
        FilterPanel.DOAnchorPosX(-FilterPanel.sizeDelta.x + 50.0f, 0.3f).OnComplete(
            () =>
            {
                AnimPlay = false;
            });
    }

    public void HideFilterPanel()
    {
        if (AnimPlay)
            return;
        AnimPlay = true;
        FilterPanel.DOAnchorPosX(50.0f, 0.3f).OnComplete(
            () =>
            {
                AnimPlay = false;
                FilterBlocker.SetActive(false);
                FilterPanel.gameObject.SetActive(false);
            });
    }

    public void MenuStart(MyTreeView Tree)
    {
        this.LoadAsset(Tree.FristSelectItemId);
    }

    public void Help_Click()
    {
        HelpController.HelpShow("ManageHelp");
    }

    public void Menu_Click(MyTreeView Tree)
    {
        if (Tree.SelectItem.HaveChild)
            return;
        this.LoadAsset(Tree.SelectItem.Data.Id);
    }

    private void LoadAsset(string name)
    {
        switch (name)
        {
            case "Plan":
                {
                    if (UserDataHelper.Permissions.Substring(0, 1) == "0")
                    {
                        UguiMessageBox.Show("提示", "您的账号没有该功能权限，是否获取权限？", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) =>
                        {
#if UNITY_STANDALONE
                            if (Ubtn == UguiMessageButton.Ok)
                                Application.OpenURL(GlobalClass.UpdateUrl);
#endif
                        });
                        return;
                    }

                    Destroy(this.ShowContentObject);
                    if (Resources.Load("Manage/Plan"))
                    {
                        GameObject Item = Instantiate(Resources.Load("Manage/Plan")) as GameObject;
                        Item.name = "Plan";
                        Item.transform.SetParent(this.ContentPanel, false);
                        this.ShowContentObject = Item;

                        Item.transform.localScale = new Vector3(1, 1, 1);
                        Item.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
                        Item.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);

                        //加载我的方案
                        Item.GetComponent<ManagePaving>().GetLocalPlan();
                    }
                    else
                        UguiMessageBox.Show("提示", "功能正在开发中...");
                    break;
                }

            case "JSQManage":
                {
                    Destroy(this.ShowContentObject);
                    if (Resources.Load("Manage/JSQPanel"))
                    {
                        GameObject Item = Instantiate(Resources.Load("Manage/JSQPanel")) as GameObject;
                        Item.name = "JSQPanel";
                        Item.transform.SetParent(this.ContentPanel, false);
                        this.ShowContentObject = Item;

                        Item.transform.localScale = new Vector3(1, 1, 1);
                        Item.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
                        Item.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
                        Item.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                    }
                    else
                        UguiMessageBox.Show("提示", "功能正在开发中...");
                    break;
                }
            case "allOrder":
            case "0Order":
            case "1Order":
            case "2Order":
            case "3Order":
            case "4Order":
            case "5Order":
            case "6Order":
            case "7Order":
            case "8Order":
                {
                    Destroy(this.ShowContentObject);
                    if (Resources.Load("Manage/OrderManage"))
                    {
                        GameObject Item = Instantiate(Resources.Load("Manage/OrderManage")) as GameObject;
                        Item.name = "OrderManage";
                        Item.transform.SetParent(this.ContentPanel, false);
                        this.ShowContentObject = Item;

                        Item.transform.localScale = new Vector3(1, 1, 1);
                        Item.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
                        Item.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
                        Item.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                        Item.GetComponent<ManageOrderAdmin>().GetOrder(name.Replace("Order", string.Empty));
                    }
                    else
                        UguiMessageBox.Show("提示", "功能正在开发中...");
                    break;
                }
            default:
                {
                    if (name == "DIYMode" && UserDataHelper.Permissions.Substring(2, 1) == "0")
                    {
                        UguiMessageBox.Show("提示", "您的账号没有该功能权限，是否获取权限？", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) =>
                        {
#if UNITY_STANDALONE
                            if (Ubtn == UguiMessageButton.Ok)
                                Application.OpenURL(GlobalClass.UpdateUrl);
#endif
                        });
                        return;
                    }

                    Destroy(this.ShowContentObject);
                    if (Resources.Load("Manage/" + name))
                    {
                        GameObject Item = Instantiate(Resources.Load("Manage/" + name)) as GameObject;
                        Item.name = name;
                        Item.transform.SetParent(this.ContentPanel, false);
                        this.ShowContentObject = Item;

                        Item.transform.localScale = new Vector3(1, 1, 1);
                        Item.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
                        Item.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
                        Item.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                    }
                    else
                        UguiMessageBox.Show("提示", "功能正在开发中...");
                    break;
                }
        }
    }

    public void CleraCache()
    {
        try
        {
            Directory.Delete(GlobalClass.GetApp_Temp(), true);
            UguiMessageBox.Show("提示", "清理完毕");
        }
        catch { }
    }

    public void ShowJSQ()
    {
        JSQView.Show();
    }

}
