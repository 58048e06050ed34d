/*
 * Popup list for picking a country code. OpenCoutryCode creates the prefab and points it at a Text
 * to fill. Start slides the window in one frame later, and Code_Click copies the pressed button's
 * label and closes the window.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;

public class CoutryCodeController : MonoBehaviour
{
    public RectTransform Windows;

    private Text ContryCodeText;
    private bool IsShowCoutry = true;

    #region 初始化功能

    public static void OpenCoutryCode(Text CoutryCodeText,bool IsShowCoutry)
    {
        GameObject Temp= Instantiate(Resources.Load("CoutryCodeCanvas")) as GameObject;
        Temp.name = "CoutryCodeCanvas";
        Temp.GetComponent<CoutryCodeController>().ContryCodeText = CoutryCodeText;
        Temp.GetComponent<CoutryCodeController>().IsShowCoutry = IsShowCoutry;
    }

    void Start()
    {

        StartCoroutine(IStart());
        
    }

    IEnumerator IStart()
    {
        // The slide-in starts only after one frame has passed.
        yield return null;
        Windows.DOAnchorPosY(0, 0.3f); ;
    }
    #endregion


    #region UI逻辑功能

    public void Code_Click(Button Btn)
    {
        // With no target Text set, a click is ignored and the window stays open.
        if (ContryCodeText != null)
        {
            if (IsShowCoutry)
            {
                ContryCodeText.text = Btn.transform.FindChild("Text").GetComponent<Text>().text;
            }
            else
            {
                // Keeps only the part after the first space, e.g. "Name +1" gives "+1"; a label
                // with no space has no second part, and the index throws.
                ContryCodeText.text = Btn.transform.FindChild("Text").GetComponent<Text>().text.Split(' ')[1];
            }
            Close();
        }
    }

    public void Close()
    {
        // Slides the window to y 700, then destroys it when the tween completes.
        Windows.DOAnchorPosY(700, 0.3f).OnComplete(() => {
            Destroy(gameObject);
        });
    }

    #endregion

}
