using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     Each test: a fresh server stand-in on a free loopback port with a fresh data folder, a fresh app data folder,
///     and the app started at its first scene, driven like the start's input.
/// </summary>
public abstract class AppTest : IDisposable
{
    protected readonly string ServerData = Temp("server");
    protected readonly string AppData = Temp("app");
    protected readonly string ServerUrl;
    IDisposable server;

    protected AppTest()
    {
        // Objects kept across scenes and the static lists would otherwise carry over from the
        // previous test in the same process.
        Clear();
        // Binding port 0 makes the system pick a free loopback port. The listener is stopped at
        // once so the server can take that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        ServerUrl = "http://127.0.0.1:" + port;
        StartServer();
        Program.Start(ServerUrl, AppData);
    }

    /// <summary>What a new process starts without: every object (those kept across scenes too) and the loaded brand lists.</summary>
    static void Clear()
    {
        // Every Transform maps to its root, so without Distinct a root with children would be
        // listed many times. The roots are collected into an array before any of them is
        // destroyed.
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.root.gameObject).Distinct().ToArray())
            UnityEngine.Object.DestroyImmediate(t);
        GlobalClass.SceneTypeNodes = null;
        GlobalClass.ProductNodes = null;
        GlobalClass.ProductMenuNodes = null;
        GlobalClass.HXLayout = null;
        GlobalClass.LayoutMoves = null;
        PSBLoadProduct.PSBProductNode = null;
        // This is set back to true, the same way the lists above are set back to null.
        EditProduct.IsAllDefault = true;
    }

    /// <summary>The app quit and started again.</summary>
    protected void Restart()
    {
        Clear();
        Program.Start(ServerUrl, AppData);
    }

    static string Temp(string kind)
    {
        // Eight hex characters of a GUID keep each test's folders apart under one shared temp
        // folder. Nothing here deletes them.
        var dir = Path.Combine(Path.GetTempPath(), "peizhuan-tests", kind + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        Directory.CreateDirectory(dir);
        return dir;
    }

    protected void StartServer() { server = Server.StubServer.Start(new Uri(ServerUrl).Port, ServerData); }
    protected void StopServer() { server?.Dispose(); server = null; }
    public virtual void Dispose() { StopServer(); }

    /// <summary>One line of the start's input, then frames until nothing is pending.</summary>
    protected void Do(params string[] lines)
    {
        foreach (var line in lines)
        {
            Program.Run(line);
            // A "wait" line is not settled, so the time it waits plays out. The caller settles
            // afterwards.
            if (!line.StartsWith("wait")) StandIn.Settle();
        }
    }

    protected static GameObject Find(string path) { return Program.Find(path); }
    /// <summary>
    /// A path counts as shown only when Program.Find returns without throwing. Any exception means
    /// not shown.
    /// </summary>
    protected static bool Shown(string path) { try { Program.Find(path); return true; } catch (Exception) { return false; } }
    protected static string TextOf(string path) { return Find(path).GetComponent<Text>().text; }
    /// <summary>The message of the topmost message box; it is closed with OK.</summary>
    protected string Message()
    {
        // The text is read before OK is clicked, because that click closes the box.
        var text = TextOf("MessageBoxCanvas/Box/Message");
        Do("click MessageBoxCanvas/Box/OkBtn");
        return text;
    }

    /// <summary>The last SMS code the server sent (it writes them to its log).</summary>
    protected string SmsCode() { return Log(@"SMS \S+ (\d+)"); }
    protected string Captcha() { return Log(@"CAPTCHA \S+ (\d+)"); }
    protected string Log(string pattern)
    {
        var m = Regex.Matches(File.ReadAllText(Path.Combine(ServerData, "server.log")), pattern);
        // The last match is the newest entry in the log. If nothing matches, m.Count - 1 is -1 and
        // indexing throws.
        return m[m.Count - 1].Groups[1].Value;
    }

    /// <summary>What the app printed (opened addresses, quitting) while it ran.</summary>
    protected static string Printed(Action run)
    {
        var old = Console.Out;
        var w = new StringWriter();
        Console.SetOut(w);
        // Console output is restored even when the run fails, so later tests don't write into this
        // writer.
        try { run(); } finally { Console.SetOut(old); }
        return w.ToString();
    }

    protected string State(string file) { return Path.Combine(ServerData, "state", file); }
    /// <summary>A new 800×800 product (the pictures of 1003) in the server's catalogue of brand 1001.</summary>
    protected void AddProduct(string cid, string protype)
    {
        string catalogue = Path.Combine(ServerData, "files", "1001", "xml", "products_content.xml");
        // The product goes in before "</note>", and every occurrence is replaced. For example,
        // AddProduct("1015", "public") adds cid 1015 titled PZ1015.
        File.WriteAllText(catalogue, File.ReadAllText(catalogue).Replace("</note>",
            "<xml cid=\"" + cid + "\" title=\"PZ" + cid + "\" size=\"800X800mm\" parentid=\"8\" ptitle=\"800x800\" protype=\"" + protype + "\" src=\"s1003.jpg\" puthumb=\"p1003.jpg\" bigthumb=\"b1003.jpg\" type=\"1\" /></note>"));
    }

    protected void Login(string name, string password)
    {
        Do("type Canvas/LoginWindows/UserNameInputField " + name, "type Canvas/LoginWindows/PassWordInputField " + password,
           "click Canvas/LoginWindows/LoginBtn");
    }

    /// <summary>A room's screen, its tools and its product bar.</summary>
    protected const string C = "Canvas(Clone)";
    protected const string Tools = C + "/Left/ScrollView/Viewport/ButtonList/";
    protected const string Products = C + "/ProductPanel/Product/ProductScrollView/Viewport/ProductList";

    /// <summary>Log in, download the library's room and open it.</summary>
    protected void OpenRoom(string id = "1")
    {
        Login("trial", "123456");
        // Per the summary, the first click downloads the room and the second opens it.
        Do("click Canvas/ScenePage/List/" + id, "click Canvas/ScenePage/List/" + id);
    }

    protected void Product(string id) { Do("click " + Products + "/" + id); }

    /// <summary>In a room: the medallion window of a new medallion from this template.</summary>
    protected void NewMedallion(string template)
    {
        const string Panel = C + "/BottomMiddle/PinhuaPanel/";
        Do("click " + C + "/Bottom/BottomList/Pinhua", "click " + Panel + "PinhuaButtonPanel/CreatBtn", "click " + Panel + "PinhuaCreatPanel/PinhuaUIList/" + template);
    }

    protected static Material Mat(string path) { return Find(path).GetComponent<MeshRenderer>().material; }
}
