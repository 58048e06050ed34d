/*
 * Shares a scene image, VR scene or product through ShareSDK. Each static CreatShare overload
 * loads its own prefab and sets _ShareType with the image path and URL; the VR overload also
 * stores the scene number and fills the QR image and URL box through SetUI. Start hooks
 * ssdk.shareHandler, looks up style and type for SceneNumber, and prefills the title. Share_Click
 * builds a ShareContent for the type and sends it to WeChat or WeChat Moments by button name.
 * SaveQRImage and PrintQR render a VR share picture through CreatPrint, then save it or send it to
 * Bluetooth printing.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using System;
using cn.sharesdk.unity3d;
public class ShareController : MonoBehaviour {
    public RectTransform Windows;
    /// <summary>
    /// Defaults to VR, the first enum member, when the prefab is used without CreatShare.
    /// </summary>
    ShareType _ShareType;
    string ShareImagePath;
    /// <summary>
    /// Stays empty for image shares, so SetUI shows nothing.
    /// </summary>
    string Url = string.Empty;
    string SceneNumber;
    public ShareSDK ssdk;
    public RawImage QRImage;
    public InputField URLInput;
    public InputField TitleInputField;
    string Style = string.Empty;
    string Type = string.Empty;

    void Start()
    {
        ssdk.shareHandler = ShareResultHandler;
        // SceneNumber is set only by the VR overload. The returned array must hold style at index
        // 0 and type at index 1.
        string[] Info = DataHelper.GetSceneStyleAndType(SceneNumber);
        Style = Info[0];
        Type = Info[1];
        if (TitleInputField != null)
        {
            TitleInputField.text = GetTitle();
        }
        StartCoroutine(IStart());
    }
    IEnumerator IStart()
    {
        yield return null;
        Windows.DOAnchorPosY(0, 0.3f);
    }
    public void SetUI()
    {
        // Called by the VR overload right after Instantiate, before Start runs.
        if (Url != string.Empty)
        {
            QRImage.texture = QRTool.CreatQRTextureForString(Url, false);
            URLInput.text = Url;
        }
    }
    public void Close()
    {
        Windows.DOAnchorPosY(700, 0.3f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }

    string GetTitle()
    {
        string Title = string.Empty;
        switch (_ShareType)
        {
            case ShareType.Image:
               Title= "我在" + UserDataHelper.Brand_Name + "配砖宝自定义了一款样板间，快来看看吧。";
               break;
            case ShareType.VR:
               // The VR title is built piece by piece, and empty brand, style or type parts are
               // left out. With Style "X" and Type empty, the text ends "自定义了一款X风格的样板间，快来看看吧。".
               Title = "我在";
               if (UserDataHelper.Brand_Name != string.Empty)
               {
                   Title += UserDataHelper.Brand_Name;
               }
               Title += "配砖宝自定义了一款";
               if (Style != string.Empty)
               {
                   Title += Style + "风格的";
               }
               if (Type != string.Empty)
               {
                   Title += Type;
               }
               Title += "样板间，快来看看吧。";
               break;
            case ShareType.Product:
               Title = "我在" + UserDataHelper.Brand_Name + "配砖宝找到了一款砖，快来看看吧。";
               break;
        }
        return Title;
    }
    public void Share_Click(Button Btn)
    {
        ShareContent temp = new ShareContent();
        switch (_ShareType)
        {
            case ShareType.VR:
                // VR shares use whatever the user typed in the title box; the other types
                // regenerate the title through GetTitle.
                temp.SetTitle(TitleInputField.text);
                temp.SetImagePath(ShareImagePath);
                temp.SetUrl(Url);
                temp.SetShareType((int)ContentType.Webpage);
                break;
            case ShareType.Image:
                temp.SetTitle(GetTitle());
                temp.SetImagePath(ShareImagePath);
                // Image shares carry no URL.
                temp.SetShareType((int)ContentType.Image);
                break;
            case ShareType.Product:
                temp.SetTitle(GetTitle());
                temp.SetImagePath(ShareImagePath);
                temp.SetUrl(Url);
                temp.SetShareType((int)ContentType.Webpage);
                break;
        }
        // Any other button name builds the content but sends nothing.
        switch (Btn.name)
        {
            case "WeChatSession":
                ssdk.ShareContent(PlatformType.WeChat, temp);
                break;
            case "WeChatTimeline":
                ssdk.ShareContent(PlatformType.WeChatMoments, temp);
                break;
        }
    }

    void ShareResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result)
    {
        if (state == ResponseState.Success)
        {
            UguiMessageBox.Show("提示", "分享成功");
        }
        else if (state == ResponseState.Fail)
        {
            UguiMessageBox.Show("提示", "分享失败,请重试");
        }
    }
    public static void CreatShare(string path)
    {
        GameObject Canvas = Instantiate(Resources.Load("ShareCanvas")) as GameObject;
        Canvas.name = "ShareCanvas";
        Canvas.GetComponent<ShareController>().ShareImagePath = path;
        Canvas.GetComponent<ShareController>()._ShareType = ShareType.Image;
    }
    public static void CreatShare(string Url,string ImagePath,string SceneNumber)
    {
        GameObject Canvas = Instantiate(Resources.Load("DIYShareCanvas")) as GameObject;
        Canvas.name = "ShareCanvas";
        Canvas.GetComponent<ShareController>()._ShareType = ShareType.VR;
        Canvas.GetComponent<ShareController>().ShareImagePath = ImagePath;
        Canvas.GetComponent<ShareController>().Url = Url;
        Canvas.GetComponent<ShareController>().SceneNumber = SceneNumber;
        Canvas.GetComponent<ShareController>().SetUI();
        
    }
    public static void CreatShare(string Url, string ImagePath)
    {
        GameObject Canvas = Instantiate(Resources.Load("ShareProductCanvas")) as GameObject;
        Canvas.name = "ShareProductCanvas";
        Canvas.GetComponent<ShareController>()._ShareType = ShareType.Product;
        Canvas.GetComponent<ShareController>().ShareImagePath = ImagePath;
        Canvas.GetComponent<ShareController>().Url = Url;
    }

    public void SaveQRImage()
    {
        string[] Urls = Url.Split('/');
        // Id is the last path segment of Url; "a/b/123" gives "123", and a trailing "/" gives an
        // empty Id.
        string Id = Urls[Urls.Length - 1];
        CreatPrint.CreatVRShare(Url, Id, SceneNumber, UserDataHelper.Brand_Name, Style, Type, (Texture2D texture) =>
        {
            // Encoded as JPEG at quality 100 and saved under Id; the bool result picks the message
            // shown.
            byte[] Imagebytes = texture.EncodeToJPG(100);
            if (ImageViewer.SaveImage(Imagebytes, Id))
            {
                UguiNoticeBox.Show("二维码保存成功");
            }
            else
            {
                UguiMessageBox.Show("提示", "二维码保存失败");
            }
        });
    }
    public void PrintQR()
    {
        string[] Urls = Url.Split('/');
        string Id = Urls[Urls.Length - 1];
        CreatPrint.CreatVRShare(Url, Id, SceneNumber, UserDataHelper.Brand_Name, Style, Type, (Texture2D texture) =>
        {
            // Scaled to 384 x 384 before being handed to the printer window.
            BlueToothPrintController.Show(ImageTool.ZoomTextureByTexture(texture, 384, 384, false, false));
        });
    }
}
/// <summary>
/// Chosen by the CreatShare overloads; it picks both the title text and the ShareContent layout.
/// </summary>
public enum ShareType
{
    VR,
    Image,
    Product
}
