// The start: plays the Unity player's part. It points the outside hosts that the code names at the given server,
// opens the first scene (Login) and runs frames, reading the user's input from standard input, one line each:
//   type PATH TEXT | click PATH [TIMES] | hold PATH SECONDS | toggle PATH on|off | pointer PATH [PATH...] | drag PATH DX DY | wait SECONDS | show | quit
// pointer: the 3D objects under the pointer, the front one first (a raycast that leaves out the front one hits the next).
// click and drag on a 3D object (one without a RectTransform) put it under the pointer (in front of those behind it, if it
// already is the front one) and press the mouse on it; click PATH 2 is a double tap. Exceptions are printed on stderr.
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
        // Defaults apply when a flag is missing. A flag given as the last argument has no value
        // after it, so the loop condition ignores it.
        string server = "http://127.0.0.1:5080", data = "data";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--server") server = args[++i];
            else if (args[i] == "--data") data = args[++i];
        }
        Console.OutputEncoding = Encoding.UTF8;
        Start(server, data);
        string line;
        // Input ends on the quit command, at the end of standard input, or once StandIn.Quitting
        // is set.
        while (!StandIn.Quitting && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped, so a script of commands can carry
            // its own comments.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            // A failing line prints its message and the loop goes on with the next line.
            try { if (!Run(line)) break; }
            catch (Exception e) { Console.WriteLine("! " + e.Message); }
            // After every other command, frames run until StandIn.Settle returns, so the next line
            // sees the result. wait already runs its own frames and show changes nothing.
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
        // Each host becomes "host=address", and the pairs are joined by spaces.
        Environment.SetEnvironmentVariable("UNITY_HOSTS", string.Join(" ", Hosts.Select(h => h + "=" + address)));
        // This is set before the scene loads, so exceptions thrown while the first scene starts
        // are reported too.
        StandIn.Failed = Failed;
        SceneManager.LoadScene("Login");
        StandIn.Settle();
    }

    /// <summary>Runs one input line; false ends the program.</summary>
    public static bool Run(string line)
    {
        // The line splits into at most three parts, so the text for type keeps its spaces and drag
        // gets "DX DY" together in parts[2].
        var parts = line.Split(new[] { ' ' }, 3);
        switch (parts[0])
        {
            case "type":
                var dropdown = Find(parts[1]).GetComponent<Dropdown>();
                // The option text must match exactly. With no match the line throws and the
                // dropdown keeps its value.
                if (dropdown != null) { int at = dropdown.options.FindIndex(o => o.text == parts[2]); if (at < 0) throw new Exception("no option " + parts[2]); dropdown.value = at; break; } // 下拉框: 选这一项
                var field = Find(parts[1]).GetComponent<InputField>();
                // type PATH with no text clears the field.
                field.text = parts.Length > 2 ? parts[2] : "";
                // Invoked here so handlers bound to the end of editing run as they would after
                // real typing.
                field.onEndEdit.Invoke(field.text);
                break;
            case "click": Click(Find(parts[1]), parts.Length > 2 ? int.Parse(parts[2]) : 1); break;
            case "toggle":
                var toggle = Find(parts[1]).GetComponent<Toggle>();
                // The toggle is clicked only when its state differs, so "toggle PATH on" on a
                // toggle that is already on does nothing.
                if (toggle.isOn != (parts[2] == "on")) Click(toggle.gameObject);
                break;
            case "hold": Click(Find(parts[1]), 1, float.Parse(parts[2])); break;
            case "pointer":
                StandIn.Pointed.Clear();
                // pointer takes any number of paths, so it splits the whole line again. A path
                // that finds nothing throws, and Pointed has already been cleared.
                StandIn.Pointed.AddRange(line.Split(' ').Skip(1).Where(p => p.Length > 0).Select(Find));
                break;
            case "drag":
                var xy = parts[2].Split(' ').Select(float.Parse).ToArray();
                Drag(Find(parts[1]), new Vector2(xy[0], xy[1]));
                break;
            // Seconds become whole frames, rounded up, so any positive wait runs at least one
            // frame.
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
        // Later roots are tried first, so a root of the same name opened on top wins over an older
        // one.
        foreach (var root in SceneRoots().Reverse())
        {
            // A root whose path leads to an inactive child does not stop the search; older roots
            // of that name are still tried.
            if (root.name != names[0] || !root.activeInHierarchy) continue;
            var t = names.Length == 1 ? root.transform : root.transform.Find(names[1]);
            if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
        }
        throw new Exception("no active object " + path);
    }

    static GameObject[] SceneRoots()
    {
        // Scene roots come first, then the roots of every live Transform, which picks up roots
        // that the loaded scenes do not list. Distinct keeps the first occurrence of each.
        return Enumerable.Range(0, SceneManager.sceneCount).SelectMany(i => SceneManager.GetSceneAt(i).GetRootGameObjects())
            .Concat(UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.root.gameObject)).Distinct().ToArray();
    }

    static void Click(GameObject go, int times = 1, float hold = 0)
    {
        // a 3D object (no RectTransform): it is under the pointer and the mouse button is pressed on it (times taps, each held hold seconds)
        if (!(go.transform is RectTransform)) { Point(go); StandIn.Press(Vector2.zero, times, Mathf.CeilToInt(hold / StandIn.FrameTime)); return; }
        // For times > 1, the extra taps are plain single clicks that come before the last one, and
        // only the last one is held. clickCount stays 1 on every tap.
        for (int i = 1; i < times; i++) Click(go);
        var e = new PointerEventData(EventSystem.current) { position = Vector2.zero, button = PointerEventData.InputButton.Left, clickCount = 1, eligibleForClick = true, pointerPress = go };
        // While the events run, PointerUI names this object as the one under the pointer.
        StandIn.PointerUI = go;
        ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerDownHandler);
        // Frames run between down and up, so handlers that time a press see it held.
        if (hold > 0) StandIn.Step(Mathf.CeilToInt(hold / StandIn.FrameTime)); // 按住不放 (长按)
        ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerUpHandler);
        ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerClickHandler);
        StandIn.PointerUI = null;
    }

    /// <summary>A 3D object goes under the pointer; those behind it stay if it already is the front one.</summary>
    static void Point(GameObject go)
    {
        if (StandIn.Pointed.Count > 0 && StandIn.Pointed[0] == go) return;
        StandIn.Pointed.Clear();
        StandIn.Pointed.Add(go);
    }

    /// <summary>As Unity does: the button goes down on the object, the drag begins with the first movement, frames run with the
    /// button held while the pointer moves (a drag event each), then the button comes up and the drag ends.</summary>
    static void Drag(GameObject go, Vector2 delta)
    {
        if (!(go.transform is RectTransform)) { Point(go); StandIn.Press(delta); return; }
        StandIn.PointerUI = go;
        // The value Press returns bounds the frames of the drag below. The first Step lets the
        // press take effect before the start position is read.
        int up = StandIn.Press(delta);
        StandIn.Step();
        var e = new PointerEventData(EventSystem.current) { pointerDrag = go, button = PointerEventData.InputButton.Left, position = Input.mousePosition };
        e.pressPosition = e.position;
        for (int i = 2; i < up; i++)
        {
            StandIn.Step();
            Vector2 p = Input.mousePosition;
            // delta is the movement since the previous frame, not since the press.
            e.delta = p - e.position;
            e.position = p;
            // beginDrag goes out once, just before the first drag event.
            if (!e.dragging) { e.dragging = true; ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.beginDragHandler); }
            ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.dragHandler);
        }
        // If up is 2 or less, no frame runs and no drag event of any kind is sent.
        if (e.dragging) ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.endDragHandler);
        StandIn.PointerUI = null;
    }

    /// <summary>An exception that the app's code threw: its type, message and first frames, whether or not the app's logger is on.</summary>
    static void Failed(Exception e)
    {
        // Only the first four stack frames are kept. An exception that was never thrown has a null
        // StackTrace and prints no frames.
        var frames = (e.StackTrace ?? "").Split('\n').Take(4).Select(f => f.TrimEnd());
        Console.Error.WriteLine("! " + e.GetType().Name + ": " + e.Message + "\n" + string.Join("\n", frames));
    }

    /// <summary>Prints the screen: the main camera, every active UI object with its text, input, toggle or image, and every
    /// active 3D object with a renderer with its material's texture, tiling and offset.</summary>
    public static void Show()
    {
        Console.WriteLine("== scene " + SceneManager.GetActiveScene().name);
        var camera = Camera.main;
        if (camera != null) Console.WriteLine("camera position=" + Xyz(camera.transform.position) + " rotation=" + Xyz(camera.transform.eulerAngles));
        foreach (var root in SceneRoots())
            if (root.activeInHierarchy) Show(root.transform, root.name);
    }

    static void Show(Transform t, string path)
    {
        var go = t.gameObject;
        var state = new StringBuilder();
        var input = go.GetComponent<InputField>();
        // Password fields print one asterisk per character, so the length shows but the text does
        // not.
        if (input != null) state.Append(" input=\"" + (input.contentType == InputField.ContentType.Password ? new string('*', input.text.Length) : input.text) + "\"");
        var text = go.GetComponent<Text>();
        // Newlines are escaped to keep each object on one line, and empty texts are left out.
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
        var renderer = go.GetComponent<Renderer>();
        if (renderer != null)
        {
            // Only the first material is reported.
            var m = renderer.sharedMaterials.FirstOrDefault();
            state.Append(" texture=" + (m != null && m.mainTexture != null ? "\"" + m.mainTexture.name + "\"" : "none"));
            if (m != null) state.Append(" tiling=" + Xy(m.mainTextureScale) + " offset=" + Xy(m.mainTextureOffset));
            if (!renderer.enabled) state.Append(" (hidden)");
        }
        // An object with nothing to report prints no line, but its children are still walked.
        if (state.Length > 0) Console.WriteLine(path + state);
        foreach (Transform c in t)
            if (c.gameObject.activeSelf) Show(c, path + "/" + c.name);
    }

    static string Xy(Vector2 v) { return "(" + v.x.ToString("0.###") + "," + v.y.ToString("0.###") + ")"; }
    static string Xyz(Vector3 v) { return "(" + v.x.ToString("0.###") + "," + v.y.ToString("0.###") + "," + v.z.ToString("0.###") + ")"; }
}
