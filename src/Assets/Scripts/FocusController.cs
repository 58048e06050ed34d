/*
 * Shows a slide-in "Focus" window and, once its panel has finished sliding to y=0, opens a web
 * view for a product page. The page sits inside edge insets derived from the screen and canvas
 * scale. FocusClose closes that web view, slides the panel out, then hides the window and resets
 * its error text. Init keeps only the first instance that awakes.
 */
using UnityEngine;
using DG.Tweening;

public class FocusController : MonoBehaviour
{
    [System.NonSerialized]
    public GameObject WebViewObject;
    public static FocusController Init;
    public GameObject FocusWindows;

    void Awake()
    {
        if (Init == null)
        {
            Init = this;
        }
    }
    /// <summary>
    /// 关闭网页
    /// </summary>
    void Close()
    {
        // WebViewObject is set only after LoadNetUrl, so closing before a page opened does
        // nothing.
        if (WebViewObject != null)
        {
            WebViewController.Close(WebViewObject);     
        }
    }

    /// <summary>
    /// 窗口打开
    /// </summary>
    public void FocusShow(string Product_Id)
    {
        FocusWindows.SetActive(true);
        FocusWindows.GetComponent<RectTransform>().
            FindChild("Focus").GetComponent<RectTransform>().DOLocalMoveY(0, UIController.UIObject.AnimSpeed, true).OnComplete(() =>
            {
                // The waiting box is shown only in desktop players, but WebviewOnLoadComplete
                // closes it on every platform.
                if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer)
                {
                    UguiWaitingBox.Show("加载中…");
                }

                // The query carries the open scene name and the given product id.
                string url = "http://app.tileshop.example/jiajushop.php?scene_id=" + GlobalClass.OpenSceneName+"&product_id="+Product_Id;
                // Example: scale height 1024 and screen 1366×768 give height 768. Left is
                // floor(598/2)=299 plus floor(0.75×262)=196, so 495, and right is the same. Top is
                // floor((1024−210)/2)=407.
                float DigitScale = 1024f / UICanvesScaler.GetScaleHeight();
                int height = Mathf.FloorToInt(UniWebViewHelper.screenHeight * DigitScale);
                int left = Mathf.FloorToInt((UniWebViewHelper.screenWidth - height) / 2f);
                // A screen narrower than height gives a negative left, which is clamped to zero
                // before the fixed offset is added.
                if (left < 0)
                {
                    left = 0;
                }
                left += Mathf.FloorToInt(((float)height / 1024) * 262);
                int right = left;

                int top = Mathf.FloorToInt((UICanvesScaler.GetScaleHeight() - ((float)height / 1024) * 280) / 2);//上下偏移
                UniWebViewEdgeInsets rect = new UniWebViewEdgeInsets(top, left, top, right);
               
            WebViewObject=WebViewController.LoadNetUrl(url, rect, null, WebviewOnLoadComplete, null);
               

            });
    }

    void WebviewOnLoadComplete(UniWebView webView, bool success, string errorMessage)
    {
        UguiWaitingBox.Close();
        // On failure the web view closes and ErrorText appears inside the panel.
        if (!success)
        {
            Init.Close();
            FocusWindows.GetComponent<RectTransform>().
                FindChild("Focus").transform.FindChild("ErrorText").gameObject.SetActive(true);
        }

    }
   

    /// <summary>
    /// 窗口关闭
    /// </summary>
    public void FocusClose()
    {
        // The web view closes at once; ErrorText is hidden only after the slide-out, so the next
        // open starts without it.
        Init.Close();
        FocusWindows.GetComponent<RectTransform>().
            FindChild("Focus").GetComponent<RectTransform>().DOLocalMoveY(700f, UIController.UIObject.AnimSpeed, true).OnComplete(() =>
            {
                FocusWindows.SetActive(false);
                FocusWindows.GetComponent<RectTransform>().
                    FindChild("Focus").transform.FindChild("ErrorText").gameObject.SetActive(false);


            });

    }
}
