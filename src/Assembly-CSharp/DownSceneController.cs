/*
 * Keeps a queue of scene downloads that survives scene loads and app restarts, and shows it in a
 * list panel. Awake keeps one instance, loads the queue into HTList from DownList.xml, and may
 * start at once on a local network. AddElement and DeleteElement keep that file in step with the
 * list. StartDown always works on the head of HTList: it downloads each listed scene file whose
 * stored version differs, and UpdateComplete then either drops the item or moves it to the tail as
 * failed. StartDown and StopDownLoad treat row 0 of the panel as the row for HTList[0], so panel
 * rows and queue entries must stay in the same order.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class DownSceneController : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance's Awake and used as the shared entry point afterwards.
    /// </summary>
    public static DownSceneController Init;
    /// <summary>
    /// The request for the file now downloading; Update reads its progress and StopDownLoad aborts
    /// it.
    /// </summary>
    private UnityWebRequest NetWorkObject;
    /// <summary>
    /// Queue of DownScene entries. State is 0 for waiting, 1 for downloading and -1 for failed.
    /// Index 0 is the item being downloaded or next in line.
    /// </summary>
    public ArrayList HTList = new ArrayList();
    /// <summary>
    /// Content transform of the open list panel, or null before ShowDownSceneList runs. Each row is
    /// named by its DownScene Id.
    /// </summary>
    private RectTransform List;
    /// <summary>
    /// Panel row of the current download, whose slider Update moves.
    /// </summary>
    private GameObject DownUI;
    /// <summary>
    /// Container whose children are SceneItem objects named by scene Id; may be null.
    /// </summary>
    public RectTransform SceneList;
    /// <summary>
    /// SceneItem that matches the current download; it receives its state and the remaining
    /// progress.
    /// </summary>
    public SceneItem DownSceneItem;
    /// <summary>
    /// True while a run is active; StartDown starts itself again only while this is set.
    /// </summary>
    private bool IsStartDown;
    private GameObject DownCanvasUI;
    /// <summary>
    /// Number of scene files in the current item, used as the progress denominator.
    /// </summary>
    private int DownFileTotal;
    /// <summary>
    /// Files already handled in the current item, counted whether they were downloaded or already
    /// up to date.
    /// </summary>
    private int DownedCount;

    private void Awake()
    {
        // A later instance skips all setup but is not removed here.
        if (Init == null)
        {
            Init = this;
            DontDestroyOnLoad(gameObject);
            // Loads the queue before the scene path lookup that follows.
            GetListXML();
            GlobalClass.GetScene_Path();
        }
    }

    public void StartButton_Click(Button Btn)
    {
        // With an empty queue the button does nothing.
        if (this.HTList.Count > 0)
        {
            switch (Application.internetReachability)
            {
                case NetworkReachability.NotReachable:
                    UguiMessageBox.Show("提示", "网络不可用，请先开启网络");
                    return;

                case NetworkReachability.ReachableViaCarrierDataNetwork:
                    // On mobile data the download starts only after the user confirms with OK.
                    UguiMessageBox.Show("提示", "您当前使用的是移动数据连接，需要耗费流量，是否要开启下载？", UguiMessageButtonStyle.OkAndCanel, delegate (UguiMessageButton Ubtn) {
                        if (Ubtn == UguiMessageButton.Ok)
                        {
                            this.StartDownLoad();
                        }
                    });
                    return;

                case NetworkReachability.ReachableViaLocalAreaNetwork:
                    this.StartDownLoad();
                    return;
            }
        }
    }

    private void StartDownLoad()
    {
        // Every entry is reset to waiting, failed ones included, so the whole queue is tried
        // again.
        for (int j = 0; j < this.HTList.Count; j++)
        {
            DownScene scene = (DownScene) this.HTList[j];
            scene.State = 0;
            // Storing the value back keeps the list entry in step with the changed State.
            this.HTList[j] = scene;
            // Rows are found by Id because each row is named after its entry.
            if ((this.List != null) && (this.List.Find(scene.Id) != null))
            {
                this.List.FindChild(scene.Id).Find("State").gameObject.SetActive(true);
                this.List.FindChild(scene.Id).Find("State").GetComponent<Text>().text = "等待中...";
                this.List.FindChild(scene.Id).Find("Slider").gameObject.SetActive(false);
                this.List.FindChild(scene.Id).Find("Edit/DeleteBtn").gameObject.SetActive(true);
            }
        }
        this.DownCanvasUI.transform.Find("UI/Window/Bottom/StopBtn").gameObject.SetActive(true);
        // Started by name so that StopDownLoad's StopCoroutine("StartDown") can stop it.
        base.StartCoroutine("StartDown");
        this.DownCanvasUI.transform.Find("UI/Window/Bottom/StartBtn").gameObject.SetActive(false);
    }

    public void StopDownLoad(Button Btn)
    {
        // Returns the head row to its waiting look.
        if (this.List.GetChild(0) != null)
        {
            this.List.GetChild(0).Find("State").gameObject.SetActive(true);
            this.List.GetChild(0).Find("Edit/DeleteBtn").gameObject.SetActive(true);
            this.List.GetChild(0).Find("State").GetComponent<Text>().text = "等待中...";
            this.List.GetChild(0).Find("Slider").gameObject.SetActive(false);
        }
        if (this.DownSceneItem != null)
        {
            this.DownSceneItem.State = SceneItem.ItemState.Waiting;
        }
        // The head goes back to waiting, so the next run starts with the same item.
        DownScene scene = (DownScene) this.HTList[0];
        scene.State = 0;
        this.HTList[0] = scene;
        this.DownCanvasUI.transform.FindChild("UI/Window/Bottom/StartBtn").gameObject.SetActive(true);
        Btn.gameObject.SetActive(false);
        if (this.NetWorkObject != null)
        {
            // Aborting ends the pending Send, and the named coroutine is stopped just below.
            this.NetWorkObject.Abort();
        }
        this.IsStartDown = false;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        base.StopCoroutine("StartDown");
    }

    public void DeleteDownBase(Button Btn)
    {
        // The delete button sits two levels below its row, and the row's name is the entry's Id.
        string name = Btn.transform.parent.parent.name;
        for (int j = 0; j < this.HTList.Count; j++)
        {
            DownScene scene = (DownScene) this.HTList[j];
            if (scene.Id == name)
            {
                this.HTList.RemoveAt(j);
                // Detaching first takes the row out of the layout at once, because Destroy only
                // runs at the end of the frame.
                Btn.transform.parent.parent.parent = null;
                // Removes the entry from DownList.xml as well, so it does not come back at the
                // next launch.
                this.DeleteElement(name);
                Destroy(Btn.transform.parent.parent.gameObject);
                if ((this.SceneList != null) && (this.SceneList.Find(name) != null))
                {
                    SceneItem component = this.SceneList.Find(scene.Id).GetComponent<SceneItem>();
                    string path = GlobalClass.GetApp_FilePath() + "/" + component.Data.Scene_Path;
                    // For "Scene" entries, an existing file with a matching version maps to
                    // NoDownLoad and an older one to Update. For other types, any existing file
                    // maps to Update.
                    if (scene.Type == "Scene")
                    {
                        if (File.Exists(path))
                        {
                            if (SceneItem.EqualsVersion(component.Data.Version, path))
                            {
                                component.State = SceneItem.ItemState.NoDownLoad;
                            }
                            else
                            {
                                component.State = SceneItem.ItemState.Update;
                            }
                        }
                        else
                        {
                            component.State = SceneItem.ItemState.NoDownLoad;
                        }
                    }
                    else if (File.Exists(path))
                    {
                        component.State = SceneItem.ItemState.Update;
                    }
                    else
                    {
                        component.State = SceneItem.ItemState.NoDownLoad;
                    }
                }
                // Only the first entry with this Id is removed.
                break;
            }
        }
        // An empty queue hides both buttons and ends the run flag.
        if (this.HTList.Count == 0)
        {
            this.DownCanvasUI.transform.FindChild("UI/Window/Bottom/StopBtn").gameObject.SetActive(false);
            this.DownCanvasUI.transform.FindChild("UI/Window/Bottom/StartBtn").gameObject.SetActive(false);
            this.IsStartDown = false;
        }
    }

    public void Close(GameObject GO)
    {
        RectTransform Windows = this.DownCanvasUI.transform.Find("UI/Window").GetComponent<RectTransform>();
        // Slides the window up to 700 over 0.3 seconds, then destroys the canvas. After that,
        // Unity's overloaded null checks treat List and DownUI as null.
        Windows.DOAnchorPosY(700f, 0.3f, false).OnComplete(() => UnityEngine.Object.Destroy(this.DownCanvasUI));
    }

    public void ShowDownSceneList()
    {
        GameObject canvas = (GameObject) UnityEngine.Object.Instantiate(Resources.Load("DownListCanvas"));
        this.List = canvas.transform.FindChild("UI/Window/ScrollView/Viewport/Content").GetComponent<RectTransform>();
        canvas.transform.Find("UI/Window/Title/Close").GetComponent<UIEvent>().OnClick += new UIEvent.UnityUIHandle<GameObject>(this.Close);
        canvas.transform.Find("UI/Window/Bottom/StartBtn").GetComponent<ButtonClick>().ButtonOnClick += new ButtonClick.ButtonClickEventHandler(this.StartButton_Click);
        canvas.transform.Find("UI/Window/Bottom/StopBtn").GetComponent<ButtonClick>().ButtonOnClick += new ButtonClick.ButtonClickEventHandler(this.StopDownLoad);
        // The Start/Stop buttons follow IsStartDown, and both stay hidden when the queue is empty.
        if (this.HTList.Count > 0)
        {
            if (this.IsStartDown)
            {
                canvas.transform.Find("UI/Window/Bottom/StartBtn").gameObject.SetActive(false);
                canvas.transform.Find("UI/Window/Bottom/StopBtn").gameObject.SetActive(true);
            }
            else
            {
                canvas.transform.Find("UI/Window/Bottom/StartBtn").gameObject.SetActive(true);
                canvas.transform.Find("UI/Window/Bottom/StopBtn").gameObject.SetActive(false);
            }
        }
        else
        {
            canvas.transform.Find("UI/Window/Bottom/StartBtn").gameObject.SetActive(false);
            canvas.transform.Find("UI/Window/Bottom/StopBtn").gameObject.SetActive(false);
        }
        this.DownCanvasUI = canvas;
        for (int j = 0; j < this.HTList.Count; j++)
        {
            DownScene scene = (DownScene) this.HTList[j];
            // Each queue entry gets a row from the "DownBase" resource, named by Id so it can be
            // found later.
            GameObject item = (GameObject) UnityEngine.Object.Instantiate(Resources.Load("DownBase"));
            item.name = scene.Id;
            item.transform.Find("SceneNumber").GetComponent<Text>().text = scene.Number;
            item.transform.Find("Edit/DeleteBtn").GetComponent<ButtonClick>().ButtonOnClick += new ButtonClick.ButtonClickEventHandler(this.DeleteDownBase);
            // State 1 shows the slider and hides delete, state 0 shows the waiting text, and -1
            // shows the failure text.
            if (scene.State == 1)
            {
                item.transform.Find("State").gameObject.SetActive(false);
                item.transform.Find("Slider").gameObject.SetActive(true);
                item.transform.Find("Edit/DeleteBtn").gameObject.SetActive(false);
                // Points DownUI at the new row so Update moves the slider the user can see.
                this.DownUI = item;
            }
            else if (scene.State == 0)
            {
                item.transform.Find("State").gameObject.SetActive(true);
                item.transform.Find("State").GetComponent<Text>().text = "等待中...";
                item.transform.Find("Slider").gameObject.SetActive(false);
                item.transform.Find("Edit/DeleteBtn").gameObject.SetActive(true);
            }
            else if (scene.State == -1)
            {
                item.transform.Find("State").gameObject.SetActive(true);
                item.transform.Find("State").GetComponent<Text>().text = "下载失败！";
                item.transform.Find("Slider").gameObject.SetActive(false);
                item.transform.Find("Edit/DeleteBtn").gameObject.SetActive(true);
            }
            // Passing false keeps the prefab's local layout values under the content transform.
            item.transform.SetParent(this.List, false);
        }
        // Slides the window in one frame later.
        base.StartCoroutine(this.IStart());
    }

    private IEnumerator IStart()
    {
        yield return null;
        RectTransform Windows = this.DownCanvasUI.transform.Find("UI/Window").GetComponent<RectTransform>();
        // Brings the window to y 0. Close later moves it back to 700.
        Windows.DOAnchorPosY(0f, 0.3f, false);
    }

    /// <summary>
    /// Returns the State of the first entry whose Number matches, or of the first entry that lists
    /// Number among its SceneNumbers; -2 means not queued. For a grouped match, a running group (1)
    /// is reported as 0. For example, with an entry {SceneNumbers "A3","A4", State 1},
    /// ExiteNumber("A4") returns 0.
    /// </summary>
    public int ExiteNumber(string Number)
    {
        for (int j = 0; j < this.HTList.Count; j++)
        {
            DownScene scene = (DownScene) this.HTList[j];
            if (scene.Number == Number)
            {
                return scene.State;
            }
            if (scene.SceneNumbers != null)
            {
                for (int i = 0; i < scene.SceneNumbers.Count; i++)
                {
                    // Items are compared as strings through ToString.
                    if (scene.SceneNumbers[i].ToString() == Number)
                    {
                        if (scene.State == 1)
                        {
                            return 0;
                        }
                        return scene.State;
                    }
                }
            }
        }
        return -2;
    }

    private void Update()
    {
        if ((this.DownUI != null) && (this.NetWorkObject != null))
        {
            // Overall fraction done. With DownFileTotal 4, DownedCount 1 and request progress 0.5,
            // the slider shows (0.5+1)/4 = 0.375.
            this.DownUI.transform.Find("Slider").GetComponent<Slider>().value = (this.NetWorkObject.downloadProgress + this.DownedCount) / ((float) this.DownFileTotal);
        }
        if ((this.DownSceneItem != null) && (this.NetWorkObject != null))
        {
            // Fraction still remaining. With the same values, (4-0.5-1)/4 = 0.625.
            this.DownSceneItem.DownLoadProgress = ((this.DownFileTotal - this.NetWorkObject.downloadProgress) - this.DownedCount) / ((float) this.DownFileTotal);
        }
    }

    public void GetListXML()
    {
        // Loads HXLayout, which is needed below to expand grouped entries.
        GlobalClass.GetHXLayout();
        string path = GlobalClass.GetApp_FilePath() + "/DownList.xml";
        // Creates an empty list with the root element "note" on first use, so Load below finds a
        // file.
        if (!File.Exists(path))
        {
            string contents = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><note></note>";
            File.WriteAllText(path, contents);
        }
        XmlDocument document = new XmlDocument();
        document.Load(path);
        XmlNodeList list = document.SelectSingleNode("note").ChildNodes;
        int i = 0;
        while (i < list.Count)
        {
            // Entries without a type read their number from "scenenumber". Typed entries other
            // than "Scene" are kept only if their id is in HXLayout; those not found are left in
            // the file. Every entry starts in state 0.
            if (list[i].Attributes["type"] != null)
            {
                if (list[i].Attributes["type"].Value == "Scene")
                {
                    this.HTList.Add(new DownScene(list[i].Attributes["id"].Value, list[i].Attributes["number"].Value, 0));
                }
                else if (GlobalClass.HXLayout.Contains(list[i].Attributes["id"].Value))
                {
                    System.Collections.ArrayList sceneNumbers = new System.Collections.ArrayList();
                    foreach (XmlNode node in ((XmlNode) GlobalClass.HXLayout[list[i].Attributes["id"].Value]).ChildNodes)
                    {
                        sceneNumbers.Add(node.Attributes["scene"].Value);
                    }
                    this.HTList.Add(new DownScene(list[i].Attributes["id"].Value, list[i].Attributes["number"].Value, 0, sceneNumbers));
                }
            }
            else
            {
                this.HTList.Add(new DownScene(list[i].Attributes["id"].Value, list[i].Attributes["scenenumber"].Value, 0));
            }
            i++;
        }
        if (this.HTList.Count > 0)
        {
            // Starts automatically only on a local network. Otherwise a notice is shown and the
            // user must start it from the list.
            switch (Application.internetReachability)
            {
                case NetworkReachability.NotReachable:
                    UguiNoticeBox.Show("检测到您有未完成的场景下载，但当前网络不可用，如需下载，请打开网络并在下载列表手动开启下载");
                    return;

                case NetworkReachability.ReachableViaCarrierDataNetwork:
                    UguiNoticeBox.Show("检测到您有未完成的场景下载，但当前使用的是移动数据连接，如需下载，请在下载列表手动开启下载");
                    return;

                case NetworkReachability.ReachableViaLocalAreaNetwork:
                    base.StartCoroutine("StartDown");
                    return;
            }
        }
    }

    private IEnumerator StartDown()
    {
        // An empty queue ends at once and leaves the sleep setting unchanged.
        if (this.HTList.Count > 0)
        {
            // Keeps the screen awake for the whole run; each way out restores the system setting.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            DownScene Temp = (DownScene) this.HTList[0];
            bool IsError = false;
            // Failed entries sit at the tail (see Enqueue and UpdateComplete), so a failed head
            // means nothing is left waiting and the run stops.
            if (Temp.State != -1)
            {
                if (this.List != null)
                {
                    // Panel row 0 is taken as the head's row.
                    this.DownUI = this.List.GetChild(0).gameObject;
                    this.DownUI.transform.Find("State").gameObject.SetActive(false);
                    this.DownUI.transform.Find("Slider").gameObject.SetActive(true);
                    this.DownUI.transform.Find("Edit/DeleteBtn").gameObject.SetActive(false);
                }
                // Cleared first so a SceneItem from the previous item is not changed.
                this.DownSceneItem = null;
                if ((this.SceneList != null) && (this.SceneList.FindChild(Temp.Id) != null))
                {
                    this.DownSceneItem = this.SceneList.Find(Temp.Id).GetComponent<SceneItem>();
                    this.DownSceneItem.State = SceneItem.ItemState.DownLoading;
                }
                Temp.State = 1;
                this.HTList[0] = Temp;
                this.IsStartDown = true;
                // If the Id has no scene rows, the item counts as done without downloading
                // anything.
                DataTable table = DataHelper.SelectSceneBySceneId(Temp.Id);
                if (table.Rows.Count > 0)
                {
                    this.DownFileTotal = Temp.SceneNumbers.Count;
                    this.DownedCount = 0;
                    for (int i = 0; i < Temp.SceneNumbers.Count; i++)
                    {
                        table = DataHelper.SelectSceneBySceneNumber(Temp.SceneNumbers[i].ToString());
                        if (table.Rows.Count > 0)
                        {
                            string uri = table.Rows[0]["scene_url"].ToString();
                            string version = table.Rows[0]["scene_version"].ToString();
                            string path = GlobalClass.GetApp_FilePath() + "/" + table.Rows[0]["scene_path"].ToString();
                            // Downloads only when the stored version differs. Files that are
                            // already current still add to DownedCount.
                            if (!SceneItem.EqualsVersion(version, path))
                            {
                                this.NetWorkObject = UnityWebRequest.Get(uri);
                                // Suspends until the request finishes or is aborted.
                                yield return this.NetWorkObject.Send();
                                // Success needs both an empty error and HTTP 200.
                                if (string.IsNullOrEmpty(this.NetWorkObject.error) && (this.NetWorkObject.responseCode == 200L))
                                {
                                    // Stores the payload wrapped with its version, and also writes
                                    // the version to a ".version" sidecar file.
                                    File.WriteAllBytes(path, PressData.StructToByte(new MySceneFile(this.NetWorkObject.downloadHandler.data, version)));
                                    File.WriteAllText(path + ".version", version);
                                }
                                else
                                {
                                    // A failure does not end the loop; the remaining files of the
                                    // item are still tried.
                                    IsError = true;
                                }
                            }
                        }
                        else
                        {
                            IsError = true;
                        }
                        this.DownedCount++;
                    }
                    if (!IsError)
                    {
                        this.UpdateComplete(Temp, true);
                    }
                    else if (this.IsStartDown)
                    {
                        this.UpdateComplete(Temp, false);
                    }
                }
                else
                {
                    this.UpdateComplete(Temp, true);
                }
                if (this.IsStartDown)
                {
                    // Runs the next head as a nested coroutine and waits for it, so nesting grows
                    // by one level per item.
                    yield return base.StartCoroutine("StartDown");
                }
                else
                {
                    Screen.sleepTimeout = SleepTimeout.SystemSetting;
                }
            }
            else { this.IsStartDown = false; Screen.sleepTimeout = SleepTimeout.SystemSetting; }
        }
    }

    private void UpdateComplete(DownScene Temp, bool Success)
    {
        if (Success)
        {
            // Success removes the head from memory, from the file and from the panel.
            this.HTList.RemoveAt(0);
            this.DeleteElement(Temp.Id);
            if (this.DownUI != null)
            {
                this.DownUI.transform.parent = null;
                Destroy(this.DownUI);
            }
            if (this.DownSceneItem != null)
            {
                this.DownSceneItem.State = SceneItem.ItemState.DownLoaded;
            }
            // When the queue empties, the run ends and the panel's buttons are hidden.
            if (this.HTList.Count == 0)
            {
                this.IsStartDown = false;
                if (this.DownCanvasUI != null)
                {
                    this.DownCanvasUI.transform.Find("UI/Window/Bottom/StartBtn").gameObject.SetActive(false);
                    this.DownCanvasUI.transform.Find("UI/Window/Bottom/StopBtn").gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // Failure marks the entry -1 and moves it to the tail. Its file entry stays, so at the
            // next launch it is loaded again in state 0.
            Temp.State = -1;
            this.HTList.Add(Temp);
            this.HTList.RemoveAt(0);
            if (this.DownUI != null)
            {
                // Moves the row to the bottom to match the entry's new place in the queue.
                this.DownUI.GetComponent<RectTransform>().SetAsLastSibling();
                this.DownUI.transform.Find("State").gameObject.SetActive(true);
                this.DownUI.transform.Find("State").GetComponent<Text>().text = "下载失败！";
                this.DownUI.transform.Find("Slider").gameObject.SetActive(false);
                this.DownUI.transform.Find("Edit/DeleteBtn").gameObject.SetActive(true);
            }
            if (this.DownSceneItem != null)
            {
                // "Scene" entries go back to Waiting. "HX" entries show Update if their .hx file
                // exists and Waiting if it does not.
                if (Temp.Type == "Scene")
                {
                    this.DownSceneItem.State = SceneItem.ItemState.Waiting;
                }
                else if (Temp.Type == "HX")
                {
                    if (File.Exists(GlobalClass.GetScene_Path() + "/" + Temp.Number + ".hx"))
                    {
                        this.DownSceneItem.State = SceneItem.ItemState.Update;
                    }
                    else
                    {
                        this.DownSceneItem.State = SceneItem.ItemState.Waiting;
                    }
                }
            }
        }
    }

    public void AddElement(string Id, string Number, string Type)
    {
        string filename = GlobalClass.GetApp_FilePath() + "/DownList.xml";
        XmlDocument document = new XmlDocument();
        document.Load(filename);
        XmlNode node = document.SelectSingleNode("note");
        // The element's tag is not checked on load; only its id, number and type attributes are
        // read. Nothing here prevents duplicates, so callers check ExiteNumber first.
        XmlElement element = document.CreateElement("xml");
        element.SetAttribute("id", Id);
        element.SetAttribute("number", Number);
        element.SetAttribute("type", Type);
        node.AppendChild(element);
        document.Save(filename);
    }

    public void DeleteElement(string Id)
    {
        string filename = GlobalClass.GetApp_FilePath() + "/DownList.xml";
        XmlDocument document = new XmlDocument();
        document.Load(filename);
        XmlNode node = document.SelectSingleNode("note");
        XmlNodeList list = node.ChildNodes;
        // Scans from the end and removes only the last entry with this Id. The file is saved even
        // when nothing matched.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            XmlNode newChild = list[i];
            if (newChild.Attributes["id"].Value == Id)
            {
                node.RemoveChild(newChild);
                break;
            }
        }
        document.Save(filename);
    }

    /// <summary>
    ///     加入下载队列: 失败的留在队尾, 新加的排在它们前面
    /// </summary>
    private void Enqueue(DownScene Scene)
    {
        // For example, the queue [A(1), B(0), C(-1), D(-1)] gives At 2, and the new item E ends up
        // as [A, B, E, C, D].
        int At = this.HTList.Count;
        while ((At > 0) && (((DownScene) this.HTList[At - 1]).State == -1)) At--;
        this.HTList.Insert(At, Scene);
    }

    public void AddDown(string Id, string SceneNumber)
    {
        // Queues only when the number is not already present, either on its own or inside a group.
        if (this.ExiteNumber(SceneNumber) == -2)
        {
            this.AddElement(Id, SceneNumber, "Scene");
            this.Enqueue(new DownScene(Id, SceneNumber, 0));
            // During an active run the new entry is simply reached later, because StartDown always
            // takes the current head.
            if (!this.IsStartDown)
            {
                switch (Application.internetReachability)
                {
                    case NetworkReachability.NotReachable:
                        UguiNoticeBox.Show("网络不可用，如需下载，请开启网络并在下载列表中手动启动下载");
                        return;

                    case NetworkReachability.ReachableViaCarrierDataNetwork:
                        UguiMessageBox.Show("提示", "您当前使用的是移动数据连接，需要耗费流量，是否要开启下载？", UguiMessageButtonStyle.OkAndCanel, delegate (UguiMessageButton Ubtn) {
                            if (Ubtn == UguiMessageButton.Ok)
                            {
                                base.StartCoroutine("StartDown");
                            }
                        });
                        return;

                    case NetworkReachability.ReachableViaLocalAreaNetwork:
                        base.StartCoroutine("StartDown");
                        return;
                }
            }
        }
    }

    public void AddHXDown(string Id, string Number)
    {
        // A grouped entry needs its Id in HXLayout. The scene list comes from the "scene"
        // attribute of each child node.
        if ((this.ExiteNumber(Number) == -2) && GlobalClass.HXLayout.Contains(Id))
        {
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            foreach (XmlNode node in ((XmlNode) GlobalClass.HXLayout[Id]).ChildNodes)
            {
                list.Add(node.Attributes["scene"].Value);
            }
            // Stored with type "HX", so GetListXML expands it again from HXLayout at the next
            // launch.
            this.AddElement(Id, Number, "HX");
            this.Enqueue(new DownScene(Id, Number, 0, list));
            if (!this.IsStartDown)
            {
                switch (Application.internetReachability)
                {
                    case NetworkReachability.NotReachable:
                        UguiNoticeBox.Show("网络不可用，如需下载，请开启网络并在下载列表中手动启动下载");
                        return;

                    case NetworkReachability.ReachableViaCarrierDataNetwork:
                        UguiMessageBox.Show("提示", "您当前使用的是移动数据连接，需要耗费流量，是否要开启下载？", UguiMessageButtonStyle.OkAndCanel, delegate (UguiMessageButton Ubtn) {
                            if (Ubtn == UguiMessageButton.Ok)
                            {
                                base.StartCoroutine("StartDown");
                            }
                        });
                        return;

                    case NetworkReachability.ReachableViaLocalAreaNetwork:
                        base.StartCoroutine("StartDown");
                        return;
                }
            }
        }
    }
}
