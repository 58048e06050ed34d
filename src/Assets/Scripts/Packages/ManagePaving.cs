/*
 * Builds the paving view for a saved plan. LoadPaving starts a coroutine that reads "paving.xml"
 * from the plan folder and groups its child nodes into an ordered set keyed by objectname. For
 * each entry it creates a PavingBase card holding one PackageBase row per product node whose cid
 * matches an id in the entry. Rows are added one frame apart, and each row's image is loaded
 * before the row is placed. Clicking a row image calls ShowProduct, which finds the product again
 * through the row's name, while BackPlanList and GetLocalPlan return to and refill the plan list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ManagePaving : MonoBehaviour
{
    public GameObject PackageWindows;
    public GameObject PlanWindows;
    public RectTransform PavingList;
    public GameObject NullText;
    /// <summary>
    /// Set in Awake to the first instance that wakes; PlanPage.ShowProductList calls LoadPaving
    /// through it.
    /// </summary>
    public static ManagePaving UserPaving;

    void Awake()
    {
        // A later instance leaves the existing reference in place, so only the first one is
        // reachable through the static field.
        if (UserPaving == null)
        {
            UserPaving = this;
        }
    }

    //加载铺贴
    public void LoadPaving(string dirPath)
    {
        // The folder is a plan folder, such as the one PlanPage.ShowProductList builds from
        // GetUserPlan_Path and the plan name.
        string xmlpath = dirPath + "/paving.xml";
        StartCoroutine(CreatPavingInformation(xmlpath));
    }

    //生成方案
    IEnumerator CreatPavingInformation(string xmlpath)
    {
        ClearList(PavingList); //清空列表
        // Moving the content back to 0,0 shows the new cards from the top instead of at the old
        // scroll position.
        PavingList.anchoredPosition = new Vector2(0, 0); //重置列表滚动条
        WWW LoadXml = new WWW("file://" + GlobalClass.EscapeURL(xmlpath));
        yield return LoadXml; //加载XML
        // On a load error the list stays empty, but control still reaches the window switch at the
        // end.
        if (!string.IsNullOrEmpty(LoadXml.error))
        {
            Debug.Log(LoadXml.error);
        }
        else
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(LoadXml.text);
            // Expects a root element "note"; each child is one paving entry, read through its
            // objectname, pavingname, pavingnum and productnames attributes.
            XmlNodeList pavnodes = xmldoc.SelectSingleNode("note").ChildNodes; //加载节点
            // OrderedDictionary keeps the XML order for the cards; Add throws on a repeated
            // objectname, which ends the coroutine.
            System.Collections.Specialized.OrderedDictionary PavingModes = new System.Collections.Specialized.OrderedDictionary(); //方案集合
            foreach (XmlNode node in pavnodes) //获取方案
            {
                ArrayList pns = new ArrayList(); //方案产品列表
                // The product ids are separated by "$", so "a$b$c" yields three entries.
                for (int i = 0; i < node.Attributes["productnames"].Value.Split('$').Length; i++)
                {
                    pns.Add(node.Attributes["productnames"].Value.Split('$')[i]);
                }
                PavingModes.Add(node.Attributes["objectname"].Value, new ModePavingInformation(node.Attributes["pavingname"].Value, node.Attributes["pavingnum"].Value, pns));
            }

            //遍历方案
            foreach (DictionaryEntry temp in PavingModes)
            {
                ModePavingInformation paving = (ModePavingInformation)temp.Value;
                if (paving.ProductNames.Count > 0)
                {
                    GameObject pav = Instantiate(Resources.Load("Manage/PavingBase")) as GameObject;
                    pav.transform.SetParent(PavingList, false);
                    // The card is named after the paving number, not the object name.
                    pav.name = paving.PavingNum;
                    pav.transform.localScale = new Vector3(1f, 1f, 1f);

                    pav.transform.FindChild("PavingText").GetComponent<Text>().text = paving.PavingName + "\n" + paving.PavingNum.ToUpper(); //编号赋值
                    // Each paving name picks a different GlobalClass image folder, and the file
                    // name is the paving number plus ".jpg"; a name outside these four cases
                    // leaves the image unset.
                    switch (paving.PavingName)
                    {
                        case "常规铺贴":
                            //图片赋值
                            pav.transform.FindChild("PavingImage").GetComponent<RawImage>().texture = ImageTool.LoadTexture2DByPath(GlobalClass.GetConventionImage_Path() + "/" + paving.PavingNum + ".jpg", true);
                            break;
                        case "组合铺贴":
                            //图片赋值
                            pav.transform.FindChild("PavingImage").GetComponent<RawImage>().texture = ImageTool.LoadTexture2DByPath(GlobalClass.GetHuapianImage_Path() + "/" + paving.PavingNum + ".jpg", true);
                            break;
                        case "不规则铺贴":
                            //图片赋值
                            pav.transform.FindChild("PavingImage").GetComponent<RawImage>().texture = ImageTool.LoadTexture2DByPath(GlobalClass.GetIrregularImage_Path() + "/" + paving.PavingNum + ".jpg", true);
                            break;
                        case "拼花":
                            //图片赋值
                            pav.transform.FindChild("PavingImage").GetComponent<RawImage>().texture = ImageTool.LoadTexture2DByPath(GlobalClass.GetPinhuaImage_Path() + "/" + paving.PavingNum + ".jpg", true);
                            break;
                    }

                    //生成子对象  
                    for (int i = 0; i < paving.ProductNames.Count; i++)
                    {
                        WWW LoadTexture = null;
                        // Every product node is checked, so an id that matches two nodes adds two
                        // rows and an id that matches none adds nothing.
                        foreach (XmlNode node in GlobalClass.ProductNodes)
                        {
                            // Both sides go through ToUpper, so ids that differ only in case still
                            // match.
                            if (node.Attributes["cid"].Value.ToUpper() == paving.ProductNames[i].ToString().ToUpper())
                            {
                                GameObject pack = Instantiate(Resources.Load("Manage/PackageBase")) as GameObject;
                                // The row name is the product title; ShowProduct later finds the
                                // product by comparing this name with the titles.
                                pack.name = node.Attributes["title"].Value;
                                pack.transform.FindChild("ProductName").GetComponent<Text>().text = node.Attributes["title"].Value;
                                pack.transform.FindChild("ProductType").GetComponent<Text>().text = node.Attributes["ptitle"].Value;
                                pack.transform.FindChild("ProductSize").GetComponent<Text>().text = node.Attributes["size"].Value;
                                // A product whose parentid equals GlobalClass.UserProductPid takes
                                // its image from the user product folder; any other product uses
                                // the shared product folder.
                                if (node.Attributes["parentid"].Value == GlobalClass.UserProductPid)
                                {
                                    LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetUserProduct_Path() + "/" + node.Attributes["src"].Value));
                                }
                                else
                                {
                                    LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value));
                                }
                                // The coroutine waits for the image before placing the row; if
                                // loading fails, the row is still added, just without a sprite.
                                yield return LoadTexture;
                                if (string.IsNullOrEmpty(LoadTexture.error))
                                {
                                    //图片比例自适应
                                    pack.transform.FindChild("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 80, 80, true, true);
                                }
                               
                                // Passing false keeps the prefab's local layout values instead of
                                // preserving its world position under the new parent.
                                pack.transform.SetParent(pav.transform.FindChild("ProductList").transform, false);
                                pack.transform.localScale = new Vector3(1f, 1f, 1f);
                                //点击进入预览
                                pack.transform.FindChild("ProductImage").GetComponent<ButtonClick>().ButtonOnClick += ShowProduct;
                                LoadTexture.Dispose();
                                LoadTexture = null;
                                // Waiting one frame between rows spreads the instantiation of a
                                // long list over several frames.
                                yield return null;
                            }
                        }
                    }

                    //判断是否已经生成产品，没有的话说明产品已被下架
                    if (pav.transform.FindChild("ProductList").transform.childCount == 0)
                    {
                        pav.transform.FindChild("Message").GetComponent<Text>().text = "该产品已经下架";
                        pav.transform.FindChild("Message").gameObject.SetActive(true);
                    }
                }
            }
        }
        // Runs whether or not the XML loaded, so the package window replaces the plan window once
        // the coroutine finishes normally.
        Resources.UnloadUnusedAssets();
        //显示
        PlanWindows.SetActive(false);
        PackageWindows.SetActive(true);
    }

    //清空列表
    void ClearList(RectTransform List)
    {
        // Destroy takes effect only at the end of the frame, so childCount does not shrink inside
        // this loop and every child is reached.
        for (int i = 0; i < List.childCount; i++)
        {
            Destroy(List.GetChild(i).gameObject); //删除上个生成的
        }
        // DetachChildren empties the list right away, so cards created in the same frame are laid
        // out without the old ones.
        List.DetachChildren();
        Resources.UnloadUnusedAssets();
    }

    //根据产品获取类型
    string GetTypeFromProduct(string parentid)
    {
        string typename = string.Empty;
        foreach (XmlNode node in GlobalClass.ProductMenuNodes)
        {
            if (node.Attributes["tid"].Value == parentid)
            {
                if (node.Attributes["parentid"].Value == "6")
                {
                    typename = node.Attributes["title"].Value;
                    break;
                }
                else
                {
                    typename = GetTypeFromProduct(node.Attributes["parentid"].Value);
                    break;
                }
            }
        }
        return typename;
    }

    //预览产品
    void ShowProduct(Button Btn)
    {
        // Looks for the product whose title equals the row name, ignoring case; only the first
        // match is shown.
        foreach (XmlNode node in GlobalClass.ProductNodes)
        {
            if (node.Attributes["title"].Value.ToUpper() == Btn.transform.parent.name.ToUpper())
            {
                string bianhao = node.Attributes["title"].Value;
                string chicun = node.Attributes["size"].Value;
                string text = string.Empty;
                // An empty title or size is left out of the caption; when both are present, the
                // title comes first, followed by spaces and then the size.
                if (!string.IsNullOrEmpty(bianhao))
                {
                    text = "产品编号：" + bianhao + "        ";
                }
                if (!string.IsNullOrEmpty(chicun))
                {
                    text = text + "产品尺寸：" + chicun;
                }
                // The preview uses the node's puthumb image, taken from the user product folder
                // when parentid equals UserProductPid and from the shared product folder
                // otherwise.
                string path = "file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["puthumb"].Value);
                if (node.Attributes["parentid"].Value == GlobalClass.UserProductPid)
                {
                    path = "file://" + GlobalClass.EscapeURL(GlobalClass.GetUserProduct_Path() + "/" + node.Attributes["puthumb"].Value);
                }
                uguiShowProduct.Show(path, text);
                break;
            }
        }
    }

    //以方案建立订单
    public void ShowCreatOrderByPlan(Button Btn)
    {
        // PlanPage names plan items in the form id*name, so index 1 is the plan name; the name
        // must contain a "*".
        string planName = Btn.transform.parent.name.Split('*')[1];
        string scenenum = Btn.transform.parent.Find("SceneNumber").GetComponent<Text>().text;
        string plan_path = GlobalClass.GetUserPlan_Path() + "/" + planName;
        ManageOrderController.Init.SetOrderInformation(planName, scenenum, plan_path);
    }

    //返回方案列表
    public void BackPlanList()
    {
        // Hides the product window and empties its list before showing the plan list again.
        PackageWindows.SetActive(false);
        ClearList(PavingList);
        PlanWindows.SetActive(true);
        Resources.UnloadUnusedAssets();
    }

    //获取本地方案
    public void GetLocalPlan()
    {
        ArrayList items = new ArrayList();
        DataTable dt = UserDataHelper.GetPlan();
        for (int i = 0; i < dt.Rows.Count; i++)
        {
            string id = dt.Rows[i]["id"].ToString();
            string name = dt.Rows[i]["plan_name"].ToString();
            string scenenumber = dt.Rows[i]["scene_number"].ToString();
            string plan_time = dt.Rows[i]["plan_time"].ToString();
            // The plan folder is built from the stored plan name under the current user's folder
            // in persistentDataPath; it is not read from the table.
            string plan_path = Application.persistentDataPath + "/User/" + UserDataHelper.User_Name + "/Plan/" + name;
            items.Add(new PlanData(id, name, scenenumber, plan_path, plan_time));
        }

        NullText.SetActive(items.Count == 0); //方案为空显示空白图
        // The PlanPage under PlanPanel/Mask receives the full list, even when it is empty.
        transform.FindChild("PlanPanel/Mask").GetComponent<PlanPage>().SetItems(items);//初始化
    }
}
