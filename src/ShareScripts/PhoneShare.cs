/*
 * Shows a row of share buttons. Show loads the prefab and stores a callback, and the window slides
 * in after one frame. A button click passes that button's GameObject name to the callback.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;
public class PhoneShare : MonoBehaviour
{
    public RectTransform Windows;
    public UnityAction<string> CallBack;
    public static void Show(UnityAction<string> callback)
    {
        GameObject Canvas = Instantiate(Resources.Load("Share/PhoneShareCanvas")) as GameObject;
        Canvas.GetComponent<PhoneShare>().CallBack = callback;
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

    public void Button_Click(GameObject Btn)
    {
        if (CallBack != null)
        {
            CallBack(Btn.name);
            // The window is destroyed at once with no slide-out; without a callback, a click does
            // nothing.
            Destroy(gameObject);
        }
    }

    public void Close()
    {
        Windows.DOAnchorPosY(700, 0.3f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
}
