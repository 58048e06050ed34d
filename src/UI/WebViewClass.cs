/*
 * Wraps a single UniWebView created from the WebViewProfer prefab and re-raises its message and
 * load-complete callbacks through the ReceivedMessage and LoadComplete events. Subscribers
 * therefore never hold the UniWebView itself. Every load call first tears down any existing view
 * through Close. It then instantiates a fresh one with Insets and the forwarding handlers. LoadUrl
 * downloads the page text with WWW and feeds it in as an HTML string. LoadNetUrl hands the URL
 * straight to UniWebView and also hooks OnWebViewShouldClose. The first instance to run Awake
 * becomes the static UserWebView.
 */
using UnityEngine;
using System.Collections;

public class WebViewClass : MonoBehaviour
{

    /// <summary>
    /// Subscribers receive only the message or load result; the UniWebView argument of the
    /// underlying callback is dropped.
    /// </summary>
    public delegate void ReceivedMessageEventHandler(UniWebViewMessage message);
    public event ReceivedMessageEventHandler ReceivedMessage;
    public delegate void LoadCompleteEventHandler(bool success, string errorMessage);
    public event LoadCompleteEventHandler LoadComplete;
    public GameObject WebViewProfer;


    [System.NonSerialized]
    public GameObject WebViewObject;
    public UniWebViewEdgeInsets Insets;
    /// <summary>
    /// Set only by the first instance to Awake; later instances leave it pointing at the first.
    /// </summary>
    public static WebViewClass UserWebView;

    /// <summary>
    /// Tracks only the last Hide or Show on an existing view; Close and new loads leave it
    /// unchanged.
    /// </summary>
    public bool IsHide = false;

    void Awake()
    {
        if (UserWebView == null)
        {
            UserWebView = this;
        }
    }

    public void LoadUrl(string htmlPath)
    {
        if (WebViewObject == null)
        {
            var WebViewObj = (GameObject)Instantiate(WebViewProfer);
            WebViewObj.GetComponent<UniWebView>().insets = Insets;
            WebViewObj.GetComponent<UniWebView>().OnReceivedMessage += OnReceivedMessage;
            WebViewObj.GetComponent<UniWebView>().OnLoadComplete += OnLoadComplete;
            WebViewObj.transform.position = new Vector3(0, 0, 0);
            WebViewObject = WebViewObj;
            StartCoroutine(GetHtmlString(htmlPath));
        }
        else
        {
            // Close also runs StopAllCoroutines, so a GetHtmlString still pending from an earlier
            // LoadUrl is cancelled before the new download starts.
            Close();
            var WebViewObj = (GameObject)Instantiate(WebViewProfer);
            WebViewObj.GetComponent<UniWebView>().insets = Insets;
            WebViewObj.GetComponent<UniWebView>().OnReceivedMessage += OnReceivedMessage;
            WebViewObj.GetComponent<UniWebView>().OnLoadComplete += OnLoadComplete;
            WebViewObj.transform.position = new Vector3(0, 0, 0);
            WebViewObject = WebViewObj;
            StartCoroutine(GetHtmlString(htmlPath));
        }
    }

    public void LoadNetUrl(string Url)
    {
        if (WebViewObject == null)
        {
            var WebViewObj = (GameObject)Instantiate(WebViewProfer);
            WebViewObj.GetComponent<UniWebView>().insets = Insets;
            WebViewObj.GetComponent<UniWebView>().OnReceivedMessage += OnReceivedMessage;
            WebViewObj.GetComponent<UniWebView>().OnLoadComplete += OnLoadComplete;
            // Only the LoadNetUrl overloads attach OnWebViewShouldClose; views made by LoadUrl do
            // not.
            WebViewObj.GetComponent<UniWebView>().OnWebViewShouldClose += OnWebViewShouldClose;
            WebViewObj.transform.position = new Vector3(0, 0, 0);
            WebViewObject = WebViewObj;
            WebViewObj.GetComponent<UniWebView>().Load(Url);
        }
        else
        {
            Close();
            var WebViewObj = (GameObject)Instantiate(WebViewProfer);
            WebViewObj.GetComponent<UniWebView>().insets = Insets;
            WebViewObj.GetComponent<UniWebView>().OnReceivedMessage += OnReceivedMessage;
            WebViewObj.GetComponent<UniWebView>().OnLoadComplete += OnLoadComplete;
            WebViewObj.GetComponent<UniWebView>().OnWebViewShouldClose += OnWebViewShouldClose;
            WebViewObj.transform.position = new Vector3(0, 0, 0);
            WebViewObject = WebViewObj;
            WebViewObj.GetComponent<UniWebView>().Load(Url);
        }
    }

