/*
 * Static helpers that create, reload and destroy UniWebView objects from the UniWebViewObject
 * resource. The returned GameObject belongs to the caller, who passes it back to
 * LoadNetUrl(GameObject, string) or Close. The creating overloads set the insets, attach only the
 * callbacks that are not null, clear the background and load the URL. Any exception during setup
 * is caught and ignored, so the object is returned even if loading never began.
 */
using UnityEngine;

public class WebViewController : MonoBehaviour
{
    public static GameObject LoadNetUrl(string Url,UniWebViewEdgeInsets Insets, UniWebView.ReceivedMessageDelegate ReceivedMessage, UniWebView.LoadCompleteDelegate LoadComplete, UniWebView.WebViewShouldCloseDelegate WebViewShouldClose)
    {
        GameObject WebViewObj = Instantiate(Resources.Load("UniWebViewObject")) as GameObject;
        try
        {
            // A null Insets is replaced by zero insets on every side.
            WebViewObj.GetComponent<UniWebView>().insets = Insets == null ? new UniWebViewEdgeInsets(0, 0, 0, 0) : Insets;
            if (ReceivedMessage != null)
            {
                WebViewObj.GetComponent<UniWebView>().OnReceivedMessage += ReceivedMessage;
            }

            if (LoadComplete != null)
            {
                WebViewObj.GetComponent<UniWebView>().OnLoadComplete += LoadComplete;
            }
            if (WebViewShouldClose != null)
            {
                WebViewObj.GetComponent<UniWebView>().OnWebViewShouldClose += WebViewShouldClose;
            }
            WebViewObj.GetComponent<UniWebView>().SetBackgroundColor(Color.clear);
            WebViewObj.transform.position = new Vector3(0, 0, 0);
            if (Url.StartsWith("http"))
            {
                WebViewObj.GetComponent<UniWebView>().Load(Url.Replace(" ", "%20"));
            }
            else
            {
                WebViewObj.GetComponent<UniWebView>().Load("file://" + Url.Replace(" ", "%20"));
            }
        }
        catch (System.Exception)
        {
        }
        return WebViewObj;
    }

    /// <summary>
    /// Reuses an existing view: its callbacks, insets and spinner text stay as they were set at
    /// creation.
    /// </summary>
    public static void LoadNetUrl(GameObject webview,string Url)
    {
        if (Url.StartsWith("http"))
        {
            webview.GetComponent<UniWebView>().Load(Url.Replace(" ", "%20")); ;
        }
        else
        {
            webview.GetComponent<UniWebView>().Load("file://" + Url.Replace(" ", "%20"));
        }
    }

    public static GameObject LoadNetUrl(string Url, UniWebViewEdgeInsets Insets,string SpinnerLabelText ,UniWebView.ReceivedMessageDelegate ReceivedMessage, UniWebView.LoadCompleteDelegate LoadComplete, UniWebView.WebViewShouldCloseDelegate WebViewShouldClose)
    {
        GameObject WebViewObj = Instantiate(Resources.Load("UniWebViewObject")) as GameObject;
        try
        {
            WebViewObj.GetComponent<UniWebView>().insets = Insets == null ? new UniWebViewEdgeInsets(0, 0, 0, 0) : Insets;
            if (ReceivedMessage != null)
            {
                WebViewObj.GetComponent<UniWebView>().OnReceivedMessage += ReceivedMessage;
            }

            if (LoadComplete != null)
            {
                WebViewObj.GetComponent<UniWebView>().OnLoadComplete += LoadComplete;
            }
            if (WebViewShouldClose != null)
            {
                WebViewObj.GetComponent<UniWebView>().OnWebViewShouldClose += WebViewShouldClose;
            }
            // The spinner label is applied before Load, as in WebViewClass.
            WebViewObj.GetComponent<UniWebView>().SetSpinnerLabelText(SpinnerLabelText);
            WebViewObj.GetComponent<UniWebView>().SetBackgroundColor(Color.clear);
            WebViewObj.transform.position = new Vector3(0, 0, 0);
            if (Url.StartsWith("http"))
            {
                WebViewObj.GetComponent<UniWebView>().Load(Url.Replace(" ", "%20"));
            }
            else
            {
                WebViewObj.GetComponent<UniWebView>().Load("file://" + Url.Replace(" ", "%20"));
            }
        }
        catch (System.Exception)
        {
        }
        return WebViewObj;
    }

    /// <summary>
    /// Destroys the UniWebView component and then its GameObject; a null argument is ignored.
    /// </summary>
    public static void Close(GameObject WebviewObject)
    {
        if (WebviewObject != null)
        {
            Destroy(WebviewObject.GetComponent<UniWebView>());
            Destroy(WebviewObject);
        }
    }
}
