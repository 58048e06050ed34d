/*
 * Fills ProductList with one toggle for each entry of psbproduct.xml whose parentname equals
 * ParentName, and switches the additive scene when one is chosen. The XML nodes are cached in the
 * static PSBProductNode and loaded once. The per-instance PSBProductHashTable maps each entry id
 * to its node, so the click handler can find the scene name, URL and version. A chosen scene is
 * read from its local .unity3d file when present, with its stored version checked, or else
 * downloaded and saved first. Each successful path records the previous scene in
 * GlobalClass.UnLoadSceneName before replacing OpenSceneName and starting the load.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using UnityEngine.UI;

public class PSBLoadProduct : MonoBehaviour {

    public RectTransform ProductList;

    /*所有产品的父节点的名字*/
    public static string ParentName;

    public static XmlNodeList PSBProductNode;

    /*产品列表*/
    public Hashtable PSBProductHashTable = new Hashtable();


    void Start() {
        // The list is only built when ModeStaticClass.ModeClass.IsPSB is set.
        if (ModeStaticClass.ModeClass.IsPSB) {
            StartCoroutine("LoadProduct");
        }
    }

    IEnumerator LoadProduct() {
        yield return null;
        // The cache is static and shared by all instances, so only the first load reads the file.
        if (PSBProductNode == null) {
            string FilePath = GlobalClass.GetXml_Path() + "/psbproduct.xml";
            XmlDocument XDT = new XmlDocument();
            XDT.Load(FilePath);
            PSBProductNode = XDT.SelectSingleNode("note").ChildNodes;
        }

        ClearList(ProductList);
        // The grid layout is switched off while entries are added. The scroll is stopped and moved
        // back to its horizontal start, keeping its vertical position.
        ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = false;
        ProductList.transform.parent.parent.GetComponent<ScrollRect>().velocity = Vector2.zero;
        ProductList.anchoredPosition = new Vector2(0, ProductList.anchoredPosition.y);
        foreach (XmlNode node in PSBProductNode) {
            // Only elements named xml are used; other child nodes are skipped.
            if (node.Name == "xml") {
                if (node.Attributes["parentname"].Value == ParentName) {
                    // Ids must be unique within this instance's table, because Hashtable.Add
                    // throws on a repeated key.
                    PSBProductHashTable.Add(node.Attributes["id"].Value, node);
                    GameObject go = Instantiate(Resources.Load("Prefabs/PSBProductBase")) as GameObject;
                    go.name = node.Attributes["id"].Value;
                    go.transform.SetParent(ProductList, false);
                    go.transform.FindChild("MainPanel/ProductName").GetComponent<Text>().text = node.Attributes["title"].Value;
                 
                    string ImagePath = "file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path() + "/" + node.Attributes["src"].Value);
                    // Only the image path is handed to ImageItem; no image is loaded here.
                    go.GetComponent<ImageItem>().ImagePath = ImagePath;

                    // Entries whose scene file is not yet on disk are drawn half transparent.
                    if (!System.IO.File.Exists(GlobalClass.GetScene_Path() + "/" + node.Attributes["scenename"].Value + ".unity3d")) {
                        go.GetComponent<ImageItem>().ImageBase.color = new Color(1, 1, 1,0.5f);
                    }

                    // The scene that is already open starts selected and locked, so it cannot be
                    // chosen again.
                    if (node.Attributes["scenename"].Value == GlobalClass.OpenSceneName) {
                        go.GetComponent<Toggle>().isOn = true;
                        go.GetComponent<Toggle>().interactable = false;
                    }
                    go.GetComponent<Toggle>().group = ProductList.GetComponent<ToggleGroup>();
                    go.GetComponent<ToggleValueChange>().ValueChange += PSBProduct_Click;
                    // The grid is switched back on once five entries exist, while the remaining
                    // entries are still being added.
                    if (ProductList.childCount==5) {
                        ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = true;
                    }
                    // Adds one entry per frame.
                    yield return null;
                }
            }
        }

        // Lists with fewer than five entries reach this point with the grid still off.
        if (!ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled) {
            ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = true;
        }
    }

    /// <summary>
    /// A toggle turned on is locked and starts the scene load; a toggle turned off becomes
    /// clickable again.
    /// </summary>
    public void PSBProduct_Click(Toggle Tog) {
        if (Tog.isOn) {
            Tog.interactable = false;
            StartCoroutine(LoadScene(Tog.name));
        } else {
            Tog.interactable = true;
        }
    }

    private IEnumerator LoadScene(string Id) {

        // The toggle's name is the id set when the list was built, so this lookup finds the node;
        // nothing happens if that scene is already open.
        XmlNode TempNode = (XmlNode)PSBProductHashTable[Id];
        string SceneName = TempNode.Attributes["scenename"].Value;
        if (SceneName != GlobalClass.OpenSceneName) {
            // With no local file, the scene is downloaded from the node's url behind a waiting
            // box. It is saved together with the node's version so later loads can compare
            // versions.
            if (!System.IO.File.Exists(GlobalClass.GetScene_Path() + "/" + SceneName + ".unity3d")) {
                WWW LoadScene = new WWW(TempNode.Attributes["url"].Value);
                UguiWaitingBox.Show("下载文件中...", LoadScene, (WWWResult) => {
                    UguiWaitingBox.Close();
                    if (string.IsNullOrEmpty(WWWResult.error)) {
                        string PathString = GlobalClass.GetScene_Path() + "/" + SceneName + ".unity3d";
                        System.IO.File.WriteAllBytes(PathString, PressData.StructToByte(new MySceneFile(WWWResult.bytes, TempNode.Attributes["version"].Value.ToString())));

                        UguiWaitingBox.Show("加载中...");
                        // Uses the downloaded bundle directly rather than reading back the saved
                        // file.
                        PeiZhuanController.SceneTemp = LoadScene.assetBundle;

                        // The order matters: the previous scene name is stored before
                        // OpenSceneName is replaced.
                        GlobalClass.UnLoadSceneName = GlobalClass.OpenSceneName;
                        GlobalClass.OpenSceneName = SceneName;

                        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(SceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
                    } else {
                        UguiMessageBox.Show("提示", "文件下载失败");
                    }
                });
            } else {

                UguiWaitingBox.Show("加载中...");

                WWW LoadScene = new WWW("file://" + GlobalClass.EscapeURL(GlobalClass.GetScene_Path() + "/" + SceneName + ".unity3d"));

                yield return LoadScene;
                if (string.IsNullOrEmpty(LoadScene.error)) {
                    // The file holds the bundle bytes and a version, and the bundle is used as is
                    // when that version equals the node's version.
                    MySceneFile msf = PressData.ByteToStruct(LoadScene.bytes);
                    if (msf.Version == TempNode.Attributes["version"].Value.ToString()) {
                        PeiZhuanController.SceneTemp = AssetBundle.LoadFromMemory(msf.AbByte);

                        GlobalClass.UnLoadSceneName = GlobalClass.OpenSceneName;
                        GlobalClass.OpenSceneName = SceneName;

                        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(SceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
                    } else {

                        UguiWaitingBox.Close();
                        // On a version mismatch the user is asked. OK downloads and saves the new
                        // file through UpdateScene, and Cancel loads the older bundle already on
                        // disk.
                        UguiMessageBox.Show("提示", "该文件已经更新，是否需要更新？", UguiMessageButtonStyle.OkAndCanel, (Ubtn) => {
                            if (Ubtn == UguiMessageButton.btnOk) {
                                UpdateScene(TempNode.Attributes["url"].Value, SceneName, TempNode.Attributes["version"].Value);
                            } else {
                                PeiZhuanController.SceneTemp = AssetBundle.LoadFromMemory(msf.AbByte);

                                GlobalClass.UnLoadSceneName = GlobalClass.OpenSceneName;
                                GlobalClass.OpenSceneName = SceneName;

                                UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(SceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
                            }
                        });
                    }

                } else {
                    // A failed read closes the waiting box and shows an error message.
                    UguiWaitingBox.Close();
                    UguiMessageBox.Show("提示", "加载失败");
                }

            }
        }
    }

    /// <summary>
    /// Follows the same download, save and load steps as the missing-file branch of LoadScene, but
    /// takes the version as an argument and overwrites the outdated file.
    /// </summary>
    private void UpdateScene(string Url, string SceneName, string Version) {

        WWW LoadScene = new WWW(Url);

        UguiWaitingBox.Show("下载文件中...", LoadScene, (WWWResult) => {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(LoadScene.error)) {
                string PathString = GlobalClass.GetScene_Path() + "/" + SceneName + ".unity3d";
                System.IO.File.WriteAllBytes(PathString, PressData.StructToByte(new MySceneFile(LoadScene.bytes, Version)));

                UguiWaitingBox.Show("加载中...");
                PeiZhuanController.SceneTemp = LoadScene.assetBundle;

                GlobalClass.UnLoadSceneName = GlobalClass.OpenSceneName;
                GlobalClass.OpenSceneName = SceneName;

                UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(SceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            } else {
                UguiMessageBox.Show("提示", "文件下载失败");
            }
        });
    }

    /// <summary>
    /// Deferred Destroy keeps childCount steady during the loop, and DetachChildren then empties
    /// the list immediately.
    /// </summary>
    private void ClearList(RectTransform List) {
        for (int i = 0; i < List.childCount; i++) {
            Destroy(List.GetChild(i).gameObject);
        }

        //脱离父物体
        List.DetachChildren();
        Resources.UnloadUnusedAssets();
    }
}
