// Stand-in for the UniWebView plug-in: keeps the address, reports the page loaded, shows nothing.
// UniWebView 2.x members that src calls (UI/WebViewController.cs, UI/WebViewClass.cs, FocusController.cs,
// GlobalClass.cs); own code, written from the callers in src/.
using System;
using System.Collections;
using UnityEngine;

/// <summary>Web view component (on the view Resources/UniWebViewObject). Load checks the address and raises OnLoadComplete.</summary>
public class UniWebView : MonoBehaviour
{
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);

#pragma warning disable 67 // raised by pages and the close button, which the stand-in does not have
    /// <summary>A uniwebview:// address that the page opened (the stand-in's pages open none).</summary>
    public event ReceivedMessageDelegate OnReceivedMessage;
    /// <summary>The page finished loading (success) or failed (errorMessage).</summary>
    public event LoadCompleteDelegate OnLoadComplete;
    /// <summary>The user asked to close the view (the stand-in has no close button).</summary>
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;
#pragma warning restore 67

    UniWebViewEdgeInsets _insets = new UniWebViewEdgeInsets(0, 0, 0, 0);
    /// <summary>Margins of the view inside the screen, in points; null counts as none.</summary>
    public UniWebViewEdgeInsets insets
    {
        get { return _insets; }
        set { _insets = value ?? new UniWebViewEdgeInsets(0, 0, 0, 0); }
    }

    /// <summary>The address last loaded (LoadHTMLString: its base address).</summary>
    public string url { get; private set; }
    /// <summary>The page text given to LoadHTMLString, or read by the last Load.</summary>
    public string html { get; private set; }
    public string spinnerLabelText { get; private set; }
    public Color backgroundColor { get; private set; } = Color.white;
    public bool isShown { get; private set; }

    // web views with a load in flight: pending work for the frame loop
    static readonly System.Collections.Generic.List<UniWebView> loading = new System.Collections.Generic.List<UniWebView>();
    static bool registered;
    int loads;

    public void Load(string url)
    {
        this.url = url;
        Console.WriteLine("[WebView] " + url);
        Begin(LoadUrl(url));
    }

    public void LoadHTMLString(string htmlString, string baseUrl)
    {
        url = baseUrl;
        html = htmlString;
        Console.WriteLine("[WebView] " + (string.IsNullOrEmpty(baseUrl) ? "(html, " + (htmlString ?? "").Length + " chars)" : baseUrl));
        Begin(LoadUrl(null));
    }

    public void SetSpinnerLabelText(string text) { spinnerLabelText = text; }
    public void SetBackgroundColor(Color color) { backgroundColor = color; }
    public void Show() { isShown = true; }
    public void Hide() { isShown = false; }

    void Begin(IEnumerator routine)
    {
        if (!registered)
        {
            registered = true;
            StandIn.PendingWork.Add(() =>
            {
                loading.RemoveAll(v => v == null || v.loads == 0 || !v.gameObject.activeInHierarchy);
                return loading.Count > 0;
            });
        }
        if (!gameObject.activeInHierarchy) { Debug.LogWarning("UniWebView: " + name + " is inactive, nothing loads"); return; }
        loads++;
        if (!loading.Contains(this)) loading.Add(this);
        StartCoroutine(routine);
    }

    // address null: the page text is already there (LoadHTMLString)
    IEnumerator LoadUrl(string address)
    {
        string error = null;
        if (address != null && (address.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || address.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
        {
            using (var www = new WWW(address))
            {
                yield return www;
                if (!string.IsNullOrEmpty(www.error)) error = www.error;
                else html = www.text;
            }
        }
        else
        {
            yield return null;
            if (address == null) { }
            else if (address.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string path = FilePath(address);
                if (path == null) error = "file not found: " + address;
                else html = ReadText(path);
            }
            else error = address.Length == 0 ? "empty address" : "unsupported address: " + address;
        }
        loads--;
        Complete(error == null, error);
    }

    void Complete(bool success, string error)
    {
        if (this == null) return;
        if (OnLoadComplete != null) OnLoadComplete(this, success, success ? null : error);
    }

    // file:// address → an existing file, or null
    static string FilePath(string address)
    {
        string p = address.Substring("file://".Length);
        if (p.StartsWith("localhost/", StringComparison.OrdinalIgnoreCase)) p = p.Substring("localhost".Length);
        int cut = p.IndexOfAny(new[] { '?', '#' });
        if (cut >= 0 && !System.IO.File.Exists(p)) p = p.Substring(0, cut);
        if (System.IO.File.Exists(p)) return p;
        string unescaped = Uri.UnescapeDataString(p);
        return System.IO.File.Exists(unescaped) ? unescaped : null;
    }

    static string ReadText(string path)
    {
        try { return System.IO.File.ReadAllText(path); }
        catch (Exception) { return null; }
    }
}

/// <summary>Margins of a web view, in points.</summary>
public class UniWebViewEdgeInsets
{
    public int top, left, bottom, right;

    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
    {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }

    public override string ToString() { return "[" + top + ", " + left + ", " + bottom + ", " + right + "]"; }
}

/// <summary>Screen size as the web view counts it.</summary>
public static class UniWebViewHelper
{
    public static int screenWidth { get { return Screen.width; } }
    public static int screenHeight { get { return Screen.height; } }
}

/// <summary>A uniwebview:// address that a page opened, as handed to OnReceivedMessage.</summary>
public struct UniWebViewMessage
{
    public UniWebViewMessage(string rawMessage) { this.rawMessage = rawMessage; }
    public string rawMessage { get; }
}
