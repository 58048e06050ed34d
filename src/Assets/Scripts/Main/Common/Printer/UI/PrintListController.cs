/*
 * Manages a saved print queue and a Bluetooth printer connection in one canvas. Queue entries live
 * in an XML file under the user print folder: AddPrintItem appends a JPG and a node, LoadXML
 * rebuilds the row list from the file, and DeleteItem removes both the node and the JPG. Awake
 * loads the queue and the allowed printer names, then IStart gets the BlueToothManage instance;
 * search, connect and status results arrive as JSON strings handled by SeachBlueResult,
 * ConnPrinterResult and BlueConnStateResult. Print gathers the selected rows and their copy
 * counts, and IPrintList sends each image as packed 1-bit rows from convertToBMW, deleting each
 * entry once it is sent.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using DG.Tweening;

public class PrintListController : MonoBehaviour
{
    public GameObject PrintPanel;
    public Text PrintStateText;
    public RectTransform Windows;
    public RectTransform List;
    [Header("打印机连接状态")]
    public Text ConnDeviceText;

    [Header("打印机搜索部分")]
    public GameObject SeachWindows;
    public GameObject SeachBtn;
    public GameObject SeachLoading;

    public RectTransform DeviceList;
    public UnityEngine.UI.Button ConnBtn;

    private BlueToothManage blueToothManage;
    private List<string> BlueToothNames = new List<string>();
    /// <summary>
    /// Maps each queue id, which is also the row object's name, to its image file name. It is
    /// filled only in LoadXML, and IPrintList reads it to find the file to print.
    /// </summary>
    public Dictionary<string, string> Item = new Dictionary<string, string>();
    /// <summary>
    /// Devices found in the current search, keyed by address. It is cleared when a search starts,
    /// so a device is listed once per search.
    /// </summary>
    private Dictionary<string, string> Devices = new Dictionary<string, string>();


    /// <summary>
    /// The instance methods and the static AddPrintItem all use this queue file.
    /// </summary>
    private static string XMLPath { get { return GlobalClass.GetUser_PrintPath() + "/PrintList.xml"; } }


    public static void Show()
    {
        GameObject go = Instantiate(Resources.Load("PrintListCanvas")) as GameObject;
        // This fixed name is the gameObject.name that IStart later passes to
        // BlueToothManage.getInstance.
        go.name = "PrintListCanvas";
    }

    void Awake()
    {
        LoadXML();
        LoadBlueToothNames();
        StartCoroutine(IStart());
    }


    private void LoadXML()
    {
        // A missing file is created with an empty root whose index counter starts at 0, so the
        // Load below always finds a note element.
        if (!File.Exists(XMLPath))
        {
            string messege="<?xml version=\"1.0\" encoding=\"UTF-8\"?><note index='0'></note>";
            File.WriteAllText(XMLPath, messege);
        }
        XmlDocument xmldoc = new XmlDocument();
        xmldoc.Load(XMLPath);
        XmlNodeList allNodes = xmldoc.SelectSingleNode("note").ChildNodes;


        GlobalClass.ClearList(List);
        // Walks the children from last to first. AddPrintItem appends new entries, so the newest
        // entry becomes the first row. Each row is named by its id, and Print, DeleteItem and
        // IPrintList use that name as the key.
        for (int i = allNodes.Count - 1; i >= 0; i--)
        {
            XmlNode node = allNodes.Item(i);

            string node_id = node.Attributes["id"].Value;
            string node_Number = node.Attributes["number"].Value;
            string node_price = node.Attributes["price"].Value;
            string node_filename = node.Attributes["filename"].Value;

            GameObject item = Instantiate(Resources.Load("PrintItem")) as GameObject;
            item.name = node_id;
            item.transform.Find("Number").GetComponent<Text>().text = node_Number;
            item.transform.Find("Price").GetComponent<Text>().text = node_price;
            item.transform.SetParent(List, false);


            // The handler takes the row as the clicked button's parent, so the Delete button must
            // be a direct child of the row.
            item.transform.Find("Delete").GetComponent<UIEvent>().OnClick += Btn => DeleteItem(Btn.transform.parent.gameObject);

            // If an id repeats, the file name from the later node is kept, because the reverse
            // walk meets that node first.
            if (!Item.ContainsKey(node_id))
            {
                Item.Add(node_id, node_filename);
            }
        }
    }

    //从蓝牙列表文件中获取可用的蓝牙打印机名
    private void LoadBlueToothNames()
    {
        string xmlUrl = GlobalClass.GetBrand_FilePath() + "/xml/BlueTooth.xml";
        string message = string.Empty;

        if (File.Exists(xmlUrl))
        {
            // The decryption key is the first 8 characters of the lowercase MD5 hex of the brand.
            string md5 = GlobalClass.MD5Encrypt(UserDataHelper.Brand).ToLower().Substring(0, 8);
            string xmlContent = GlobalClass.DESCodePHP(File.ReadAllText(xmlUrl), md5);

            // A decrypt or parse failure is swallowed and keeps any names added before the
            // failure.
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(xmlContent);
                XmlNodeList allNodes = xmldoc.SelectSingleNode("note").ChildNodes;

                foreach (XmlNode node in allNodes)
                {
                    if (node.Attributes["name"] != null && node.Attributes["name"].Value != string.Empty)
                    {
                        BlueToothNames.Add(node.Attributes["name"].Value);
                        message += node.Attributes["name"].Value + "   ";
                    }
                }
            }
            catch { }
        }

        // When no usable names were found, one default name is added so that search results can
        // still match.
        if (BlueToothNames.Count == 0)
        {
            BlueToothNames.Add("PZB");
        }
    }

    IEnumerator IStart()
    {
        yield return null;
        blueToothManage = BlueToothManage.getInstance(gameObject.name);

        // Slides the window to y 0 over 0.3 s. Only after the slide ends does it try to reconnect,
        // and only when not connected and a previous device address is known.
        Windows.DOAnchorPosY(0, 0.3f).OnComplete(() =>
        {
            //初始化连接
            if (!blueToothManage.IsConn && !string.IsNullOrEmpty(blueToothManage.LastDeviceAddress))
            {
                StartCoroutine(IRetryConn());
            }
        });
    }

    IEnumerator IRetryConn()
    {
        yield return null;
        UguiNoticeBox.Show("自动重连");
        blueToothManage.ReTryConn();
    }


    public void ShowSeachWidows()
    {
        Windows.gameObject.SetActive(false);
        SeachWindows.SetActive(true);
        StartBlueToothSeach();
    }
    //搜索蓝牙设备
    public void StartBlueToothSeach()
    {
        blueToothManage.StartBlueToothSeach();
    }
    //搜索到的蓝牙设备
    private void SeachBlueResult(string Result)
    {
        // mCode selects the step. deviceName and deviceAddress are read only for the
        // SeachBlueResult case.
        ResultMessage jsonM = JsonUtility.FromJson<ResultMessage>(Result);
        switch (jsonM.mCode)
        {
            case "SeachBlueStart":
                SeachBtn.SetActive(false);
                SeachLoading.SetActive(true);
                Devices.Clear();
                GlobalClass.ClearList(DeviceList);
                break;
            case "SeachBlueEnd":
                SeachBtn.SetActive(true);
                SeachLoading.SetActive(false);
                break;
            case "SeachBlueResult":
                // A device is listed only if its name matches a configured printer name, and only
                // on the first report of its address.
                if (ContainsBlueToothName(jsonM.deviceName) && !Devices.ContainsKey(jsonM.deviceAddress))
                {
                    Devices.Add(jsonM.deviceAddress, jsonM.deviceName);
                    AddDeviceItem(jsonM.deviceName, jsonM.deviceAddress);
                }
                break;
        }

    }
    //是否做为可连接的打印机名字
    private bool ContainsBlueToothName(string BlueToothName)
    {
        bool result = false;
        for (int i = 0; i < BlueToothNames.Count; i++)
        {
            // This is a case-insensitive substring test, so a configured name "abc" matches a
            // device called "ABC-01".
            if (BlueToothName.ToLower().Contains(BlueToothNames[i].ToLower()))
            {
                result = true;
                break;
            }
        }
        return result;
    }
    //添加到设备列表中
    private void AddDeviceItem(string deviceName, string deviceAddress)
    {

        GameObject item = Instantiate(Resources.Load("BlueItem")) as GameObject;
        // The address becomes the object name, and Conn reads it back from the selected toggle.
        item.name = deviceAddress;
        item.transform.Find("Text").GetComponent<Text>().text = "名称：" + deviceName + "\n" + "地址：" + deviceAddress;
        item.transform.SetParent(DeviceList, false);
        // Joining the shared ToggleGroup lets the user select one device at a time.
        item.GetComponent<Toggle>().group = DeviceList.GetComponent<ToggleGroup>();
    }
    //连接打印机
    public void Conn()
    {

        string deviceName=string.Empty;
        string deviceAddress = string.Empty;

        // Takes the first device row whose toggle is on. If none is on, deviceAddress stays empty
        // and the user is asked to pick a device.
        for (int i = 0; i < DeviceList.childCount; i++)
        {
            UnityEngine.UI.Toggle togg = DeviceList.GetChild(i).GetComponent<UnityEngine.UI.Toggle>();

            if (togg.isOn)
            {
                deviceAddress = togg.name;
                break;
            }
        }

        if (deviceAddress!=string.Empty)
        {
            SeachBtn.SetActive(false);
            SeachLoading.SetActive(true);
            SeachLoading.transform.Find("Text").GetComponent<Text>().text = "正在连接打印机...";
            ConnBtn.interactable = false;
            // Each listed row's address was added to Devices before AddDeviceItem created the row,
            // so this lookup finds the name.
            deviceName = Devices[deviceAddress];

            // The search is cancelled before the connection is opened. The buttons stay disabled
            // until ConnPrinterResult re-enables them.
            blueToothManage.CancelSeachBlueTooth();
            blueToothManage.OpenPrint(deviceName, deviceAddress);
        }
        else
        {
            UguiMessageBox.Show("提示", "请选择要连接的设备");
        }
    }
    //取消连接
    public void SeachCancel()
    {
        SeachWindows.SetActive(false);
        Windows.gameObject.SetActive(true);

        SeachBtn.SetActive(true);
        SeachLoading.SetActive(false);
        SeachLoading.transform.Find("Text").GetComponent<Text>().text = "搜索中...";
        ConnBtn.interactable = true;

        blueToothManage.CancelSeachBlueTooth();
    }
    //连接结果
    private void ConnPrinterResult(string Result)
    {
        ResultMessage jsonM = JsonUtility.FromJson<ResultMessage>(Result);

        // The controls are reset for every result code before the switch, so a failed attempt
        // leaves the search window ready for a retry.
        ConnBtn.interactable = true;
        SeachBtn.SetActive(true);
        SeachLoading.SetActive(false);
        SeachLoading.transform.Find("Text").GetComponent<Text>().text = "搜索中...";
        switch (jsonM.mCode)
        {
            case "ConnSuccess":
                // On success, SeachCancel closes the search window and returns to the queue window
                // before the connected device is shown.
                SeachCancel();
                UguiNoticeBox.Show("打印机连接成功");
                ConnDeviceText.text = blueToothManage.LastDeviceName + "\n" + blueToothManage.LastDeviceAddress;
                break;

            case "ConnFailed":
                UguiMessageBox.Show("提示", "打印机连接失败，请重试");
                break;
        }
    }
    //连接状态改变 断开连接
    private void BlueConnStateResult(string Result)
    {
        ResultMessage jsonM = JsonUtility.FromJson<ResultMessage>(Result);
        switch (jsonM.mCode)
        {
            case "DisConn":
                ConnDeviceText.text = "未连接";
                break;
        }
    }

    public void NoticeBox(string Message)
    {
        UguiNoticeBox.Show(Message);
    }
    public void MessageBox(string Message)
    {
        UguiMessageBox.Show("提示", Message);
    }

    public void Close()
    {
        // Any open connection is closed before the canvas is destroyed.
        if (blueToothManage.IsConn)
        {
            blueToothManage.CloseConn();
        }
        Destroy(gameObject);
    }



    /// <summary>
    /// The root's current index becomes the id. The JPG (quality 100) is named yyyyMMddHHmmss
    /// followed by that id. The index is then incremented and saved, so ids are not reused after
    /// deletes. Returns false if any step throws.
    /// </summary>
    public static bool AddPrintItem(Texture2D Tex, string ProductNumber, string Price)
    {

        try
        {
            if (!File.Exists(XMLPath))
            {
                string messege = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><note index='0'></note>";
                File.WriteAllText(XMLPath, messege);
            }

            //文档对象
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            //读取这个文档
            doc.Load(XMLPath);
            System.Xml.XmlNode FirstNode = doc.SelectSingleNode("note");

            int index = int.Parse(FirstNode.Attributes["index"].Value);

            string id = index.ToString();
            string filename = DateTime.Now.ToString("yyyyMMddHHmmss") + id + ".jpg";

            File.WriteAllBytes(GlobalClass.GetUser_PrintPath() + "/" + filename, Tex.EncodeToJPG(100));

            //创建节点
            System.Xml.XmlElement Element = doc.CreateElement("xml");
            Element.SetAttribute("id", id);
            Element.SetAttribute("number", ProductNumber);
            Element.SetAttribute("price", Price);
            Element.SetAttribute("filename", filename);
            FirstNode.AppendChild(Element);

            index += 1;
            FirstNode.Attributes["index"].Value = index.ToString();

            doc.Save(XMLPath);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Finds the node whose id equals the row object's name, deletes its image file, removes the
    /// node and destroys the row. The file is saved whether or not a match was found.
    /// </summary>
    public void DeleteItem(GameObject Item)
    {
        XmlDocument doc = new XmlDocument();

        doc.Load(XMLPath);

        XmlNode FirstNode = doc.SelectSingleNode("note");
        XmlNodeList allNodes = FirstNode.ChildNodes;

        for (int i = 0; i < allNodes.Count; i++)
        {
            XmlNode node = allNodes[i];
            if (node.Attributes["id"].Value == Item.name)
            {
                File.Delete(GlobalClass.GetUser_PrintPath() + "/" + node.Attributes["filename"].Value);
                FirstNode.RemoveChild(node);
                Destroy(Item);
                break;
            }
        }
        doc.Save(XMLPath);
    }


    /// <summary>
    /// Sets every row's Select toggle to the state of the given toggle.
    /// </summary>
    public void AllSelect(Toggle Tog)
    {
        for (int i = 0; i < List.childCount; i++)
        {
            List.GetChild(i).Find("Select").GetComponent<Toggle>().isOn = Tog.isOn;
        }
    }

    public void ClosePrint()
    {
        Windows.gameObject.SetActive(true);
        PrintPanel.SetActive(false);
        // Stopping by name works because Print started IPrintList with the string overload of
        // StartCoroutine.
        StopCoroutine("IPrintList");
    }

    public void Print()
    {
        if (blueToothManage.IsConn)
        {
            // Maps row name (the queue id) to copy count. A single unparsable count aborts the
            // whole print before anything is sent.
            Dictionary<string, int> Ids = new Dictionary<string, int>();
            for (int i = 0; i < List.childCount; i++)
            {
                if (List.GetChild(i).Find("Select").GetComponent<Toggle>().isOn)
                {
                    int Number;
                    if (!int.TryParse(List.GetChild(i).Find("NumberInputField").GetComponent<InputField>().text, out Number))
                    {
                        UguiMessageBox.Show("提示", "请输入打印份数");
                        return;
                    }
                    Ids.Add(List.GetChild(i).name, Number);
                }
            }

            if (Ids.Count > 0)
            {
                Windows.gameObject.SetActive(false);
                PrintPanel.SetActive(true);

                // Started by name so that ClosePrint can stop it.
                StartCoroutine("IPrintList", Ids);
            }
            else
            {
                UguiMessageBox.Show("提示", "请选择要打印的文件");
            }
        }
        else
        {
            UguiMessageBox.Show("提示", "请先连接打印机");
        }
    }

    /// <summary>
    /// Prints the entries one at a time in the order of Ids and shows progress as position/total.
    /// </summary>
    IEnumerator IPrintList(Dictionary<string, int> Ids)
    {
        int i = 1;
        foreach (string key in Ids.Keys)
        {
            PrintStateText.text = "打印中:" + i.ToString() + "/" + Ids.Count.ToString();


            // LoadImage replaces the 1x1 size with the dimensions of the stored JPG.
            Texture2D Tex = new Texture2D(1, 1, TextureFormat.RGB24, false);

            Tex.LoadImage(File.ReadAllBytes(GlobalClass.GetUser_PrintPath() + "/" + Item[key]));
            Tex.Apply();

            // Sends the width, the height, the packed bitmap as Base64 with threshold 128, and the
            // copy count. The texture is destroyed right after, since the bytes have already been
            // built.
            blueToothManage.PrintBitmap(Tex.width, Tex.height, Convert.ToBase64String(convertToBMW(Tex, 128)), Ids[key]);
            Destroy(Tex);


            // Each entry is removed from the queue and from disk once it is sent, so a stopped run
            // leaves only the unsent entries.
            DeleteItem(List.Find(key).gameObject);
            // Waits 2 s plus 0.55 s per extra copy before the next entry. For example, 3 copies
            // wait 2 + 2 × 0.55 = 3.1 s.
            float WaitingTime = (Ids[key] - 1) * 0.55f;
            WaitingTime += 2.0f;

            yield return new WaitForSeconds(WaitingTime);

            i++;
        }
        UguiNoticeBox.Show("打印完成");
        ClosePrint();
    }


    /// <summary>
    /// Converts the texture to 1 bit per pixel, packed 8 pixels to a byte. A threshold outside
    /// 1..254 is reset to 128.
    /// </summary>
    public static byte[] convertToBMW(Texture2D tex, int concentration)
    {
        if (concentration <= 0 || concentration >= 255)
        {
            concentration = 128;
        }
        int imgW = tex.width;
        // This is the number of bytes per row. Columns past the last whole group of 8 are dropped:
        // a 390-pixel width gives 48 bytes and ignores 6 pixels, while 384 fits exactly.
        int imgWorg = imgW / 8;
        int imgH = tex.height;
        byte[] retCode = new byte[imgW / 8 * imgH];
        int[] tmp = new int[8];
        // Row i is read with GetPixel(x, i). Unity counts texture rows from the bottom, so output
        // row 0 is the image's bottom row.
        for (int i = 0; i < imgH; i++)
        {
            for (int k = 0; k < imgWorg; k++)
            {
                for (int p = 0; p < 8; p++)
                {
                    Color32 c = (tex.GetPixel(k * 8 + p, i));
                    // 通过计算灰度化，根据灰度值比较0~255
                    int onlyA = Mathf.FloorToInt(c.r * 0.299f + c.g * 0.587f + c.b * 0.114f);
                    if (onlyA <= concentration)
                    {
                        onlyA = 0;
                    }
                    else
                    {
                        //将大于阈值的赋值为1
                        onlyA = 1;
                    }
                    tmp[p] = onlyA;
                }
                //将获取的8个字节对应的01序列保存在一个字符中，tmp[7]是最高位字符，tmp[0]最低位字符
                byte x = (byte)(tmp[7] * 128 + tmp[6] * 64 + tmp[5] * 32 + tmp[4] * 16 + tmp[3] * 8 + tmp[2] * 4 + tmp[1] * 2 + tmp[0]);
                // The byte for block k is written at the mirrored position in its row. With 48
                // bytes per row, block 0 (pixels 0–7) lands at offset 47.
                retCode[imgWorg * i + (imgWorg - 1 - k)] = x;
            }
        }

        return retCode;
    }

}

/// <summary>
/// Defines the shape of the JSON results parsed with JsonUtility. Field names must match the JSON
/// keys, and a missing key leaves its field null.
/// </summary>
public class ResultMessage
{
    public string mCode;
    public string deviceName;
    public string deviceAddress;
}
