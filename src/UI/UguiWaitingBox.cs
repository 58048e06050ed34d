/*
 * Manages one waiting dialog loaded from the WaitingBoxCanvas resource and tracked in the static
 * WaitingBox. The static Show overloads create it on first use or reuse it. The instance ShowBox
 * overloads set the message, store the callbacks, and start a coroutine that waits for a WWW and
 * then hands it to WaitingComplete. They also start a timer coroutine if none is running. Once
 * TimeOut reaches TimeOutSpeed while WaitingComplete is still set, CloseBtn is shown. SelfClose
 * runs WaitingClose and destroys the box; Close destroys it without any callback.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
///     封装一个WaitingBox。 可以同时和携程进行交互。 
///     主要框架是  链接协程 得到的结果进行本地化操作。
///     
///     如 去网络上版本比较  弹出waitbox 等网络数据过了以后  通过 waitingbox 进行版本比较  得到结果。
///     
/// </summary>
public class UguiWaitingBox : MonoBehaviour
{
    /// <summary>
    ///     返回的造型
    /// </summary>
    public UnityEngine.Events.UnityAction<WWW> WaitingComplete;

    /// <summary>
    ///     关闭Box时候做的事情
    /// </summary>
    public UnityEngine.Events.UnityAction WaitingClose;

    /// <summary>
    /// The one box on screen, shared by all static calls; null means none exists and the next Show
    /// instantiates a new one.
    /// </summary>
    public static GameObject WaitingBox;
    /// <summary>
    ///     显示Error
    /// </summary>
    public Text Message;

    /// <summary>
    ///     关闭按钮
    /// </summary>
    public GameObject CloseBtn;
    /// <summary>
    ///     协程计时器. 如果超过了 一定时间  就激活关闭按钮
    /// </summary>
    public float TimeOut;
    /// <summary>
    ///     太长时间后激活
    /// </summary>
    public float TimeOutSpeed = 30f;


    /// <summary>
    ///     启动计时器
    /// </summary>
    private bool IsStartTimer;



    /// <summary>
    ///     显示一个等待框  一般用于等待异步动作
    /// </summary>
    /// <param name="message"></param>
    public void ShowBox(string message)
    {
        // Clearing WaitingComplete stops a WWW coroutine that is still pending from calling back.
        // It also stops a timer that is still running from revealing CloseBtn.
        WaitingComplete = null;
        Message.text = message;
    }

    /// <summary>
    ///     显示一个等待框  一般用于等待异步动作.  
    ///     并且在动作完成后  执行构造的动作
    /// </summary>
    /// <param name="message"></param>
    /// <param name="wwwObject"></param>
    public void ShowBox(string message,WWW wwwObject, UnityEngine.Events.UnityAction<WWW> _Complete)
    {
        Message.text = message;
        WaitingComplete = _Complete;
        StartCoroutine(IStartWWW(wwwObject));

        // IsStartTimer keeps a single ITimer running. A repeat call does not restart it and relies
        // on the static Show having reset TimeOut.
        if (!IsStartTimer)
        {
            StartCoroutine(ITimer());
        }
    }
    public void ShowBox(string message, WWW wwwObject, UnityEngine.Events.UnityAction<WWW> _Complete ,UnityEngine.Events.UnityAction _WaitingClose)
    {
        Message.text = message;
        WaitingComplete = _Complete;
        WaitingClose = _WaitingClose;
        StartCoroutine(IStartWWW(wwwObject));

        if (!IsStartTimer)
        {
            StartCoroutine(ITimer());
        }
    }


    IEnumerator IStartWWW(WWW NetworkObject)
    {
        // Resumes once the download has finished, whether or not it failed; the callback receives
        // the WWW and must check its error itself.
        yield return NetworkObject;
        if (WaitingComplete!=null)
        {
            WaitingComplete(NetworkObject);
        }
    }


    IEnumerator ITimer()
    {
        IsStartTimer = true;

        // Counts real frame time: with the default 30, at 60 fps the loop runs about 1800 frames.
        // TimeOut is not reset here, so a later timer exits at once unless Show has set it back to
        // 0.
        while (TimeOut < TimeOutSpeed)
        {
            TimeOut += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // A message-only box has WaitingComplete cleared, so a timer that ends then leaves
        // CloseBtn hidden.
        if (WaitingComplete != null)
        {
            CloseBtn.SetActive(true);
        }
        IsStartTimer = false;
    }


    /// <summary>
    ///      静态方法.  显示等待框
    /// </summary>
    /// <param name="message"></param>
    public static void Show(string message)
    {
        //如果没有创建
        if (WaitingBox == null)
        {
            var ob = (GameObject)Instantiate(Resources.Load("WaitingBoxCanvas"));
            ob.name = "WaitingBoxCanvas";
            ob.GetComponent<UguiWaitingBox>().ShowBox(message);
            WaitingBox = ob;
        }
        else
        {
            // Reusing the box without calling ShowBox leaves TimeOut and any running timer as they
            // are; only the callback and text change.
            WaitingBox.GetComponent<UguiWaitingBox>().WaitingComplete = null;
            WaitingBox.GetComponent<UguiWaitingBox>().Message.text = message;
        }
    }

    /// <summary>
    ///     静态方法. 显示等待框，完成后执行第二个方法
    /// </summary>
    /// <param name="message"></param>
    /// <param name="wwwObject"></param>
    public static void Show(string message, WWW wwwObject, UnityEngine.Events.UnityAction<WWW> Complete)
    {
        //如果没有创建
        if (WaitingBox == null)
        {
            var ob = (GameObject)Instantiate(Resources.Load("WaitingBoxCanvas"));
            ob.name = "WaitingBoxCanvas";
            ob.GetComponent<UguiWaitingBox>().ShowBox(message, wwwObject, Complete);
            WaitingBox = ob;
        }
        else
        {
            WaitingBox.GetComponent<UguiWaitingBox>().Message.text = message;
            // TimeOut is reset only while CloseBtn is hidden. Once the button has been revealed it
            // stays visible for later requests.
            if (WaitingBox.GetComponent<UguiWaitingBox>().CloseBtn.activeSelf == false)
            {
                WaitingBox.GetComponent<UguiWaitingBox>().TimeOut = 0;
            }

            WaitingBox.GetComponent<UguiWaitingBox>().ShowBox(message, wwwObject, Complete);
        }
    }
    /// <summary>
    ///     静态方法. 显示等待框，完成后执行第二个方法
    /// </summary>
    /// <param name="message"></param>
    /// <param name="wwwObject"></param>
    public static void Show(string message, WWW wwwObject, UnityEngine.Events.UnityAction<WWW> Complete, UnityEngine.Events.UnityAction WaitClose)
    {
        //如果没有创建
        if (WaitingBox == null)
        {
            var ob = (GameObject)Instantiate(Resources.Load("WaitingBoxCanvas"));
            ob.name = "WaitingBoxCanvas";
            ob.GetComponent<UguiWaitingBox>().ShowBox(message, wwwObject, Complete, WaitClose);
            WaitingBox = ob;
        }
        else
        {
            WaitingBox.GetComponent<UguiWaitingBox>().Message.text = message;
            if (WaitingBox.GetComponent<UguiWaitingBox>().CloseBtn.activeSelf == false)
            {
                WaitingBox.GetComponent<UguiWaitingBox>().TimeOut = 0;
            }

            WaitingBox.GetComponent<UguiWaitingBox>().ShowBox(message, wwwObject, Complete, WaitClose);
        }
    }

    public void SelfClose()
    {
        //执行关闭时的事情 
        if (WaitingClose!=null)
        {
            WaitingClose();
        }

        // Coroutines on the destroyed object stop with it, so a pending WWW will no longer reach
        // WaitingComplete.
        IsStartTimer = false;
        WaitingComplete = null;
        Destroy(WaitingBox);
        WaitingBox = null;
    }
    /// <summary>
    /// Unlike SelfClose, this does not run WaitingClose.
    /// </summary>
    public static void Close()
    {
        if (WaitingBox != null)
        {
            Destroy(WaitingBox);
            WaitingBox = null;
        }
    }


}
