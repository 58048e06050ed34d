// Stand-in for the native Android/iOS Bluetooth label-printer plug-in (BlueToothManage, used by
// src/Assets/Scripts/Main/Common/Printer/UI/PrintListController.cs): the printers in reach are the ones named by the
// environment variable PRINTERS ("Name=Address" pairs, space-separated, e.g. "PZB-1=AA:BB:CC:DD:EE:01"); search and
// connection results go back as UnitySendMessage calls (SendMessage on the object named at getInstance, one message a
// frame) with the JSON {mCode, deviceName, deviceAddress}; printing writes the printed image (the mono bitmap decoded
// back to a PNG, one file a copy) into <persistentDataPath>/Printed. Own code, written from the callers in src/.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>The printer plug-in: one instance, calling back the object named at getInstance.</summary>
public class BlueToothManage
{
    static BlueToothManage instance;
    static readonly Queue<Action> messages = new Queue<Action>();
    static BlueToothManageRunner runner;
    static bool registered;

    string callbackObjectName;
    readonly List<Action> searching = new List<Action>();

    /// <summary>Whether a printer is connected.</summary>
    public bool IsConn { get; private set; }
    /// <summary>The printer connected last (kept across runs, like the native side's settings).</summary>
    public string LastDeviceName { get { return PlayerPrefs.GetString("BlueToothManage.LastDeviceName"); } }
    public string LastDeviceAddress { get { return PlayerPrefs.GetString("BlueToothManage.LastDeviceAddress"); } }

    /// <summary>Folder that stands for the printer's paper: &lt;persistentDataPath&gt;/Printed.</summary>
    static string PrintedFolder { get { return Path.Combine(Application.persistentDataPath, "Printed"); } }

    public static BlueToothManage getInstance(string callbackObjectName)
    {
        if (instance == null)
        {
            instance = new BlueToothManage();
        }
        instance.callbackObjectName = callbackObjectName;
        return instance;
    }

    #region 搜索
    /// <summary>Searches: SeachBlueStart, one SeachBlueResult a printer of PRINTERS, SeachBlueEnd.</summary>
    public void StartBlueToothSeach()
    {
        CancelSeachBlueTooth();
        Search(() => Send("SeachBlueResult", "SeachBlueStart", "", ""));
        foreach (var device in Devices())
        {
            var d = device;
            Search(() => Send("SeachBlueResult", "SeachBlueResult", d.Key, d.Value));
        }
        Search(() => Send("SeachBlueResult", "SeachBlueEnd", "", ""));
    }

    /// <summary>Stops the search: its results not yet reported are dropped.</summary>
    public void CancelSeachBlueTooth()
    {
        searching.Clear();
    }

    // a search result is reported only while it is still in the list
    void Search(Action report)
    {
        Action entry = null;
        entry = () => { if (searching.Remove(entry)) report(); };
        searching.Add(entry);
        Post(entry);
    }
    #endregion

    #region 连接
    /// <summary>Connects to the printer: ConnSuccess when PRINTERS has that address, else ConnFailed.</summary>
    public void OpenPrint(string deviceName, string deviceAddress)
    {
        Post(() =>
        {
            bool found = false;
            foreach (var d in Devices())
            {
                if (string.Equals(d.Value, deviceAddress, StringComparison.OrdinalIgnoreCase)) found = true;
            }
            if (found)
            {
                IsConn = true;
                PlayerPrefs.SetString("BlueToothManage.LastDeviceName", deviceName);
                PlayerPrefs.SetString("BlueToothManage.LastDeviceAddress", deviceAddress);
                Send("ConnPrinterResult", "ConnSuccess", deviceName, deviceAddress);
            }
            else
            {
                IsConn = false;
                Send("ConnPrinterResult", "ConnFailed", deviceName, deviceAddress);
            }
        });
    }

    /// <summary>Connects again to the last printer.</summary>
    public void ReTryConn()
    {
        OpenPrint(LastDeviceName, LastDeviceAddress);
    }

