// The start: plays the Unity player's part. It points the outside hosts that the code names at the given server,
// opens the first scene (Login) and runs frames, reading the user's input from standard input, one line each:
//   type PATH TEXT | click PATH [TIMES] | toggle PATH on|off | pointer PATH | drag PATH DX DY | wait SECONDS | show | quit
// click and drag on a 3D object (one without a RectTransform) put it under the pointer and press the mouse on it;
// click PATH 2 is a double tap.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>Every outside host that the app's code names.</summary>
    static readonly string[] Hosts = { "app.tileplanner.example", "app.tiles.example", "app.tileshop.example", "weixin.qq.com", "www.vendor.example", "nlsapi.aliyun.com", "vop.baidu.com" };

    public static int Main(string[] args)
    {
        string server = "http://127.0.0.1:5080", data = "data";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--server") server = args[++i];
            else if (args[i] == "--data") data = args[++i];
        }
        Console.OutputEncoding = Encoding.UTF8;
        Start(server, data);
        string line;
        while (!StandIn.Quitting && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            try { if (!Run(line)) break; }
            catch (Exception e) { Console.WriteLine("! " + e.Message); }
            if (!line.StartsWith("wait") && !line.StartsWith("show")) StandIn.Settle();
        }
        Environment.Exit(0); // 退出时后台线程(扫码)也结束, 像播放器一样
        return 0;
    }

    /// <summary>Points the outside hosts at the server, sets the data folder and opens the first scene.</summary>
    public static void Start(string server, string data)
    {
        var address = new Uri(server).Authority;
        Environment.SetEnvironmentVariable("UNITY_DATA", Path.GetFullPath(data));
        Environment.SetEnvironmentVariable("UNITY_HOSTS", string.Join(" ", Hosts.Select(h => h + "=" + address)));
        SceneManager.LoadScene("Login");
        StandIn.Settle();
    }

    /// <summary>Runs one input line; false ends the program.</summary>
    public static bool Run(string line)
    {
        var parts = line.Split(new[] { ' ' }, 3);
        switch (parts[0])
        {
            case "type":
                var dropdown = Find(parts[1]).GetComponent<Dropdown>();
                if (dropdown != null) { dropdown.value = dropdown.options.FindIndex(o => o.text == parts[2]); break; } // 下拉框: 选这一项
                var field = Find(parts[1]).GetComponent<InputField>();
                field.text = parts.Length > 2 ? parts[2] : "";
                field.onEndEdit.Invoke(field.text);
                break;
            case "click": Click(Find(parts[1]), parts.Length > 2 ? int.Parse(parts[2]) : 1); break;
            case "toggle":
                var toggle = Find(parts[1]).GetComponent<Toggle>();
                if (toggle.isOn != (parts[2] == "on")) Click(toggle.gameObject);
                break;
            case "hold": Click(Find(parts[1]), 1, float.Parse(parts[2])); break;
            case "pointer": StandIn.Pointed = Find(parts[1]); break;
            case "drag":
                var xy = parts[2].Split(' ').Select(float.Parse).ToArray();
                Drag(Find(parts[1]), new Vector2(xy[0], xy[1]));
                break;
            case "wait": StandIn.Step(Mathf.CeilToInt(float.Parse(parts[1]) / StandIn.FrameTime)); break;
            case "show": Show(); break;
            case "quit": return false;
            default: Console.WriteLine("! unknown: " + parts[0]); break;
        }
        return true;
    }

    /// <summary>An active object by its path from a root; the newest root of that name wins (the topmost window).</summary>
    public static GameObject Find(string path)
    {
        var names = path.Split(new[] { '/' }, 2);
        foreach (var root in SceneRoots().Reverse())
        {
            if (root.name != names[0] || !root.activeInHierarchy) continue;
            var t = names.Length == 1 ? root.transform : root.transform.Find(names[1]);
            if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
        }
        throw new Exception("no active object " + path);
    }

    static GameObject[] SceneRoots()
    {
        return Enumerable.Range(0, SceneManager.sceneCount).SelectMany(i => SceneManager.GetSceneAt(i).GetRootGameObjects())
            .Concat(UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.root.gameObject)).Distinct().ToArray();
    }

    static void Click(GameObject go, int times = 1, float hold = 0)
    {
        // a 3D object (no RectTransform): it is under the pointer and the mouse button is pressed on it (times taps)
        if (!(go.transform is RectTransform)) { StandIn.Pointed = go; StandIn.Press(Vector2.zero, times); return; }
        for (int i = 1; i < times; i++) Click(go);
        var e = new PointerEventData(EventSystem.current) { position = Vector2.zero, button = PointerEventData.InputButton.Left, clickCount = 1, eligibleForClick = true, pointerPress = go };
        StandIn.PointerUI = go;
        ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerDownHandler);
        if (hold > 0) StandIn.Step(Mathf.CeilToInt(hold / StandIn.FrameTime)); // 按住不放 (长按)
        ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerUpHandler);
        ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerClickHandler);
        StandIn.PointerUI = null;
    }

    static void Drag(GameObject go, Vector2 delta)
    {
        if (!(go.transform is RectTransform)) { StandIn.Pointed = go; StandIn.Press(delta); return; }
        var e = new PointerEventData(EventSystem.current) { pointerDrag = go, dragging = true };
        ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.beginDragHandler);
        e.delta = delta; e.position = delta;
        ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.dragHandler);
        ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.endDragHandler);
    }

    /// <summary>Prints the screen: every active UI object with its text, input, toggle or image.</summary>
    public static void Show()
    {
        Console.WriteLine("== scene " + SceneManager.GetActiveScene().name);
        foreach (var root in SceneRoots())
            if (root.activeInHierarchy) Show(root.transform, root.name);
    }

    static void Show(Transform t, string path)
    {
        var go = t.gameObject;
        var state = new StringBuilder();
        var input = go.GetComponent<InputField>();
        if (input != null) state.Append(" input=\"" + (input.contentType == InputField.ContentType.Password ? new string('*', input.text.Length) : input.text) + "\"");
        var text = go.GetComponent<Text>();
        if (text != null && text.text.Length > 0) state.Append(" text=\"" + text.text.Replace("\n", "\\n") + "\"");
        var toggle = go.GetComponent<Toggle>();
        if (toggle != null) state.Append(toggle.isOn ? " [on]" : " [off]");
        var button = go.GetComponent<Selectable>();
        if (button != null && !button.interactable) state.Append(" (disabled)");
        if (go.GetComponent<Button>() != null) state.Append(" <button>");
        var raw = go.GetComponent<RawImage>();
        if (raw != null && raw.texture != null) state.Append(" image=" + raw.texture.width + "x" + raw.texture.height);
        var image = go.GetComponent<Image>();
        if (image != null && image.sprite != null) state.Append(" image=" + image.sprite.rect.width + "x" + image.sprite.rect.height);
        if (image != null && image.type == Image.Type.Filled) state.Append(" fill=" + image.fillAmount.ToString("0.00"));
        if (state.Length > 0) Console.WriteLine(path + state);
        foreach (Transform c in t)
            if (c.gameObject.activeSelf) Show(c, path + "/" + c.name);
    }
}
