/*
 * Shows a share window for a URL: Show loads the prefab, stores the URL, renders it as a QR
 * texture into the RawImage and copies it to the clipboard at once. The window slides in after one
 * frame. CopyText copies the URL again, and Close slides out and destroys.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;
public class PCShare : MonoBehaviour
{
    public RectTransform Windows;
    public string Url;
    public RawImage QR;
    public static void Show(string Url)
    {
        GameObject Canvas = Instantiate(Resources.Load("Share/PCShareCanvas")) as GameObject;
        Canvas.GetComponent<PCShare>().Url = Url;
        Canvas.GetComponent<PCShare>().QR.texture = QRTool.CreatQRTextureForString(Url, false);
        GUIUtility.systemCopyBuffer = Url;
    }
    void Start()
    {
        StartCoroutine(IStart());
    }

    IEnumerator IStart()
    {
        yield return null;
        Windows.DOAnchorPosY(0, 0.3f);
    }
    public void CopyText()
    {
        GUIUtility.systemCopyBuffer = Url;
    }
    public void Close()
    {
        Windows.DOAnchorPosY(700, 0.3f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
    public void SaveQRImage()
    {

    }
}
