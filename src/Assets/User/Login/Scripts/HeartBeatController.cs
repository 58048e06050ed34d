/*
 * Keeps one instance alive across scenes. Once StartHeartBeat is called, it posts the user name
 * and login device ID to the server every HeartBeatTime seconds. A reply starting with "-1" stops
 * the timer, shows the text after the first '*', and loads the login scene. A network error leaves
 * the timer running, so the next beat retries.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
///     心跳: 免费用户登录后定时告诉服务器还在线, 账号在别的设备登录时退回登录界面
/// </summary>
public class HeartBeatController : MonoBehaviour
{
    public static HeartBeatController Init;

    /// <summary>
    ///     登录时服务器返回的设备ID
    /// </summary>
    public static string LoginDeviceId = string.Empty;

    /// <summary>
    ///     心跳间隔(秒)
    /// </summary>
    public float HeartBeatTime = 60f;

    /// <summary>
    ///     登录场景名
    /// </summary>
    public string LoginScene = "Login";

    void Awake()
    {
        // The first instance survives scene loads; any later copy destroys itself, so Init stays
        // the original.
        if (Init == null)
        {
            Init = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void StartHeartBeat()
    {
        // Cancelling first stops repeated calls from stacking timers. The first beat comes one
        // full interval after the call.
        CancelInvoke("HeartBeat");
        InvokeRepeating("HeartBeat", HeartBeatTime, HeartBeatTime);
    }

    void HeartBeat()
    {
        WWWForm form = new WWWForm();
        form.AddField("a", "heartbeat");
        form.AddField("name", UserDataHelper.User_Name);
        form.AddField("deviceid", LoginDeviceId);
        StartCoroutine(IHeartBeat(new WWW(GlobalClass.NetworkApi, form)));
    }

    System.Collections.IEnumerator IHeartBeat(WWW Result)
    {
        yield return Result;
        //网络错误时下次再试
        if (string.IsNullOrEmpty(Result.error) && Result.text.StartsWith("-1"))
        {
            CancelInvoke("HeartBeat");
            UguiMessageBox.Show("提示", Result.text.Split('*')[1], UguiMessageButtonStyle.Ok, delegate (UguiMessageButton Btn)
            {
                SceneManager.LoadScene(LoginScene);
            });
        }
    }
}