    public void LoadNetUrl(string Url, string SpinnerLabelText)
    {
        if (WebViewObject == null)
        {
            var WebViewObj = (GameObject)Instantiate(WebViewProfer);

            // The spinner label is set on the new view before Load is called.
            WebViewObj.GetComponent<UniWebView>().SetSpinnerLabelText(SpinnerLabelText);
            WebViewObj.GetComponent<UniWebView>().insets = Insets;
            WebViewObj.GetComponent<UniWebView>().OnReceivedMessage += OnReceivedMessage;
            WebViewObj.GetComponent<UniWebView>().OnLoadComplete += OnLoadComplete;
            WebViewObj.GetComponent<UniWebView>().OnWebViewShouldClose += OnWebViewShouldClose;
            WebViewObj.transform.position = new Vector3(0, 0, 0);
            WebViewObject = WebViewObj;
            WebViewObj.GetComponent<UniWebView>().Load(Url);
        }
        else
        {
            Close();
            var WebViewObj = (GameObject)Instantiate(WebViewProfer);

            WebViewObj.GetComponent<UniWebView>().SetSpinnerLabelText(SpinnerLabelText);
            WebViewObj.GetComponent<UniWebView>().insets = Insets;
            WebViewObj.GetComponent<UniWebView>().OnReceivedMessage += OnReceivedMessage;
            WebViewObj.GetComponent<UniWebView>().OnLoadComplete += OnLoadComplete;
            WebViewObj.GetComponent<UniWebView>().OnWebViewShouldClose += OnWebViewShouldClose;
            WebViewObj.transform.position = new Vector3(0, 0, 0);
            WebViewObject = WebViewObj;
            WebViewObj.GetComponent<UniWebView>().Load(Url);
        }
    }

    /// <summary>
    /// Raises ReceivedMessage only when there are subscribers, so with none the message is dropped.
    /// </summary>
    void OnReceivedMessage(UniWebView webView, UniWebViewMessage message)
    {
        if (ReceivedMessage != null)
        {
            ReceivedMessage(message);
        }
    }

    void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
    {
        if (LoadComplete != null)
        {
            LoadComplete(success, errorMessage);
        }
    }

    /// <summary>
    /// Always answers false when UniWebView asks whether it should close.
    /// </summary>
    bool OnWebViewShouldClose(UniWebView webView)
    {
        return false;
    }


    public void Close()
    {
        StopAllCoroutines();
        if (WebViewObject != null)
        {
            // The UniWebView component is destroyed first and then its GameObject, and the
            // reference is cleared so the next load creates a new view.
            Destroy(WebViewObject.GetComponent<UniWebView>());
            Destroy(WebViewObject);
            WebViewObject = null;
        }
    }

    public void Hide()
    {
        if (WebViewObject != null)
        {
            WebViewObject.GetComponent<UniWebView>().Hide();
            IsHide = true;
        }
    }

    public void Show()
    {
        if (WebViewObject != null)
        {
            WebViewObject.GetComponent<UniWebView>().Show();
            IsHide = false;
        }
    }


    IEnumerator GetHtmlString(string path)
    {
        // The using block disposes the WWW after the text is read.
        using (WWW load = new WWW(path))
        {
            yield return load;
            // On a download error nothing is loaded and no event is raised from here; the view
            // stays empty.
            if (string.IsNullOrEmpty(load.error))
            {
                // The downloaded text is loaded as HTML with an empty base URL.
                WebViewObject.GetComponent<UniWebView>().LoadHTMLString(load.text,string.Empty);
            }
        }
    }
}
