/*
 * Builds a product picker from the menu and product XML node lists in GlobalClass, applies the
 * chosen product as the selected texture, and keeps a local list of saved ZDYHP and ZJBDX images.
 * Start shows the level-one categories; a category with children is drilled into through the
 * reusable XiLie2 panel, and a leaf category fills ProductList through GetProduct. Clicking a
 * product loads its image into TextureController and passes it to whichever editing mode is
 * active: combination, cut or pinhua. Every listing coroutine clears ProductList, adds items over
 * several frames, and checks XilieName as it goes, so a newer selection stops an older listing.
 * Removing a user product goes through the server first, then updates the local XML files and
 * deletes the image files.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Xml;
using System.IO;

public class LoadProduct : MonoBehaviour {

	/// <summary>
	/// Panel holding the level-one toggles; it is hidden while XiLie2 is shown, and CreatXiLie2 and
	/// BackProXilie switch between the two panels.
	/// </summary>
	public GameObject XiLie1;
	public RectTransform XiLie1List;
	/// <summary>
	/// Container that every listing coroutine fills; its grandparent must carry the ScrollRect and
	/// ScrollViewGrid that the code reaches through transform.parent.parent.
	/// </summary>
	public RectTransform ProductList;
	/// <summary>
	/// Id of the list now in ProductList: a menu tid, GlobalClass.UserProductPid, "ZDYHP" or
	/// "ZJBDX". Listing coroutines compare it on each step and stop once it changes. NonSerialized
	/// keeps it out of the inspector although it is public.
	/// </summary>
	[NonSerialized]
	public string XilieName;

	/// <summary>
	/// Root menu id: nodes whose parentid equals it form level one, and GetXiliePid falls back to
	/// it when an id has no node.
	/// </summary>
	public string XiLie1Pid = "6";
	public GameObject XiLie2;
	public RectTransform XiLie2List;
	/// <summary>
	/// Parent id whose children XiLie2 is showing; BackProXilie moves it one level up.
	/// </summary>
	private string XiLiePid = string.Empty;

	/// <summary>
	/// Either "public" or the protype of the last chosen product; IsPublic and the combination and
	/// pinhua branches of GetBigProduct depend on it.
	/// </summary>
	public string ProductType = "public";

	/// <summary>
	/// Assigned in Awake so other scripts can reach this instance; if several instances exist, the
	/// last one to wake is kept.
	/// </summary>
	public static LoadProduct LoadProductObject;

	/// <summary>
	/// One-shot filter: when non-empty, the next GetProduct lists only nodes whose cid matches it,
	/// then resets it to empty.
	/// </summary>
	public static string ProductId = string.Empty;

	private void Awake()
	{
		LoadProductObject = this;
	}
	// Use this for initialization
	void Start ()
	{
        // Runs after every Awake, so LoadProductObject is already set when the menu build starts.
        CreatXiLie1();
	}
	/// <summary>
	/// 创建系列1
	/// </summary>
	private void CreatXiLie1()
	{
		XiLiePid = XiLie1Pid;
		// Runs as a coroutine because the menu toggles are created one per frame.
		StartCoroutine (GetXiLie1());
	}
	/// <summary>
	/// 返回最底层的子系列菜单
	/// </summary>
	/// <returns>The child menu.</returns>
	/// <param name="id">菜单ID.</param>
	public string GetChildMenu(string id)
	{
		// Follows the first child at each level down to a node with no children. For example, with
		// 6 → 10 → 12 and no child under 12, GetChildMenu("6") returns "12". An id that has no
		// children, such as "ZDYHP", comes back unchanged.
		string returnid = string.Empty;
		foreach (XmlNode node in GlobalClass.ProductMenuNodes)
		{
			if(node.Attributes["parentid"].Value == id)
			{
				// Only the first matching child is followed; any siblings are ignored. The prodiy
				// attribute is not checked here.
				returnid = GetChildMenu(node.Attributes["tid"].Value);
				break;
			}
		}
		if(returnid == string.Empty)
			returnid = id;
		return returnid;
	}
	/// <summary>
	/// 根据ID得到产品类型
	/// </summary>
	/// <returns>The product type.</returns>
	private string GetTypeByID(string id)
	{
		// Returns the protype of the first node whose tid matches, or an empty string when none
		// matches.
		string type = string.Empty;
		foreach (XmlNode node in GlobalClass.ProductMenuNodes)
		{
			if(node.Attributes["tid"].Value == id)
			{
				type = node.Attributes["protype"].Value;
				break;
			}
        }
        return type;
    }
	/// <summary>
	/// 创建系列1
	/// </summary>
	private IEnumerator GetXiLie1()
	{
		// Fills ProductMenuNodes and ProductNodes, which every lookup in this class reads, so it
		// has to run before the loop.
		GlobalClass.SetProductMenuAndContent ();
		foreach(XmlNode node in GlobalClass.ProductMenuNodes)
		{
			// Only direct children of the root with prodiy "0" become toggles, in XML order.
			if (node.Attributes ["parentid"].Value == XiLie1Pid && node.Attributes ["prodiy"].Value == "0") {
				GameObject product = Instantiate (Resources.Load ("Prefabs/DIYProductXiLieBase")) as GameObject;
				product.name = node.Attributes ["tid"].Value;
				product.GetComponent<RectTransform> ().FindChild ("Label").GetComponent<Text> ().text = node.Attributes ["title"].Value;
				product.GetComponent<Toggle> ().group = XiLie1List.GetComponent<ToggleGroup> ();
				product.GetComponent<RectTransform> ().SetParent (XiLie1List, false);
				product.GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 1);
				product.GetComponent<Toggle> ().isOn = false;
				product.GetComponent<ToggleValueChange> ().ValueChange += new ToggleValueChange.ToggleValueChangeEventHandler (XiLie1_Click);
				// One toggle per frame, so a long menu does not stall a single frame.
				yield return null;
			}
        }
        // Requires the second character of Permissions to be "1" and Role not to be "5".
        if (UserDataHelper.Permissions.Substring(1, 1) == "1" && UserDataHelper.Role != "5")
        {
            GameObject User = Instantiate(Resources.Load("Prefabs/DIYProductXiLieBase")) as GameObject;
            // Named after the user product pid, so XiLie1_Click and GetProduct handle it like any
            // other category id.
            User.name = GlobalClass.UserProductPid;
            User.GetComponent<RectTransform>().FindChild("Label").GetComponent<Text>().text = "自定义产品";
            User.GetComponent<Toggle>().group = XiLie1List.GetComponent<ToggleGroup>();
            User.GetComponent<RectTransform>().SetParent(XiLie1List, false);
            User.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
            User.GetComponent<Toggle>().isOn = false;
            User.GetComponent<ToggleValueChange>().ValueChange += new ToggleValueChange.ToggleValueChangeEventHandler(XiLie1_Click);
        }
		// These two fixed toggles come after the XML categories and use their own handlers. Their
		// names match the XilieName checks inside GetZDYHP and GetZJBDX.
		GameObject ZDYHP = Instantiate (Resources.Load ("Prefabs/DIYProductXiLieBase")) as GameObject;
		ZDYHP.name = "ZDYHP";
		ZDYHP.GetComponent<RectTransform> ().FindChild ("Label").GetComponent<Text> ().text = "组合";
		ZDYHP.GetComponent<Toggle> ().group = XiLie1List.GetComponent<ToggleGroup> ();
		ZDYHP.GetComponent<RectTransform> ().SetParent (XiLie1List, false);
		ZDYHP.GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 1);
		ZDYHP.GetComponent<Toggle> ().isOn = false;
		ZDYHP.GetComponent<ToggleValueChange> ().ValueChange += new ToggleValueChange.ToggleValueChangeEventHandler (CreatZDYHP);
		GameObject zjbdx = Instantiate (Resources.Load ("Prefabs/DIYProductXiLieBase")) as GameObject;
		zjbdx.name = "ZJBDX";
		zjbdx.GetComponent<RectTransform> ().FindChild ("Label").GetComponent<Text> ().text = "转角波导线";
		zjbdx.GetComponent<Toggle> ().group = XiLie1List.GetComponent<ToggleGroup> ();
		zjbdx.GetComponent<RectTransform> ().SetParent (XiLie1List, false);
		zjbdx.GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 1);
		zjbdx.GetComponent<Toggle> ().isOn = false;
		zjbdx.GetComponent<ToggleValueChange> ().ValueChange += new ToggleValueChange.ToggleValueChangeEventHandler (CreatZJBDX);
		// Takes the first toggle in the list, which is the first XML category if one exists and
		// otherwise the user toggle or ZDYHP. GetChildMenu then drills down to a leaf. The
		// products are listed, but no toggle is switched on.
		string id = XiLie1List.GetChild(0).name;
		XilieName = GetChildMenu(id);
		yield return StartCoroutine(GetProduct(XilieName));
	}
	/// <summary>
	/// 当一级系列点击时
	/// </summary>
	void XiLie1_Click(Toggle Tog)
	{
		// Only the turn-on event loads anything; the turn-off event just restores interactivity.
		if (Tog.isOn) 
		{
			if(!IsHaveMenuTwo(Tog.name))
			{
				// A selected leaf is made non-interactable so it cannot be clicked again; the else
				// branch re-enables it when the group switches it off.
				Tog.interactable = false;
				XilieName = Tog.name;
				StartCoroutine(GetProduct(XilieName));
			}
			else
			{	
				XiLiePid = Tog.name;
				CreatXiLie2 (XiLiePid);
				// Switched back off so level one shows no selection for a toggle that only opens a
				// submenu.
				Tog.isOn = false;
			}
		}
		else
			Tog.interactable = true;
    }
    /// <summary>
    /// 是否有二级菜单
    /// </summary>
    private bool IsHaveMenuTwo(string id)
    {
        // True if any node has this id as its parentid, whatever its prodiy value.
        bool isHaveMenu = false;
        foreach(XmlNode node in GlobalClass.ProductMenuNodes)
        {
            if (node.Attributes["parentid"].Value == id)
            {
                isHaveMenu = true;
                break;
            }
        }
        return isHaveMenu;
    }
	/// <summary>
	/// 创建二级菜单
	/// </summary>
	/// <param name="id">二级菜单父ID.</param>
	private void CreatXiLie2(string id)
	{
		// Level two replaces level one on screen; BackProXilie restores level one.
		XiLie1.gameObject.SetActive (false);
		XiLie2.gameObject.SetActive (true);
		StartCoroutine (GetXiLie2(id));
	}
	private IEnumerator GetXiLie2(string id)
	{
		// Destroy takes effect at the end of the frame, so the list is rebuilt one frame later.
		ClearList (XiLie2List);
		yield return null;
		// Scrolls back to the top so every newly opened level starts at its first entry.
		XiLie2List.anchoredPosition = new Vector2 (0, 0);
		foreach(XmlNode node in GlobalClass.ProductMenuNodes)
		{
			if (node.Attributes ["parentid"].Value == id && node.Attributes ["prodiy"].Value == "0") {
				GameObject product = Instantiate (Resources.Load ("Prefabs/DIYProductXiLieBase")) as GameObject;
				product.name = node.Attributes ["tid"].Value;
				product.GetComponent<RectTransform> ().FindChild ("Label").GetComponent<Text> ().text = node.Attributes ["title"].Value;
				product.GetComponent<Toggle> ().group = XiLie2List.GetComponent<ToggleGroup> ();
				product.GetComponent<RectTransform> ().SetParent (XiLie2List, false);
				product.GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 1);
				// Unlike level one, isOn is left at the prefab's default here.
				product.GetComponent<ToggleValueChange> ().ValueChange += new ToggleValueChange.ToggleValueChangeEventHandler (XiLie2_Click);
				yield return null;
			}
		}
	}
    void XiLie2_Click(Toggle Tog)
    {
        // Same logic as XiLie1_Click. A deeper submenu rebuilds the same XiLie2 panel rather than
        // opening a new one.
        if (Tog.isOn)
        {
            if (!IsHaveMenuTwo(Tog.name))
            {
                Tog.interactable = false;
				XilieName = Tog.name;
				StartCoroutine(GetProduct(XilieName));

            }
            else
            {
                XiLiePid = Tog.name;
                CreatXiLie2(XiLiePid);
                Tog.isOn = false;
            }
        }
        else
            Tog.interactable = true;
    }
    /// <summary>
    /// 获取父ID
    /// </summary>
    /// <param name="id">当前ID</param>
    /// <returns>父ID</returns>
    private string GetXiliePid(string id)
    {
        // If no node has this tid, the root id is returned, which sends BackProXilie to level one.
        string returnid = string.Empty;
        returnid = XiLie1Pid;

        foreach (XmlNode node in GlobalClass.ProductMenuNodes)
        {
            if (node.Attributes["tid"].Value == id)
            {
                returnid = node.Attributes["parentid"].Value;
                break;
            }
        }
        return returnid;
    }
	/// <summary>
	/// 系列返回
	/// </summary>
	public void BackProXilie()
	{
		// Example: the path 6 → 10 → 12 with XiLiePid "12". Back gives "10", which is not the
		// root, so the children of 10 are rebuilt. Back again gives "6", which is the root, so
		// level one is shown.
		string id = GetXiliePid(XiLiePid);
		XiLiePid = id;
		if (id == XiLie1Pid) {
			XiLie2.SetActive (false);
			// Stops scroll momentum and resets the vertical position, so level two opens at the
			// top the next time.
			XiLie2.transform.Find("ScrollView").GetComponent<ScrollRect> ().velocity = Vector2.zero;
			XiLie2List.anchoredPosition = new Vector2(XiLie2List.anchoredPosition.x, 0);
			XiLie1.SetActive (true);
		} else
			CreatXiLie2 (id);
	}
	/// <summary>
	/// Creats the ZD YHP.
	/// </summary>
	private void CreatZDYHP(Toggle Tog)
	{
		if (Tog.isOn) {
			Tog.interactable = false;
			XilieName = Tog.name;
			// Only checks that the folder exists; an empty folder is reported inside GetZDYHP.
			if (Directory.Exists (GlobalClass.GetZDYHP_Path ())) {
				// Started by name, so the coroutine is looked up as a method of this component.
				StartCoroutine ("GetZDYHP");
			} else
				UguiMessageBox.Show ("提醒", "您还未保存组合方案");
		} else
			Tog.interactable = true;
	}
	public void RefreshZDYHP()
	{
		// Must be set before starting, or the XilieName check in GetZDYHP would stop the listing
		// after its first image.
		XilieName = "ZDYHP";
		StartCoroutine ("GetZDYHP");
	}
	private IEnumerator GetZDYHP()
	{
		// Grid layout is switched off while items are added.
		ProductList.transform.parent.parent.GetComponent<ScrollViewGrid> ().enabled = false;
		yield return null;
		DirectoryInfo dir = new DirectoryInfo (GlobalClass.GetZDYHP_Path());
		// GetFiles returns every file. The length check below counts all of them, so a folder with
		// only non-image files clears the list and shows nothing.
		FileInfo[] images = dir.GetFiles ();
        WWW LoadTexture = null;
        if (images.Length > 0)
        {
            ClearList(ProductList);
            foreach (FileInfo temp in images)
            {
                // The comparison is case-sensitive, so ".JPG" or ".PNG" files are skipped.
                if (temp.Extension == ".jpg" || temp.Extension == ".png")
                {
                    LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(temp.FullName));
                    yield return LoadTexture;
                    if (string.IsNullOrEmpty(LoadTexture.error))
                    {
                        // If the user has picked another list while this image loaded, the loop
                        // stops and no more items are added.
                        if (XilieName == "ZDYHP")
                        {
                            GameObject go = Instantiate(Resources.Load("Prefabs/ZDYHPProduct")) as GameObject;
                            // The file name doubles as the item name, which DeleteZDYHP_Click and
                            // GetBigZDYHP use to build the file path.
                            go.name = temp.Name;
                            Texture2D Tex = LoadTexture.texture;
                            go.GetComponent<RectTransform>().FindChild("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(Tex, 70, 70, true, true, false);
                            go.GetComponent<RectTransform>().SetParent(ProductList, false);
                            go.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                            go.GetComponent<Toggle>().isOn = false;
                            go.GetComponent<Toggle>().group = ProductList.GetComponent<ToggleGroup>();
                            go.GetComponent<ProductDrag>().ParentScrollRect = ProductList.transform.parent.parent.GetComponent<ScrollRect>();
                            go.GetComponent<ToggleValueChange>().ValueChange += new ToggleValueChange.ToggleValueChangeEventHandler(ZDYHP_Click);
                            go.GetComponent<RectTransform>().FindChild("DeleteBtn").GetComponent<ButtonClick>().ButtonOnClick += new ButtonClick.ButtonClickEventHandler(DeleteZDYHP_Click);
                            Tex = null;
                        }
                        else
                            break;
                    }
                }
                // Waits a frame between files, whether or not the file was an image.
                yield return 0;
            }
            LoadTexture = null;
            // Releases the textures from the finished loads once the whole list has been
            // processed.
            Resources.UnloadUnusedAssets();
        }
        else
        {
            UguiMessageBox.Show("提醒", "您还未保存组合方案");
            ClearList(ProductList);
        }
	}

	private void ZDYHP_Click(Toggle Tog)
	{
		if (Tog.isOn) 
		{
			// Only the toggle being turned on loads the full image.
			StartCoroutine (GetBigZDYHP(Tog.name));
        }
	}
	/// <summary>
	/// Gets the big ZDYHP.
	/// </summary>
	/// <returns>The big ZDYHP.</returns>
	/// <param name="name">Name.</param>
	private IEnumerator GetBigZDYHP(string name)
	{
        // Clears any selection held by UIController before a new texture is applied.
        if (UIController.UIObject.IsSelect != null)
        {
            UIController.UIObject.IsSelect.isOn = false;
        }
        ProductType = "public";
        IsPublic(true);
        // The key is a fixed prefix, "@", and the text before the first '.' of the file name; for
        // example, "a.b.png" gives prefix@a. If the key already matches, the image is not
        // reloaded.
        if (TextureController.UserTexture.SelectTextureName != "组合铺贴@" + name.Split('.')[0])
        {
            WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetZDYHP_Path() + "/" + name));
            yield return LoadTexture;
            if (string.IsNullOrEmpty(LoadTexture.error))
            {
                int w = LoadTexture.texture.width;
                int h = LoadTexture.texture.height;
                
                TextureController.UserTexture.SelectTextureName = "组合铺贴@" + name.Split('.')[0];
                // The texture is registered at twice its pixel size; for example, a 300×200 image
                // is set as 600×400.
                TextureController.UserTexture.SetSelectTexture(ImageTool.ApplyTextureByTexture(LoadTexture.texture), w * 2, h * 2);
                CombinationClass.CmbObject.IsChangedTexture = true;
                // Only the first active mode is served: combination mode only shows a notice, then
                // cut mode gets the texture, then pinhua.
                if (CombinationClass.CmbObject.IsChangeTexture)
                {
                    //更换组合铺贴
                    UguiNoticeBox.Show("组合的产品不能应用在组合上");
                }
                else if (CutController.UserCut.IsCut)
                {
                    CutController.UserCut.GetProduct(TextureController.UserTexture.SelectTexture);
                }
                else if (PinhuaController.UserController.IsChangeTexture)
                {
                    PinhuaController.UserController.ChangeTexture();
                }
            }
            LoadTexture = null;
            Resources.UnloadUnusedAssets();
        }
        else
        {
            // Same image as before, so only the mode dispatch runs again.
            if (CombinationClass.CmbObject.IsChangeTexture)
            {
                //更换组合铺贴
                UguiNoticeBox.Show("组合的产品不能应用在组合上");
            }
            else if (CutController.UserCut.IsCut)
            {
                CutController.UserCut.GetProduct(TextureController.UserTexture.SelectTexture);
            }
            else if (PinhuaController.UserController.IsChangeTexture)
            {
                PinhuaController.UserController.ChangeTexture();
            }
        }
	}
	private void DeleteZDYHP_Click(Button btn)
	{
		// The button's parent is the list item, whose name is the file name set in GetZDYHP.
		string path = GlobalClass.GetZDYHP_Path () + "/" + btn.transform.parent.name;
		File.Delete (path);
		Destroy (btn.transform.parent.gameObject);
		Resources.UnloadUnusedAssets ();
	}
	/// <summary>
	/// 当是免费产品时不显示高级功能
	/// </summary>
	private void IsPublic(bool Public)
	{
		// true only hides BottomBlocker. false shows it, hides BottomMiddle, makes four bottom
		// toggles interactable, turns three of them off (Convention keeps its state) and cancels
		// the irregular, pinhua and combination modes.
		if (Public) {
            UIController.UIObject.BottomBlocker.SetActive(false);
        } else {
            UIController.UIObject.BottomBlocker.SetActive(true);
            UIController.UIObject.BottomMiddle.SetActive(false);
            UIController.UIObject.BottomList.Find ("Convention").GetComponent<Toggle> ().interactable = true;
            UIController.UIObject.BottomList.Find ("Irregular").GetComponent<Toggle> ().interactable = true;
            UIController.UIObject.BottomList.Find ("Irregular").GetComponent<Toggle> ().isOn = false;
            UIController.UIObject.BottomList.Find ("Combination").GetComponent<Toggle> ().interactable = true;
            UIController.UIObject.BottomList.Find ("Combination").GetComponent<Toggle> ().isOn = false;
            UIController.UIObject.BottomList.Find ("Pinhua").GetComponent<Toggle> ().interactable = true;
            UIController.UIObject.BottomList.Find ("Pinhua").GetComponent<Toggle> ().isOn = false;
            UIController.UIObject.Irregular_Canel();
            UIController.UIObject.Pinhua_Canel();
            UIController.UIObject.Combination_Canel();
        }
	}
	/// <summary>
	/// Creats the ZJBDX.
	/// </summary>
	/// <param name="Tog">Tog.</param>
	private void CreatZJBDX(Toggle Tog)
	{
		if (Tog.isOn) {
			Tog.interactable = false;
			XilieName = Tog.name;
			// Only checks that the folder exists; an empty folder is reported inside GetZJBDX.
			if (Directory.Exists (GlobalClass.GetZJBDX_Path ())) {
				StartCoroutine ("GetZJBDX");
			} else
				UguiMessageBox.Show ("提醒", "您还未保存转角波导线方案");
		} else
			Tog.interactable = true;
	}
	/// <summary>
	/// Same flow as GetZDYHP but with the ZJBDXProduct prefab, a sprite made by
	/// ImageTool.CreatSprite and the ZJBDX folder.
	/// </summary>
	private IEnumerator GetZJBDX()
	{
		ProductList.transform.parent.parent.GetComponent<ScrollViewGrid> ().enabled = false;
		yield return null;
		DirectoryInfo dir = new DirectoryInfo (GlobalClass.GetZJBDX_Path());
		FileInfo[] images = dir.GetFiles ();
		WWW LoadTexture = null;
		if (images.Length > 0) {
            ClearList(ProductList);
			foreach (FileInfo temp in images) {
				if (temp.Extension == ".jpg" || temp.Extension == ".png") {
					LoadTexture = new WWW ("file://" + GlobalClass.EscapeURL (temp.FullName));
					yield return LoadTexture;
					if (string.IsNullOrEmpty (LoadTexture.error)) {
						// Stops adding items once another list has been selected.
						if (XilieName == "ZJBDX") {
							GameObject go = Instantiate (Resources.Load ("Prefabs/ZJBDXProduct")) as GameObject;
							go.name = temp.Name;
							Texture2D Tex = LoadTexture.texture;
							go.GetComponent<RectTransform> ().FindChild ("ProductImage").GetComponent<Image> ().sprite = 
							ImageTool.CreatSprite(LoadTexture.texture);
							go.GetComponent<RectTransform> ().SetParent (ProductList, false);
							go.GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 1);
							go.GetComponent<Toggle> ().isOn = false;
							go.GetComponent<Toggle> ().group = ProductList.GetComponent<ToggleGroup> ();
							go.GetComponent<ProductDrag> ().ParentScrollRect = ProductList.transform.parent.parent.GetComponent<ScrollRect> ();
							go.GetComponent<ToggleValueChange> ().ValueChange += new ToggleValueChange.ToggleValueChangeEventHandler (ZJBDX_Click);
							go.GetComponent<RectTransform> ().FindChild ("DeleteBtn").GetComponent<ButtonClick> ().ButtonOnClick += new ButtonClick.ButtonClickEventHandler (DeleteZJBDX_Click);
							Tex = null;
						} else
							break;
					}
				}
				yield return null;
			}
			LoadTexture = null;
            Resources.UnloadUnusedAssets();
		} else {
			UguiMessageBox.Show("提醒", "您还未保存转角波导线方案");
            ClearList(ProductList);
        }
	}
	/// <summary>
	/// Applies the selected ZJBDX.
	/// </summary>
	/// <param name="Tog">Tog.</param>
	private void ZJBDX_Click(Toggle Tog)
	{
		// The turn-off event is ignored; unlike the other toggle handlers, this one never changes
		// interactable.
		if (Tog.isOn) {
			if (UIController.UIObject.IsSelect != null) {
				UIController.UIObject.IsSelect.isOn = false;
			}
			ProductType = "public";
			IsPublic (true);
			if (UIController.UIObject.IsSelect != null) {
				UIController.UIObject.IsSelect.isOn = false;
			}
			if (TextureController.UserTexture.SelectTextureName != "组合铺贴@" + Tog.name.Split('.')[0])
            {
				// Reuses the thumbnail sprite's texture instead of reading the file again, and
				// registers it at its own width and height rather than doubled.
				Texture2D Tex = Tog.GetComponent<RectTransform> ().FindChild ("ProductImage").GetComponent<Image> ().sprite.texture;
				int w = Tex.width;
				int h = Tex.height;
				// A name containing "@" gives prefix@base; otherwise a trailing "@" is added, so
				// "w.png" gives prefix@w@.
				if(Tog.name.Contains("@"))
				TextureController.UserTexture.SelectTextureName = "组合铺贴@" + Tog.name.Split('.')[0];
				else
				TextureController.UserTexture.SelectTextureName = "组合铺贴@" + Tog.name.Split('.')[0] + "@";
				TextureController.UserTexture.SetSelectTexture(ImageTool.ApplyTextureByTexture(Tex),w,h);
				CombinationClass.CmbObject.IsChangedTexture = true;
                // Same dispatch order as GetBigZDYHP.
                if (CombinationClass.CmbObject.IsChangeTexture)
                {
                    //更换组合铺贴
                    UguiNoticeBox.Show("组合的产品不能应用在组合上");
                }
                else if (CutController.UserCut.IsCut)
                {
                    CutController.UserCut.GetProduct(TextureController.UserTexture.SelectTexture);
                }
                else if (PinhuaController.UserController.IsChangeTexture)
                {
					PinhuaController.UserController.ChangeTexture();
                }
            }
            else
            {
                if (CombinationClass.CmbObject.IsChangeTexture)
                {
                    //更换组合铺贴
                    UguiNoticeBox.Show("组合的产品不能应用在组合上");
                }
                else if (CutController.UserCut.IsCut)
                {
                    CutController.UserCut.GetProduct(TextureController.UserTexture.SelectTexture);
                }
                else if (PinhuaController.UserController.IsChangeTexture)
                {
                    PinhuaController.UserController.ChangeTexture();
                }
            }
        }
	}
	/// <summary>
	/// Deletes the ZJBDX.
	/// </summary>
	/// <param name="btn">Button.</param>
	private void DeleteZJBDX_Click(Button btn)
	{
		// The parent item is named after the file, so this rebuilds the path that GetZJBDX listed.
		string path = GlobalClass.GetZJBDX_Path () + "/" + btn.transform.parent.name;
		File.Delete (path);
		Destroy (btn.transform.parent.gameObject);
		Resources.UnloadUnusedAssets ();
	}
	public void RefreshZJBDX()
	{
		// Must be set before starting so that the XilieName check in GetZJBDX lets the listing
		// run.
		XilieName = "ZJBDX";
		StartCoroutine ("GetZJBDX");
	}

	/// <summary>
	/// ClearList.
	/// </summary>
	/// <param name="List">RectTransform.</param>
	private void ClearList(RectTransform List)
	{
		// Destroy is deferred to the end of the frame, so indexing the children while they are
		// still attached is stable.
		for (int i = 0; i < List.childCount; i++) {
			Destroy (List.GetChild (i).gameObject);
		}
        // Detaching makes childCount drop to zero at once, which the childCount == 10 checks in
        // the listing coroutines rely on.
        List.DetachChildren();
        Resources.UnloadUnusedAssets();
    }
	//创建产品列表
	private IEnumerator GetProduct(string parentid)
    {
        Debug.Log(parentid);
        ClearList (ProductList);
		// Grid layout stays off while items are added and is switched back on at ten items or at
		// the end.
		ProductList.transform.parent.parent.GetComponent<ScrollViewGrid> ().enabled = false;
		ProductList.transform.parent.parent.GetComponent<ScrollRect> ().velocity = Vector2.zero;
		ProductList.anchoredPosition = new Vector2 (ProductList.anchoredPosition.x, 0);
		// Set when the listing stops early because XilieName changed, so the grid is not
		// re-enabled for a list that was replaced.
		bool IsBreak = false;
        foreach (XmlNode node in GlobalClass.ProductNodes)
        {
			// ProductId mode is checked on every node. Every node whose cid matches is added, and
			// this branch does not wait between items.
			if (ProductId != string.Empty)
            {
                if (node.Attributes["cid"].Value == ProductId)
                {
                    string ImagePath = "file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value);

                    GameObject ProductObject = Instantiate(Resources.Load("Prefabs/DIYProductBase")) as GameObject;
					// Long-press deletion is attached only when the user category is being listed.
					if(parentid == GlobalClass.UserProductPid)
                    {
                        ProductObject.GetComponent<ToggleValueChange>().LongPress += new ToggleValueChange.LongPressEventHandler(DeleteProduct);
                    }
                    ProductObject.name = node.Attributes["cid"].Value;
                    ProductObject.GetComponent<RectTransform>().FindChild("MainPanel/ProductName").GetComponent<Text>().text = node.Attributes["title"].Value;
                    ProductObject.GetComponent<ImageItem>().ImagePath = ImagePath;
                    ProductObject.GetComponent<RectTransform>().SetParent(ProductList, false);
                    ProductObject.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                    ProductObject.GetComponent<Toggle>().isOn = false;
                    ProductObject.GetComponent<ProductDrag>().ParentScrollRect = ProductList.transform.parent.parent.GetComponent<ScrollRect>();
                    ProductObject.GetComponent<Toggle>().group = ProductList.GetComponent<ToggleGroup>();
                    ProductObject.GetComponent<ToggleValueChange>().ValueChange += new ToggleValueChange.ToggleValueChangeEventHandler(Product_Click);
                }
            }
			else
            {
				// Category mode: direct products of parentid that have a puthumb, in XML order.
				// ImageItem gets the src file, and GetBigProduct later loads puthumb.
				if (node.Attributes ["parentid"].Value == parentid && !string.IsNullOrEmpty(node.Attributes ["puthumb"].Value)) 
				{
					string ImagePath = "file://" + GlobalClass.EscapeURL (GlobalClass.GetProduct_Path () + "/" + node.Attributes ["src"].Value);
					// User products are stored in their own folder, so their image path uses a
					// different root.
					if (parentid == GlobalClass.UserProductPid) 
						ImagePath = "file://" + GlobalClass.EscapeURL (GlobalClass.GetUserProduct_Path () + "/" + node.Attributes ["src"].Value);

					// If another list was selected while this one was being built, the listing
					// stops.
					if(parentid == XilieName)
					{
						GameObject ProductObject = Instantiate (Resources.Load ("Prefabs/DIYProductBase")) as GameObject;
						if(parentid == GlobalClass.UserProductPid)
						{
							ProductObject.GetComponent<ToggleValueChange> ().LongPress += new ToggleValueChange.LongPressEventHandler (DeleteProduct);
						}
						ProductObject.name = node.Attributes ["cid"].Value;
						ProductObject.GetComponent<RectTransform> ().FindChild ("MainPanel/ProductName").GetComponent<Text> ().text = node.Attributes ["title"].Value;
						ProductObject.GetComponent<ImageItem> ().ImagePath = ImagePath;
						ProductObject.GetComponent<RectTransform> ().SetParent (ProductList, false);
						ProductObject.GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 1);
						ProductObject.GetComponent<Toggle> ().isOn = false;
						ProductObject.GetComponent<ProductDrag> ().ParentScrollRect = ProductList.transform.parent.parent.GetComponent<ScrollRect> ();
						ProductObject.GetComponent<Toggle> ().group = ProductList.GetComponent<ToggleGroup> ();
						ProductObject.GetComponent<ToggleValueChange> ().ValueChange += new ToggleValueChange.ToggleValueChangeEventHandler (Product_Click);
						// The grid comes on as soon as the tenth item exists; with 25 products it
						// switches on at item 10 and stays on.
						if(ProductList.childCount == 10)
							ProductList.transform.parent.parent.GetComponent<ScrollViewGrid> ().enabled = true;
						yield return null;
					}
					else
					{
						IsBreak = true;
						break;
					}
				}
			}
        }
		// Handles short lists: with 4 products the count never reaches 10, so the grid is enabled
		// here unless the listing was stopped early.
		if (!ProductList.transform.parent.parent.GetComponent<ScrollViewGrid> ().enabled && !IsBreak) {
			ProductList.transform.parent.parent.GetComponent<ScrollViewGrid> ().enabled = true;
		}
		// Clears the one-shot filter even if the listing stopped early.
		ProductId = string.Empty;
    }
	/// <summary>
	/// Deletes the product.
	/// </summary>
	/// <param name="tog">Tog.</param>
	private void DeleteProduct(Toggle tog)
	{
		// Asks for confirmation; only the Yes button starts the server request.
		UguiMessageBox.Show ("提示", "您确定要删除该产品" + tog.transform.Find ("MainPanel/ProductName").GetComponent<Text> ().text + "吗", UguiMessageButtonStyle.OkAndCanel,
			(UguiMessageButton ubtn) => {
				if(ubtn == UguiMessageButton.Yes)
				{
					StartCoroutine(DeleteUserProductByNetwork(tog.name, tog.gameObject));
				}
			});
	}
	/// <summary>
	/// Deletes the product by network.
	/// </summary>
	/// <returns>The user product by network.</returns>
	/// <param name="id">Identifier.</param>
	private IEnumerator DeleteUserProductByNetwork(string id, GameObject go)
	{
		// Waits a frame so the message box callback has returned before the request starts.
		yield return null;
		string LocalVersion = string.Empty;
		// LocalVersion stays empty if the user products XML or its version attribute is missing.
		if (File.Exists(GlobalClass.GetUserProduct_Path() + "/products_content.xml")) {
			XmlDocument xmlDoc = new XmlDocument ();
			xmlDoc.Load (GlobalClass.GetUserProduct_Path() + "/products_content.xml");
			XmlNode root = xmlDoc.SelectSingleNode ("note");
			if (root.Attributes ["version"] != null) 
				LocalVersion = root.Attributes ["version"].Value;
		}
		// The server gets the action, the product id, the user name and the local version.
		WWWForm message = new WWWForm();
		message.AddField("a", "delproduct");
		message.AddField("id", id);
		message.AddField("name", UserDataHelper.User_Name);
		message.AddField ("version", LocalVersion);
		WWW NetworkObject = new WWW(GlobalClass.NetworkApi, message);
		yield return NetworkObject;
		if (string.IsNullOrEmpty (NetworkObject.error)) {
			// The reply is split on '*'. "-1" carries a message to show; "1" carries the new
			// version. Any other code is ignored.
			string[] Results = NetworkObject.text.Split('*');
			Debug.Log (NetworkObject.text);
			switch (Results [0]) {
			case "-1":
				UguiMessageBox.Show ("提示", Results [1]);
				break;
			case "1":
				XmlDocument myXmlDoc = new XmlDocument ();
				myXmlDoc.Load (GlobalClass.GetUserProduct_Path() + "/products_content.xml");
				XmlNodeList nodes = myXmlDoc.SelectSingleNode ("note").ChildNodes;
				XmlNode root = myXmlDoc.SelectSingleNode ("note");
				if (root.Attributes ["version"] != null) {
					// Stores the server's version on the root node, adding the attribute if it is
					// missing.
					root.Attributes ["version"].Value = Results [1];
				} else {
					XmlElement note = (XmlElement)root;
					note.SetAttribute ("version", Results [1]);
				}
				foreach (XmlNode node in nodes) {
					if (node.Attributes ["cid"].Value == id) {
						// Removes both image files of the product: the src file and the puthumb
						// file.
						File.Delete (GlobalClass.GetUserProduct_Path () + "/" + node.Attributes ["src"].Value);
						File.Delete (GlobalClass.GetUserProduct_Path () + "/" + node.Attributes ["puthumb"].Value);
						//在Zips XML刪除數據
						try {
							// Any failure while editing zips.xml is swallowed, so the product
							// entry is still removed afterwards.
							string zipsPath = GlobalClass.GetBrand_FilePath() + "/zips.xml";
							XmlDocument XDT = new XmlDocument ();
							XDT.Load (zipsPath);
							XmlNodeList XmlNodes = XDT.SelectNodes ("note/xml");
							XmlNode zipsroot = XDT.SelectSingleNode ("note");
							int count = 0;
							for (int i = XmlNodes.Count - 1; i >= 0; i--) {
								if (XmlNodes [i].Attributes ["title"].Value == "user/" + UserDataHelper.User_Name + "/" + node.Attributes ["src"].Value || XmlNodes [i].Attributes ["title"].Value == "user/" + UserDataHelper.User_Name + "/" + node.Attributes ["puthumb"].Value) {
									zipsroot.RemoveChild (XmlNodes [i]);
									count++;
								}
								if (count == 2)
									break;
							}
							XDT.Save (GlobalClass.GetBrand_FilePath() + "/zips.xml");
						} catch {
						}
						// The loop ends right after this removal, so ChildNodes is not enumerated
						// further once it has changed.
						myXmlDoc.SelectSingleNode ("note").RemoveChild (node);
						Destroy (go);
						break;
					}
				}
				myXmlDoc.Save (GlobalClass.GetUserProduct_Path() + "/products_content.xml");
				// Reloads the in-memory product data from the saved XML.
				GlobalClass.ResetProductContent ();
				break;
			}
		} else
			Debug.Log (NetworkObject.error);
	}
	public void RefreshUserProduct()
	{
		// Re-lists only when the user category is on screen; otherwise nothing happens.
		if (XilieName == GlobalClass.UserProductPid)
			StartCoroutine (GetProduct (GlobalClass.UserProductPid));
	}

	/// <summary>
	/// Applies the selected product.
	/// </summary>
	/// <param name="Tog">Tog.</param>
	private void Product_Click(Toggle Tog)
	{
		// Only the toggle being turned on loads the product.
		if(Tog.isOn)
		{
			StartCoroutine(GetBigProduct(Tog.name));
		}
	}
	private IEnumerator GetBigProduct(string id)
	{
        if (UIController.UIObject.IsSelect != null)
        {
            UIController.UIObject.IsSelect.isOn = false;
        }
        // SelectTextureName holds the id of the current texture; the same id skips loading and
        // only runs the mode dispatch in the else branch.
        if (TextureController.UserTexture.SelectTextureName != id)
        {
            WWW LoadTexture = null;
            foreach (XmlNode node in GlobalClass.ProductNodes)
            {
                if (node.Attributes["cid"].Value == id)
                {
                    // User products always count as "public" and load from the user folder; other
                    // products take their protype and load from the product folder.
                    if (node.Attributes["parentid"].Value == GlobalClass.UserProductPid)
                    {
                        ProductType = "public";
                        LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetUserProduct_Path() + "/" + node.Attributes["puthumb"].Value));
                    }
                    else
                    {
                        ProductType = node.Attributes["protype"].Value;
                        LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["puthumb"].Value));
                    }
                    if (ProductType == "public")
                    {
                        IsPublic(true);
                    }
                    else
                    {
                        IsPublic(false);
                    }
                    // The name is set before the load finishes, so it changes even if the load
                    // fails.
                    TextureController.UserTexture.SelectTextureName = id;
                    yield return LoadTexture;
                    if (string.IsNullOrEmpty(LoadTexture.error))
                    {
                        int w = LoadTexture.texture.width;
                        int h = LoadTexture.texture.height;
							// Runs before SetSelectTexture, so it compares the id with the
							// previous texture's name. A message is sent only for non-user
							// products that differ from the previous texture or when no texture
							// has been set yet.
							if (node.Attributes ["parentid"].Value != GlobalClass.UserProductPid) {
								if (TextureController.UserTexture.SelectTexture != null) {
										if (TextureController.UserTexture.SelectTexture.name != id)
										SendMessageToServer.SendProductMessage (id);
								} else
									SendMessageToServer.SendProductMessage (id);
							}
                        // Unlike the ZDYHP images, product textures are registered at their own
                        // pixel size.
                        TextureController.UserTexture.SetSelectTexture(ImageTool.ApplyTextureByTexture(LoadTexture.texture), w, h);
                        // Combination and pinhua only take "public" products, while cut mode takes
                        // any product.
                        if (CombinationClass.CmbObject.IsChangeTexture)
                        {
                            //更换组合铺贴
                            if (ProductType == "public")
                            {
                                CombinationClass.CmbObject.ChangeTexture();
                            }
                        }
                        else if (CutController.UserCut.IsCut)
                        {
                            CutController.UserCut.GetProduct(TextureController.UserTexture.SelectTexture);
                        }
                        else if (PinhuaController.UserController.IsChangeTexture)
                        {
                            if (ProductType == "public")
                            {
                                PinhuaController.UserController.ChangeTexture();
                            }
                        }
                    }
                    // Only the first node with this cid is used; if none matches, nothing is
                    // loaded.
                    break;
                }
            }
            LoadTexture = null;
            Resources.UnloadUnusedAssets();
        }
        else
        {
            if (CombinationClass.CmbObject.IsChangeTexture)
            {
                //更换组合铺贴
                if (ProductType == "public")
                {
                    CombinationClass.CmbObject.ChangeTexture();
                }
            }
            else if (CutController.UserCut.IsCut)
            {
                CutController.UserCut.GetProduct(TextureController.UserTexture.SelectTexture);
            }
            else if (PinhuaController.UserController.IsChangeTexture)
            {
                if (ProductType == "public")
                {
                    PinhuaController.UserController.ChangeTexture();
                }
            }
            else if (TextureController.UserTexture.PavingType == PavingMethod.Irregular)
            {
                // Only in the same-product case, irregular paving reopens its panel and reapplies
                // the texture.
                UIController.UIObject.Irregular_Show();
                IrregularController.UserIrregular.SetTexture();
            }
        }
    }

	/// <summary>
	/// 选择产品
	/// </summary>
	/// <param name="SelectText">选择的关键字</param>
	public void SelectProduct(InputField SelectText)
	{
		// An empty search text is ignored.
		if(SelectText.text != string.Empty)
			StartCoroutine (GetSelectProduct(SelectText.text));
	}
	private IEnumerator GetSelectProduct(string SelectText)
	{
		ClearList (ProductList);
		ProductList.transform.parent.parent.GetComponent<ScrollViewGrid> ().enabled = false;
		ProductList.transform.parent.parent.GetComponent<ScrollRect> ().velocity = Vector2.zero;
		ProductList.anchoredPosition = new Vector2 (ProductList.anchoredPosition.x, 0);
		bool IsBreak = false;
		// Records the category shown when the search started; if XilieName changes, the loop stops
		// and the grid is not re-enabled.
		string parentid = XilieName;
		foreach (XmlNode node in GlobalClass.ProductNodes)
		{
			if (parentid == XilieName) {
				// Searches all product nodes, not just the current category, with a
				// case-insensitive title match; nodes without a puthumb are skipped.
				if (node.Attributes ["title"].Value.ToUpper().Contains(SelectText.ToUpper()) && !string.IsNullOrEmpty (node.Attributes ["puthumb"].Value)) {
					string ImagePath = "file://" + GlobalClass.EscapeURL (GlobalClass.GetProduct_Path () + "/" + node.Attributes ["src"].Value);
					if (node.Attributes ["parentid"].Value == GlobalClass.UserProductPid)
						ImagePath = "file://" + GlobalClass.EscapeURL (GlobalClass.GetUserProduct_Path () + "/" + node.Attributes ["src"].Value);
					GameObject ProductObject = Instantiate (Resources.Load ("Prefabs/DIYProductBase")) as GameObject;
					// Long-press deletion follows the category shown when the search started, not
					// each result's own parent.
					if (parentid == GlobalClass.UserProductPid) {
						ProductObject.GetComponent<ToggleValueChange> ().LongPress += new ToggleValueChange.LongPressEventHandler (DeleteProduct);
					}
					ProductObject.name = node.Attributes ["cid"].Value;
					ProductObject.GetComponent<RectTransform> ().FindChild ("MainPanel/ProductName").GetComponent<Text> ().text = node.Attributes ["title"].Value;
					ProductObject.GetComponent<ImageItem> ().ImagePath = ImagePath;
					ProductObject.GetComponent<RectTransform> ().SetParent (ProductList, false);
					ProductObject.GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 1);
					ProductObject.GetComponent<Toggle> ().isOn = false;
					ProductObject.GetComponent<ProductDrag> ().ParentScrollRect = ProductList.transform.parent.parent.GetComponent<ScrollRect> ();
					ProductObject.GetComponent<Toggle> ().group = ProductList.GetComponent<ToggleGroup> ();
					ProductObject.GetComponent<ToggleValueChange> ().ValueChange += new ToggleValueChange.ToggleValueChangeEventHandler (Product_Click);
					// Same ten-item grid rule as GetProduct.
					if (ProductList.childCount == 10)
						ProductList.transform.parent.parent.GetComponent<ScrollViewGrid> ().enabled = true;
					yield return null;
				}
			} else {
				IsBreak = true;
				break;
			}
		}
		if (!ProductList.transform.parent.parent.GetComponent<ScrollViewGrid> ().enabled && !IsBreak) {
			ProductList.transform.parent.parent.GetComponent<ScrollViewGrid> ().enabled = true;
		}
	}
	/// <summary>
	/// ASR
	/// </summary>
	public void ASR(InputField CallBackField)
	{
		// Hands the input field to ASRController.Show.
		ASRController.Show(CallBackField);
	}
	//=========================图片检索===============================
	/// <summary>
	/// Images the search.
	/// </summary>
	public void ImageSearch()
	{
		ImageSearchController.Show (delegate(string Result) {
			// The result is "type*ids", where the ids are separated by '$' and only the part
			// before '-' is used. For example, "1*12-x$30-y" lists cids 12 and 30. "-1" shows an
			// error, and any other type is ignored.
			string IStype = Result.Split('*')[0];
			switch (IStype) {
			case "1":
				string[] productIds = Result.Split ('*') [1].Split ('$');
				StartCoroutine (ISearchImage(productIds));
				break;
			case "-1":
				UguiMessageBox.Show ("提示", "检索错误");
				break;
			}
		});
	}
	/// <summary>
	/// 图片检索
	/// </summary>
	/// <returns>The search image.</returns>
	private IEnumerator ISearchImage(string[] productIds)
	{
		ClearList (ProductList);
		ProductList.transform.parent.parent.GetComponent<ScrollViewGrid> ().enabled = false;
		ProductList.transform.parent.parent.GetComponent<ScrollRect> ().velocity = Vector2.zero;
		ProductList.anchoredPosition = new Vector2 (ProductList.anchoredPosition.x, 0);
		// Captured so that a later category change stops adding items.
		string parentid = XilieName;
		bool IsBreak = false;
		for (int i = 0; i < productIds.Length; i++)
		{
			foreach (XmlNode node in GlobalClass.ProductNodes)
			{
				if (parentid == XilieName) {
					// For each returned id, the first node with that cid and a non-empty puthumb
					// is added, so the list follows the search order.
					if (node.Attributes ["cid"].Value == productIds [i].Split ('-') [0] && !string.IsNullOrEmpty (node.Attributes ["puthumb"].Value)) {
						string ImagePath = "file://" + GlobalClass.EscapeURL (GlobalClass.GetProduct_Path () + "/" + node.Attributes ["src"].Value);
						if (node.Attributes ["parentid"].Value == GlobalClass.UserProductPid)
							ImagePath = "file://" + GlobalClass.EscapeURL (GlobalClass.GetUserProduct_Path () + "/" + node.Attributes ["src"].Value);
						GameObject ProductObject = Instantiate (Resources.Load ("Prefabs/DIYProductBase")) as GameObject;
						if (parentid == GlobalClass.UserProductPid) {
							ProductObject.GetComponent<ToggleValueChange> ().LongPress += new ToggleValueChange.LongPressEventHandler (DeleteProduct);
						}
						ProductObject.name = node.Attributes ["cid"].Value;
						ProductObject.GetComponent<RectTransform> ().FindChild ("MainPanel/ProductName").GetComponent<Text> ().text = node.Attributes ["title"].Value;
						ProductObject.GetComponent<ImageItem> ().ImagePath = ImagePath;
						ProductObject.GetComponent<RectTransform> ().SetParent (ProductList, false);
						ProductObject.GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 1);
						ProductObject.GetComponent<Toggle> ().isOn = false;
						ProductObject.GetComponent<ProductDrag> ().ParentScrollRect = ProductList.transform.parent.parent.GetComponent<ScrollRect> ();
						ProductObject.GetComponent<Toggle> ().group = ProductList.GetComponent<ToggleGroup> ();
						ProductObject.GetComponent<ToggleValueChange> ().ValueChange += new ToggleValueChange.ToggleValueChangeEventHandler (Product_Click);
						if (ProductList.childCount == 10)
							ProductList.transform.parent.parent.GetComponent<ScrollViewGrid> ().enabled = true;
						// Stops at the first match, so each id adds at most one item.
						break;
					}
				} else {
					// Once XilieName has changed, each remaining id exits here at once, so the
					// outer loop runs on without adding items.
					IsBreak = true;
					break;
				}
			}
			// One frame per searched id, whether or not a match was found.
			yield return null;
		}
		// A short result list gets its grid enabled here unless the search was stopped early.
		if (!ProductList.transform.parent.parent.GetComponent<ScrollViewGrid> ().enabled && !IsBreak) {
			ProductList.transform.parent.parent.GetComponent<ScrollViewGrid> ().enabled = true;
		}
	}
}