    /// <summary>Disconnects: BlueConnStateResult DisConn.</summary>
    public void CloseConn()
    {
        IsConn = false;
        Post(() => Send("BlueConnStateResult", "DisConn", LastDeviceName, LastDeviceAddress));
    }
    #endregion

    #region 打印
    /// <summary>
    /// Prints a mono bitmap: width/8 bytes a row, rows from the image's bottom row (Texture2D row 0), the bytes of a row
    /// from right to left, bit p of a byte = pixel 8k+p of its group, 1 = white (PrintListController.convertToBMW).
    /// Each copy is a PNG Printed/&lt;n&gt;.png.
    /// </summary>
    public void PrintBitmap(int width, int height, string base64MonoBitmap, int copies)
    {
        if (!IsConn)
        {
            Post(() => SendText("MessageBox", "打印机未连接"));
            return;
        }
        byte[] bits = Convert.FromBase64String(base64MonoBitmap);
        int rowBytes = width / 8;
        var pixels = new Color32[rowBytes * 8 * height];
        for (int y = 0; y < height; y++)
        {
            for (int k = 0; k < rowBytes; k++)
            {
                byte b = bits[rowBytes * y + (rowBytes - 1 - k)];
                for (int p = 0; p < 8; p++)
                {
                    byte v = (byte)(((b >> p) & 1) == 1 ? 255 : 0);
                    pixels[y * rowBytes * 8 + k * 8 + p] = new Color32(v, v, v, 255);
                }
            }
        }
        var tex = new Texture2D(rowBytes * 8, height, TextureFormat.RGBA32, false);
        tex.SetPixels32(pixels);
        tex.Apply();
        byte[] png = tex.EncodeToPNG();
        Directory.CreateDirectory(PrintedFolder);
        for (int i = 0; i < copies; i++)
        {
            string file = Path.Combine(PrintedFolder, (Directory.GetFiles(PrintedFolder, "*.png").Length + 1) + ".png");
            File.WriteAllBytes(file, png);
            Console.WriteLine("[Printer] " + LastDeviceName + ": " + file);
        }
    }
    #endregion

    #region 回调
    /// <summary>The printers of PRINTERS: name → address.</summary>
    static List<KeyValuePair<string, string>> Devices()
    {
        var list = new List<KeyValuePair<string, string>>();
        string text = Environment.GetEnvironmentVariable("PRINTERS") ?? "";
        foreach (string pair in text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            if (eq > 0) list.Add(new KeyValuePair<string, string>(pair.Substring(0, eq), pair.Substring(eq + 1)));
        }
        return list;
    }

    [Serializable]
    class ResultMessage
    {
        public string mCode;
        public string deviceName;
        public string deviceAddress;
    }

    void Send(string method, string mCode, string deviceName, string deviceAddress)
    {
        SendText(method, JsonUtility.ToJson(new ResultMessage { mCode = mCode, deviceName = deviceName, deviceAddress = deviceAddress }));
    }

    /// <summary>UnitySendMessage: to the named object if it is there (else dropped, as Unity does).</summary>
    void SendText(string method, string text)
    {
        GameObject go = GameObject.Find(callbackObjectName);
        if (go != null)
        {
            go.SendMessage(method, text, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>Native callbacks reach Unity on a later frame: one queued message a frame.</summary>
    static void Post(Action message)
    {
        if (runner == null)
        {
            var go = new GameObject("[BlueToothManage]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<BlueToothManageRunner>();
        }
        if (!registered)
        {
            registered = true;
            StandIn.PendingWork.Add(() => messages.Count > 0);
        }
        messages.Enqueue(message);
    }

    internal static void DeliverOne()
    {
        if (messages.Count > 0)
        {
            messages.Dequeue()();
        }
    }
    #endregion
}

/// <summary>Delivers the plug-in's queued callbacks on the frame loop.</summary>
public class BlueToothManageRunner : MonoBehaviour
{
    void Update()
    {
        BlueToothManage.DeliverOne();
    }
}
