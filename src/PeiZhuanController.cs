/*
 * Drives a screen that filters, searches and lists scenes from a data table. LoadSceneType builds
 * toggle lists from GlobalClass.SceneTypeNodes, sorted into lists by their parentid, and ends with
 * the first LoadSceneList. Each toggle handler stores the chosen id in a string field and reloads.
 * LoadSceneList queries DataHelper.SelectSceneByTypeAndStyle with all current filters, keeps rows
 * by LoadState, and passes SceneData items to SPage. Tabs.Index picks the filter set: tab 0
 * queries with role "0", while tabs 1 and 2 use role "1" and merge City and House into
 * ProductCate. SetType is shared state that stops handlers from reloading while Tabs_ValueChange
 * resets several toggles at once.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PeiZhuanController : MonoBehaviour
{
    /// <summary>
    /// Receives every built list: its Type is set to the load state and then SetItems gets the
    /// ArrayList of SceneData.
    /// </summary>
    public ScenePage SPage;

    public RectTransform FilterPanel;
    public GameObject FilterBlocker;
    /// <summary>
    /// True while a filter panel tween runs; the show and hide methods ignore calls until the
    /// tween's OnComplete clears it.
    /// </summary>
    private bool AnimPlay;

    /// <summary>
    /// Scene-tab lists, filled by LoadSceneType from nodes whose parentid is "0", "1" and "2";
    /// StateList's first child is reset when the tab changes.
    /// </summary>
    [Header("空间分类列表")]
    public RectTransform FunctionList;
    public RectTransform SpaceStyleList;
    public RectTransform ProductCateList;
    public RectTransform StateList;
    /// <summary>
    /// Layout-tab lists, filled from nodes whose parentid is "5" and "6".
    /// </summary>
    [Header("户型分类列表")]
    public RectTransform HuXingList;
    public RectTransform HXStyleList;
    public RectTransform HXStateList;
    /// <summary>
    /// Estate-tab lists: CityList gets parentid "7" nodes, while HouseList gets every other node,
    /// rebuilt per city by City_ValueChange.
    /// </summary>
    [Header("楼盘分类列表")]
    public RectTransform CityList;
    public RectTransform HouseList;
    public RectTransform HouseStateList;
    [Header("排序按钮列表")]
    public RectTransform ExtraList;
    public Toggle VRToggle;
    /// <summary>
    /// Passed as the VR flag to the list query; reset to false on each tab change and when the
    /// favorites view hides VRToggle.
    /// </summary>
    private bool IsVR;

    public TabsController Tabs;

    /// <summary>
    /// Filter fields hold the name of the selected toggle, which is the node's "id" attribute, or
    /// "all" for no filter. In tabs 1 and 2, LoadSceneList overwrites ProductCate from City and
    /// House.
    /// </summary>
    private string FunctionSpace = "all";
    private string SpaceStyle = "all";
    private string ProductCate = "all";
    private string HuXing = "all";
    private string HXStyle = "all";
    private string House = "all";
    private string City = "all";

    /// <summary>
    /// 排序
    /// </summary>
    private string Sort = "New";

    /// <summary>
    /// 加载界面，全部场景，已下载场景,收藏的场景
    /// </summary>
    private string LoadState = "AllScene";

    /// <summary>
    /// Passed to the query as the VIP flag; it starts true and takes the active tab's VIP toggle
    /// state on each tab change.
    /// </summary>
    private bool VIPShow = true;

    /// <summary>
    /// Map a type's display name to its id for KeywordPress. When two nodes share a name, the first
    /// one added keeps the entry.
    /// </summary>
    private Dictionary<string, string> FunctionDictionary = new Dictionary<string, string>();
    private Dictionary<string, string> SpaceDictionary = new Dictionary<string, string>();
    private Dictionary<string, string> ProductDictionary = new Dictionary<string, string>();
    private Dictionary<string, string> HuXingDictionary = new Dictionary<string, string>();
    private Dictionary<string, string> HXStyleDictionary = new Dictionary<string, string>();
    private Dictionary<string, string> CityDictionary = new Dictionary<string, string>();
    private Dictionary<string, string> HouseDictionary = new Dictionary<string, string>();

    [Header("搜索属性")]
    public InputField SelectTextBox;
    private string SelectText = string.Empty;

    public static AssetBundle SceneTemp;

    /// <summary>
    /// LoadSceneType also runs the first query, so the list is shown before unused assets are
    /// unloaded and the collector runs.
    /// </summary>
    private void Start()
    {
        LoadSceneType();
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        // For any role other than "5", all three VIP toggles are hidden.
        if ((UserDataHelper.Role != "5"))
        {
            VIPToggle.gameObject.SetActive(false);
            HXVIPToggle.gameObject.SetActive(false);
            CityVIPToggle.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 载入场景类型列表
    /// </summary>
    private void LoadSceneType()
    {
        // The type nodes are fetched only once and then reused from GlobalClass.
        if (GlobalClass.SceneTypeNodes == null)
            GlobalClass.GetSceneType();

        // One prefab serves every entry; it must have a "Label" child, a Toggle and a
        // ToggleValueChange, or the lookups below throw.
        UnityEngine.Object Base = Resources.Load("Peizhuan/TypeBase");

        // The "全部" entry is added to HouseList before the loop, so it is child 0, which
        // Tabs_ValueChange turns on to reset the list. It starts on and non-interactable, so the
        // group always has a selection.
        GameObject AN = Instantiate(Base) as GameObject;
        AN.name = "all";
        AN.transform.FindChild("Label").GetComponent<Text>().text = "全部";
        AN.GetComponent<Toggle>().isOn = true;
        AN.GetComponent<Toggle>().interactable = false;
        AN.GetComponent<Toggle>().group = HouseList.GetComponent<ToggleGroup>();
        AN.GetComponent<ToggleValueChange>().ValueChange += HouseChange;
        AN.transform.SetParent(HouseList, false);
        
        // Each node needs "id", "name" and "parentid" attributes; if one is missing, the indexer
        // returns null and reading Value throws.
        for (int i = 0; i < GlobalClass.SceneTypeNodes.Count; i++)
        {
            XmlNode OneNode = GlobalClass.SceneTypeNodes[i];

            GameObject A = Instantiate(Base) as GameObject;
            A.name = OneNode.Attributes["id"].Value;
            A.transform.FindChild("Label").GetComponent<Text>().text = OneNode.Attributes["name"].Value;
            A.GetComponent<Toggle>().isOn = false;
            A.GetComponent<Toggle>().interactable = true;
            
            // parentid picks the list, the handler and the keyword dictionary. For example, a node
            // with parentid "6" goes to HXStyleList, and choosing it sets SpaceStyle through
            // SpaceStyleChange.
            switch (OneNode.Attributes["parentid"].Value)
            {
                case "0":
                    A.GetComponent<Toggle>().group = FunctionList.GetComponent<ToggleGroup>();
                    A.GetComponent<ToggleValueChange>().ValueChange += FunctionSpaceChange;
                    A.transform.SetParent(FunctionList, false);
                    
                    //加字典关键词
                    if (!FunctionDictionary.ContainsKey(OneNode.Attributes["name"].Value))
                        FunctionDictionary.Add(OneNode.Attributes["name"].Value, OneNode.Attributes["id"].Value);
                    break;
                case "1":
                    A.GetComponent<Toggle>().group = SpaceStyleList.GetComponent<ToggleGroup>();
                    A.GetComponent<ToggleValueChange>().ValueChange += SpaceStyleChange;
                    A.transform.SetParent(SpaceStyleList, false);

                    if(!SpaceDictionary.ContainsKey(OneNode.Attributes["name"].Value))
                        SpaceDictionary.Add(OneNode.Attributes["name"].Value, OneNode.Attributes["id"].Value);
                    break;
                case "2":
                    A.GetComponent<Toggle>().group = ProductCateList.GetComponent<ToggleGroup>();
                    A.GetComponent<ToggleValueChange>().ValueChange += ProductCateChange;
                    A.transform.SetParent(ProductCateList, false);

                    if (!ProductDictionary.ContainsKey(OneNode.Attributes["name"].Value))
                        ProductDictionary.Add(OneNode.Attributes["name"].Value, OneNode.Attributes["id"].Value);
                    break;
                // Layout entries share FunctionSpaceChange, so a layout choice is sent to the
                // query as FunctionSpace; style entries ("6") likewise fill SpaceStyle.
                case "5":
                    A.GetComponent<Toggle>().group = HuXingList.GetComponent<ToggleGroup>();
                    A.GetComponent<ToggleValueChange>().ValueChange += FunctionSpaceChange;
                    A.transform.SetParent(HuXingList, false);

                    if (!HuXingDictionary.ContainsKey(OneNode.Attributes["name"].Value))
                        HuXingDictionary.Add(OneNode.Attributes["name"].Value, OneNode.Attributes["id"].Value);
                    break;
                case "6":
                    A.GetComponent<Toggle>().group = HXStyleList.GetComponent<ToggleGroup>();
                    A.GetComponent<ToggleValueChange>().ValueChange += SpaceStyleChange;
                    A.transform.SetParent(HXStyleList, false);

                    if (!HXStyleDictionary.ContainsKey(OneNode.Attributes["name"].Value))
                        HXStyleDictionary.Add(OneNode.Attributes["name"].Value, OneNode.Attributes["id"].Value);
                    break;
                case "7":
                    A.GetComponent<Toggle>().group = CityList.GetComponent<ToggleGroup>();
                    A.GetComponent<ToggleValueChange>().ValueChange += City_ValueChange;
                    A.transform.SetParent(CityList, false);

                    if (!CityDictionary.ContainsKey(OneNode.Attributes["name"].Value))
                        CityDictionary.Add(OneNode.Attributes["name"].Value, OneNode.Attributes["id"].Value);
                    break;
                // Any other parentid, such as a city's id, lands in HouseList; City_ValueChange
                // later narrows this list to the nodes whose parentid matches the chosen city.
                default:
                    A.GetComponent<Toggle>().group = HouseList.GetComponent<ToggleGroup>();
                    A.GetComponent<ToggleValueChange>().ValueChange += HouseChange;
                    A.transform.SetParent(HouseList, false);

                    if (!HouseDictionary.ContainsKey(OneNode.Attributes["name"].Value))
                        HouseDictionary.Add(OneNode.Attributes["name"].Value, OneNode.Attributes["id"].Value);
                    break;
            }

        }

        //载入场景列表
        LoadSceneList();
    }

    /// <summary>
    /// Rebuilds HouseList for the chosen city and reloads. The selected city is made
    /// non-interactable so a click can't clear it. Unlike the other handlers, it reloads whatever
    /// SetType is.
    /// </summary>
    public void City_ValueChange(Toggle Tog)
    {
        Tog.interactable = !Tog.isOn;
        if (Tog.isOn)
        {
            City = Tog.name;

            // The old entries are removed and a fresh "全部" entry is added first. House is reset to
            // "all", since the previous house may not belong to the new city.
            GlobalClass.ClearList(HouseList);

            UnityEngine.Object Base = Resources.Load("Peizhuan/TypeBase");

            GameObject AN = Instantiate(Base) as GameObject;
            AN.name = "all";
            AN.transform.FindChild("Label").GetComponent<Text>().text = "全部";
            AN.GetComponent<Toggle>().isOn = true;
            AN.GetComponent<Toggle>().interactable = false;
            House = "all";
            AN.GetComponent<Toggle>().group = HouseList.GetComponent<ToggleGroup>();
            AN.GetComponent<ToggleValueChange>().ValueChange += HouseChange;
            AN.transform.SetParent(HouseList, false);

            for (int i = 0; i < GlobalClass.SceneTypeNodes.Count; i++)
            {
                XmlNode OneNode = GlobalClass.SceneTypeNodes[i];

                bool IsAdd = false;
                string XmlParentid = OneNode.Attributes["parentid"].Value;
                // For "all", the kept nodes are those outside the fixed parentids, the same set
                // the default branch uses. Otherwise only a city's own houses are kept: choosing a
                // city whose toggle name is "12" keeps only nodes with parentid "12".
                if (Tog.name == "all")
                {
                    if (XmlParentid != "0" && XmlParentid != "1" && XmlParentid != "2" &&
                        XmlParentid != "5" && XmlParentid != "6" && XmlParentid != "7")
                        IsAdd = true;
                }
                else if (Tog.name == XmlParentid)
                {
                    IsAdd = true;
                }

                if (IsAdd)
                {
                    GameObject A = Instantiate(Base) as GameObject;
                    A.name = OneNode.Attributes["id"].Value;
                    A.transform.FindChild("Label").GetComponent<Text>().text = OneNode.Attributes["name"].Value;
                    A.GetComponent<Toggle>().isOn = false;
                    A.GetComponent<Toggle>().interactable = true;
                    A.GetComponent<Toggle>().group = HouseList.GetComponent<ToggleGroup>();
                    A.GetComponent<ToggleValueChange>().ValueChange += HouseChange;
                    A.transform.SetParent(HouseList, false);
                }
            }

            // The list is resized after its children change, and then the query runs with City set
            // and House reset.
            ListSwitch.AdjustSize(HouseList);
            LoadSceneList();
        }
    }
    [Header("VIP按钮")]
    public Toggle VIPToggle;
    public Toggle HXVIPToggle;
    public Toggle CityVIPToggle;

    /// <summary>
    /// Resets the filters for the new tab and runs one query. SetType is held true so the toggles
    /// switched on here don't each trigger a reload. It is cleared after the final LoadSceneList.
    /// </summary>
    public void Tabs_ValueChange()
    {
        SetType = true;
        switch (Tabs.Index)
        {
            // Scene tab: it resets the three category toggles, the state toggle and VR, and takes
            // its VIP flag from VIPToggle.
            case 0:
                this.FunctionSpace = this.SpaceStyle = this.ProductCate = "all";
                this.Sort = "New";
                this.LoadState = "AllScene";
                this.IsVR = false;
                VIPShow = VIPToggle.isOn;
                VRToggle.isOn = false;

                (StateList.GetChild(0) as RectTransform).GetComponent<Toggle>().isOn = true;
                (FunctionList.GetChild(0) as RectTransform).GetComponent<Toggle>().isOn = true;
                (SpaceStyleList.GetChild(0) as RectTransform).GetComponent<Toggle>().isOn = true;
                (ProductCateList.GetChild(0) as RectTransform).GetComponent<Toggle>().isOn = true;
                (SelectTextBox.placeholder as Text).text = "请输入您想要搜索的场景";
                break;
            // Layout tab: City and House are also reset to "all", so LoadSceneList derives a
            // ProductCate of "all".
            case 1:
                FunctionSpace = SpaceStyle = ProductCate = "all";
                City = House = "all";
                Sort = "New";
                LoadState = "AllScene";
                IsVR = false;
                VIPShow = HXVIPToggle.isOn;

                (HXStateList.GetChild(0) as RectTransform).GetComponent<Toggle>().isOn = true;
                (HuXingList.GetChild(0) as RectTransform).GetComponent<Toggle>().isOn = true;
                (HXStyleList.GetChild(0) as RectTransform).GetComponent<Toggle>().isOn = true;
                (SelectTextBox.placeholder as Text).text = "请输入您想要搜索的户型";
                break;
            // Estate tab: turning on the first CityList child runs City_ValueChange, which sets
            // City and rebuilds HouseList.
            case 2:
                FunctionSpace = SpaceStyle = ProductCate = "all";
                Sort = "New";
                LoadState = "AllScene";
                IsVR = false;
                VIPShow = CityVIPToggle.isOn;

                (CityList.GetChild(0) as RectTransform).GetComponent<Toggle>().isOn = true;
                (HouseList.GetChild(0) as RectTransform).GetComponent<Toggle>().isOn = true;
                (SelectTextBox.placeholder as Text).text = "请输入您想要搜索的户型";
                break;
        }

        LoadSceneList();
        SetType = false;
    }

    /// <summary>
    /// Reloads at once with the new VIP flag, without checking SetType.
    /// </summary>
    public void VIP_ChangeValue(Toggle Tog)
    {
        VIPShow = Tog.isOn;
        LoadSceneList();
    }

    #region 筛选点击滑动
    public void ShowFilterPanel()
    {
        if (AnimPlay)
            return;

        AnimPlay = true;

        FilterPanel.gameObject.SetActive(true);
        FilterBlocker.SetActive(true);
        // The panel is activated before sliding in and is only deactivated in OnComplete on the
        // way out, so it stays visible for the whole 0.3 s tween.
        FilterPanel.DOAnchorPosX(-FilterPanel.sizeDelta.x + 45, 0.3f).OnComplete(() =>
            {
                AnimPlay = false;
            });
    }

    public void HideFilterPanel()
    {
        if (AnimPlay)
            return;

        AnimPlay = true;
        FilterPanel.DOAnchorPosX(45, 0.3f).OnComplete(() =>
            {
                AnimPlay = false;
                FilterBlocker.SetActive(false);
                FilterPanel.gameObject.SetActive(false);
            });
    }
    #endregion

    /// <summary>
    /// Runs only when the text differs from the last search. Clearing the box shows the filtered
    /// list again, while any other text goes to SelectSceneList.
    /// </summary>
    public void SelectScene(InputField InputText)
    {
        if (InputText.text != SelectText)
        {
            SelectText = InputText.text;

            if (SelectText == string.Empty)
            {
                LoadSceneList();
            }
            else
            {
                SelectSceneList(SelectText);
            }
        }
    }

    /// <summary>
    /// 搜索框搜索唯一条件
    /// </summary>
    /// <param name="text"></param>
    private void SelectSceneList(string text)
    {
        // Storing the text makes a later SelectScene with the same value do nothing, for example
        // after QRShow writes the result into the box.
        SelectText = text;

        // If the text names a known type, KeywordPress has already filled SPage, and the plain
        // text query is skipped.
        if (KeywordPress(text, Tabs.Index))
            return;

        System.Collections.ArrayList TempList = new System.Collections.ArrayList();
        string SearchRole = "0";
        if (Tabs.Index == 1 || Tabs.Index == 2)
            SearchRole = "1";
        // The text query uses only Sort and the role; the filter, VR and VIP fields are not
        // passed. The rows are then narrowed by LoadState just as in LoadSceneList.
        DataTable Table = DataHelper.SelectSceneByText(text, Sort, SearchRole);

        switch (LoadState)
        {
            case "AllScene":
                if (SearchRole == "0")
                    VRToggle.gameObject.SetActive(true);

                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    AddSceneInformation(TempList, Table.Rows[i]);
                }
                break;
            case "DownLoad":
                if (SearchRole == "0")
                    VRToggle.gameObject.SetActive(true);

                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    // Downloaded means the file at the app file path plus "/" plus scene_path
                    // exists.
                    if (System.IO.File.Exists(
                        GlobalClass.GetApp_FilePath() + "/" + Table.Rows[i]["scene_path"].ToString()))
                    {
                        AddSceneInformation(TempList, Table.Rows[i]);
                    }
                }
                break;
            // On the scene tab, favorites mode turns VR off and hides its toggle; SetType keeps
            // VRChange from starting another load.
            case "Favorites":
                if (SearchRole == "0")
                {
                    SetType = true;
                    VRToggle.isOn = false;
                    VRToggle.gameObject.SetActive(false);
                    SetType = false;
                }

                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    // Needs SceneFavorites.Init to be loaded, since only rows whose id is a
                    // favorite are kept.
                    if (SceneFavorites.Init.FavoritesScenes.ContainsKey(Table.Rows[i]["id"].ToString()))
                    {
                        AddSceneInformation(TempList, Table.Rows[i]);
                    }
                }
                break;
        }

        SPage.Type = LoadState;
        SPage.SetItems(TempList);
    }

    /// <summary>
    /// 搜索框搜索匹配关键词选择条件
    /// </summary>
    /// <param name="InputText"></param>
    private bool KeywordPress(string InputText,int Index)
    {
        bool IsPress = false;

        if (Index == 0)
        {
            string TempFunction = "all";
            string TempSpaceStyle = "all";
            string TempProduct = "all";

            foreach (string Keyword in FunctionDictionary.Keys)
            {
                if (InputText.Contains(Keyword))
                {
                    TempFunction = FunctionDictionary[Keyword];
                    break;
                }
            }

            foreach (string Keyword in SpaceDictionary.Keys)
            {
                if (InputText.Contains(Keyword))
                {
                    TempSpaceStyle = SpaceDictionary[Keyword];
                    break;
                }
            }

            foreach (string Keyword in ProductDictionary.Keys)
            {
                if (InputText.Contains(Keyword))
                {
                    TempProduct = ProductDictionary[Keyword];
                    break;
                }
            }

            Debug.Log(TempFunction + ":" + TempSpaceStyle + ":" + TempProduct);

            if (TempFunction != "all" || TempSpaceStyle != "all" || TempProduct != "all")
            {
                ArrayList TempList = new ArrayList();

                // Only the matched categories narrow the query; for example, a text containing a
                // style name alone gives "all", that style's id, "all".
                DataTable Table = DataHelper.SelectSceneByTypeAndStyle(
                            TempFunction, TempSpaceStyle, TempProduct, false, "New", "0", true);
                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    AddSceneInformation(TempList, Table.Rows[i]);
                }

                Debug.Log(Table.Rows.Count);
                SPage.Type = "AllScene";
                SPage.SetItems(TempList);

                IsPress = true;
            }
        }
        else if (Index == 1)
        {
            string TempHuXing = "all";
            string TempStyle = "all";
            foreach (string Keyword in HuXingDictionary.Keys)
            {
                if (InputText.Contains(Keyword))
                {
                    TempHuXing = HuXingDictionary[Keyword];
                    break;
                }
            }

            foreach (string Keyword in HXStyleDictionary.Keys)
            {
                if (InputText.Contains(Keyword))
                {
                    TempStyle = HXStyleDictionary[Keyword];
                    break;
                }
            }

            if (TempHuXing != "all" || TempStyle != "all")
            {
                ArrayList TempList = new ArrayList();

                // Layout ids go in the function and style positions, matching how the layout
                // toggles feed FunctionSpace and SpaceStyle.
                DataTable Table = DataHelper.SelectSceneByTypeAndStyle(TempHuXing, TempStyle, "all", false, "New", "1", true);
                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    AddSceneInformation(TempList, Table.Rows[i]);
                }

                Debug.Log(Table.Rows.Count);
                SPage.Type = "AllScene";
                SPage.SetItems(TempList);

                IsPress = true;
            }
        }
        else if (Index == 2)
        {
            string TempCity = "all";
            string TempHouse = "all";
            foreach (string Keyword in CityDictionary.Keys)
            {
                if (InputText.Contains(Keyword))
                {
                    TempCity = CityDictionary[Keyword];
                    break;
                }
            }

            foreach (string Keyword in HouseDictionary.Keys)
            {
                if (InputText.Contains(Keyword))
                {
                    TempHouse = HouseDictionary[Keyword];
                    break;
                }
            }

            if (TempCity != "all" || TempHouse != "all")
            {
                // Built in the same "city-house" form LoadSceneList uses: city id 12 alone gives
                // "12-", house id 30 alone gives "-30", and both give "12-30".
                string TempProductCate = string.Empty;
                if (TempCity == "all")
                    TempProductCate = "-" + TempHouse;
                else if (TempHouse == "all")
                    TempProductCate = TempCity + "-";
                else
                    TempProductCate = TempCity + "-" + TempHouse;

                ArrayList TempList = new ArrayList();

                DataTable Table = DataHelper.SelectSceneByTypeAndStyle(
                            "all", "all", TempProductCate, false, "New", "1", true);
                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    AddSceneInformation(TempList, Table.Rows[i]);
                }

                Debug.Log(Table.Rows.Count);
                SPage.Type = "AllScene";
                SPage.SetItems(TempList);

                IsPress = true;
            }
        }

        return IsPress;
    }

    /// <summary>
    /// Darkens the label colour when on and greys it when off, then reloads unless a batch reset is
    /// running.
    /// </summary>
    public void VRChange(Toggle Tog)
    {
        if (Tog.isOn)
        {
            Tog.GetComponent<ColorAnim>().NormalColor = Color.black;
        }
        else
        {
            Tog.GetComponent<ColorAnim>().NormalColor = new Color(100f / 255f, 100f / 255f, 100f / 255f, 1f);
        }

        IsVR = Tog.isOn;

        if (!SetType)
            LoadSceneList();
    }

    /// <summary>
    /// Like the category handlers below, it locks the selected toggle so it can't be unchecked, and
    /// unlocks it when another toggle in its group takes over.
    /// </summary>
    public void SortChange(Toggle Tog)
    {
        if (Tog.isOn)
        {
            Tog.interactable = false;
            Sort = Tog.name;

            if (!SetType)
                LoadSceneList();
        }
        else
        {
            Tog.interactable = true;
        }
    }

    public void Help_Click()
    {
        HelpController.HelpShow("PeizhuanHelp");
    }

    public void FunctionSpaceChange(Toggle Tog)
    {
        if (Tog.isOn)
        {
            Tog.interactable = false;
            FunctionSpace = Tog.name;

            if (!SetType)
                LoadSceneList();
        }
        else
        {
            Tog.interactable = true;
        }
    }

    public void SpaceStyleChange(Toggle Tog)
    {
        if (Tog.isOn)
        {
            Tog.interactable = false;
            SpaceStyle = Tog.name;

            if (!SetType)
                LoadSceneList();
        }
        else
        {
            Tog.interactable = true;
        }
    }

    public void ProductCateChange(Toggle Tog)
    {
        if (Tog.isOn)
        {
            Tog.interactable = false;
            ProductCate = Tog.name;

            if (!SetType)
                LoadSceneList();
        }
        else
        {
            Tog.interactable = true;
        }
    }

    /// <summary>
    /// 只用在楼盘切换时使用的function
    /// </summary>
    /// <param name="Tog"></param>
    private void HouseChange(Toggle Tog)
    {
        Tog.interactable = !Tog.isOn;
        if (Tog.isOn)
        {
            House = Tog.name;

            if (!SetType)
                LoadSceneList();
        }
    }

    public void LoadStateChange(Toggle Tog)
    {
        if (Tog.isOn)
        {
            Tog.interactable = false;
            LoadState = Tog.name;

            if (!SetType)
                LoadSceneList();
        }
        else
        {
            Tog.interactable = true;
        }
    }

    /// <summary>
    /// True while code is switching toggles in a batch; handlers check it to avoid reloading once
    /// per toggle.
    /// </summary>
    private bool SetType = false;

    /// <summary>
    /// 加载场景列表
    /// </summary>
    private void LoadSceneList()
    {
        // Clears the box, since this list reflects the toggle filters rather than a text search.
        SelectTextBox.text = string.Empty;

        string SearchRole = "0";
        if (Tabs.Index == 1 || Tabs.Index == 2)
        {
            SearchRole = "1";
            // Tabs 1 and 2 filter estates through ProductCate: both "all" gives "all", House 30
            // alone gives "-30", City 12 alone gives "12-", and both give "12-30".
            if (City == "all")
            {
                if (House == "all")
                    ProductCate = "all";
                else
                    ProductCate = "-" + House;
            }
            else
            {
                if (House == "all")
                    ProductCate = City + "-";
                else
                    ProductCate = City + "-" + House;
            }
        }

        ArrayList TempList = new ArrayList();

        DataTable Table;
        Table = DataHelper.SelectSceneByTypeAndStyle(FunctionSpace, SpaceStyle, ProductCate, IsVR, Sort, SearchRole, VIPShow);

        // Narrows the rows by load state; any other LoadState value leaves the list empty.
        switch (LoadState)
        {
            case "AllScene":
                if (SearchRole == "0")
                    VRToggle.gameObject.SetActive(true);

                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    AddSceneInformation(TempList, Table.Rows[i]);
                }
                break;
            case "DownLoad":
                if (SearchRole == "0")
                    VRToggle.gameObject.SetActive(true);

                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    if (System.IO.File.Exists(
                        GlobalClass.GetApp_FilePath() + "/" + Table.Rows[i]["scene_path"].ToString()))
                    {
                        AddSceneInformation(TempList, Table.Rows[i]);
                    }
                }
                break;
            case "Favorites":
                if (SearchRole == "0")
                {
                    SetType = true;
                    VRToggle.isOn = false;
                    VRToggle.gameObject.SetActive(false);
                    SetType = false;
                }

                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    if (SceneFavorites.Init.FavoritesScenes.ContainsKey(Table.Rows[i]["id"].ToString()))
                    {
                        AddSceneInformation(TempList, Table.Rows[i]);
                    }
                }
                break;
        }

        SPage.Type = LoadState;
        SPage.SetItems(TempList);
    }

    /// <summary>
    /// Copies one row into a SceneData. Every listed column must exist, and scene_layout must parse
    /// as an int, or int.Parse throws.
    /// </summary>
    private void AddSceneInformation(ArrayList TempList, DataRow Row)
    {
        string Id = Row["id"].ToString();
        string Number = Row["scene_number"].ToString();
        string Image = Row["scene_image"].ToString();
        string Path = Row["scene_path"].ToString();
        string IsTour = Row["scene_istour"].ToString();
        string SceneText = Row["scene_text"].ToString();
        string Area = Row["scene_area"].ToString();
        string IsVip = Row["scene_vip"].ToString();
        int SceneLayout = int.Parse(Row["scene_layout"].ToString());
        string SceneVersion = Row["scene_version"].ToString();

        // Constructor order differs from the read order: scene_text comes after the VIP flag.
        TempList.Add(new SceneData(Id, Number, Image, Path, IsTour, Area, IsVip, SceneText,SceneLayout, SceneVersion));
    }

    public void ShowDownList()
    {
        DownSceneController.Init.ShowDownSceneList();
    }

    public void ShowJSQ()
    {
        JSQView.Show();
    }

    public void QRShow()
    {
        // The scanned text is put in the box and searched directly, so keyword matching applies to
        // QR results too.
        QRViewer.Show(Result =>
        {
            SelectTextBox.text = Result;
            SelectSceneList(Result);
        });
    }

    public void ASR(InputField CallBackField)
    {
        // The field is handed over so the recognizer can write its result into it.
        ASRController.Show(CallBackField);
    }
}
