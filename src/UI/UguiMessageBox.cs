/*
 * Each Show call instantiates a fresh MessageBoxCanvas from Resources and fills in its texts. The
 * cancel button is shown only for OkAndCanel. The box's object is recorded in the static Boxes
 * list that IsShow reads. A button click removes the box from the list and destroys it, then
 * invokes the stored callback with Ok or Canel.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
///     消息框按钮样式
/// </summary>
public enum UguiMessageButtonStyle
{
    Ok,
    OkAndCanel
}

/// <summary>
///     按下的按钮. 确定按钮在各处有不同的写法, 都是同一个值
/// </summary>
public enum UguiMessageButton
{
    Ok = 0,
    /// <summary>
    /// All the aliases share the value 0, so comparing with any of them matches the same OK press.
    /// </summary>
    OK = Ok,
    Ok_Btn = Ok,
    Yes = Ok,
    btnOk = Ok,
    Left = Ok,
    Canel = 1
}

/// <summary>
///     封装一个模态消息框, 和 UguiWaitingBox 同一类.
///     每个按钮都会回调, 并带上按下的按钮.
/// </summary>
public class UguiMessageBox : MonoBehaviour
{
    public delegate void MessageBoxButtonEventArgs(UguiMessageButton Button);

    public Text Title;
    public Text Message;
    public Button OkBtn;
    public Button CanelBtn;

    private MessageBoxButtonEventArgs CallBack;

    /// <summary>
    ///     打开着的消息框
    /// </summary>
    private static List<GameObject> Boxes = new List<GameObject>();

    /// <summary>
    ///     是否有消息框在显示
    /// </summary>
    public static bool IsShow
    {
        get
        {
            // Objects destroyed elsewhere compare equal to null through Unity's overloaded
            // equality, so they are pruned before counting.
            Boxes.RemoveAll(b => b == null);
            return Boxes.Count > 0;
        }
    }

    #region 显示
    public static void Show(string title, string message)
    {
        Show(title, message, null, UguiMessageButtonStyle.Ok, null);
    }

    public static void Show(string title, string message, UguiMessageButtonStyle style)
    {
        Show(title, message, null, style, null);
    }

    public static void Show(string title, string message, UguiMessageButtonStyle style, MessageBoxButtonEventArgs callback)
    {
        Show(title, message, null, style, callback);
    }

    /// <summary>
    ///     显示消息框, ButtonTexts 是按钮上的文字(确定, 取消)
    /// </summary>
    public static void Show(string title, string message, string[] ButtonTexts, UguiMessageButtonStyle style, MessageBoxButtonEventArgs callback)
    {
        var ob = (GameObject)Instantiate(Resources.Load("MessageBoxCanvas"));
        ob.name = "MessageBoxCanvas";
        var box = ob.GetComponent<UguiMessageBox>();
        box.Title.text = title;
        box.Message.text = message;
        box.CallBack = callback;
        box.CanelBtn.gameObject.SetActive(style == UguiMessageButtonStyle.OkAndCanel);
        if (ButtonTexts != null)
        {
            // A one-entry ButtonTexts relabels only the OK button; the cancel label keeps its
            // prefab text.
            box.OkBtn.transform.Find("Text").GetComponent<Text>().text = ButtonTexts[0];
            if (ButtonTexts.Length > 1)
            {
                box.CanelBtn.transform.Find("Text").GetComponent<Text>().text = ButtonTexts[1];
            }
        }
        Boxes.Add(ob);
    }
    #endregion

    #region 按钮
    public void Ok_Click()
    {
        Close(UguiMessageButton.Ok);
    }

    public void Canel_Click()
    {
        Close(UguiMessageButton.Canel);
    }

    void Close(UguiMessageButton Btn)
    {
        // The box leaves Boxes before the callback runs, so it no longer counts in IsShow there.
        // Destroy is deferred to the end of the frame, so the callback still runs on this
        // component.
        Boxes.Remove(gameObject);
        Destroy(gameObject);
        if (CallBack != null)
        {
            CallBack(Btn);
        }
    }
    #endregion
}
