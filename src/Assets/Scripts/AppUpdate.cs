/*
 * Checks the server for a newer app version and offers its download link in a message box. Start
 * launches IGetServerVersion, which posts a request, reads version, link, content and force from
 * the XML reply, and compares the version with GlobalClass.AppVersion through NeedUpdate. When an
 * update exists, ShowUpdateText runs at once if the screen is free; otherwise IWaitingMessage
 * polls until it is. IsStart and PauseTime let OnApplicationPause repeat the check after a long
 * pause.
 */
using System;
using System.Collections;
using System.Xml;
using UnityEngine;
using DG.Tweening;


//升级类
public class AppUpdate : MonoBehaviour 
{
    public static AppUpdate Init;

    private string Url = string.Empty;
    private string serverVersion = string.Empty;
    private string updateText = string.Empty;

    private bool IsStart;
    private DateTime PauseTime;

    private bool Mandatory = false;

    void Awake()
    {
        // Only the first instance claims Init and survives scene loads; a later instance leaves
        // Init pointing at the first.
        if (Init == null)
        {
            Init = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
        StartCoroutine(IGetServerVersion()); 
    }

    /*
    * 获取服务器版本
    */ 
    IEnumerator IGetServerVersion()
    {
        yield return null;

        WWWForm message = new WWWForm();
        message.AddField("a", "version_ncheck");
        message.AddField("type",GetAppPlatform());

        WWW NetworkObject = new WWW(GlobalClass.NetworkApi, message);
        yield return NetworkObject;
    
        bool IsMessage = false;
        if (string.IsNullOrEmpty(NetworkObject.error))
        {
			Debug.Log(NetworkObject.text);
            try
            {
                // Any exception from here on lands in the empty catch, so no dialog is shown and
                // IsStart is still set. Causes include a missing note/xml node, a missing version
                // or link attribute, or a non-numeric version part parsed in NeedUpdate.
                XmlDocument XDT = new XmlDocument();
                XDT.LoadXml(NetworkObject.text);
                XmlNode node = XDT.SelectSingleNode("note/xml");
                serverVersion = node.Attributes["version"].Value;
                Url = node.Attributes["link"].Value;
                updateText = node.Attributes["content"] != null ? node.Attributes["content"].Value : string.Empty;
                // content is optional and defaults to empty. A missing force attribute counts as
                // mandatory, and a present one is mandatory only when it is 1.
                Mandatory = node.Attributes["force"] != null ? node.Attributes["force"].Value == "1" : true;

                if (NeedUpdate(serverVersion))
                {
                    // The dialog shows now only if no waiting box or message box is up and either
                    // no FileDownloaded instance exists or its GetDownState returns false.
                    if (UguiWaitingBox.WaitingBox == null && !UguiMessageBox.IsShow)
                    {
                        if (FileDownloaded.Init == null)
                        {
                            IsMessage = true;
                            ShowUpdateText();
                        }
                        else if (!FileDownloaded.Init.GetDownState())
                        {
                            IsMessage = true;
                            ShowUpdateText();
                        }
                    }

                    if(!IsMessage)
                    {
                        StartCoroutine(IWaitingMessage());
                    }
                }
            }
            catch (Exception)
            { 
            }
        }
        // Set after the first check ends, whether it succeeded or not; OnApplicationPause ignores
        // pauses until then.
        IsStart = true;
    }

    /*
    * 等待消息
    */ 
    IEnumerator IWaitingMessage()
    {
        bool Message = false;
        // Checks every two seconds, starting after a two-second delay. It requires that no
        // FileDownloaded instance exists at all, and it loops until the dialog has been shown.
        yield return new WaitForSeconds(2);
        while (!Message)
        {
            if (UguiWaitingBox.WaitingBox == null && !UguiMessageBox.IsShow && FileDownloaded.Init == null)
            {
                Message = true;
                ShowUpdateText();
            }
            Debug.Log("WaitingMessage");
            yield return new WaitForSeconds(2);
        }
    }

    /*
    * 展示升级信息
    */ 
    void ShowUpdateText()
    {
        // Choosing Ok opens Url and quits the app in both styles; any other button does nothing
        // here.
        if(Mandatory)
        {
            UguiMessageBox.Show("提示", "检测到可用的版本更新，请更新\n<color=red>最新版本：" + serverVersion + "\n" + updateText + "</color>", new string[] { "更新", "暂不更新" }, UguiMessageButtonStyle.Ok, (Ubtn => 
            {
                if (Ubtn == UguiMessageButton.Ok)
                {
                    Application.OpenURL(Url);
                    Application.Quit();
                } 
            }));
        }
        else
        {
            UguiMessageBox.Show("提示", "检测到可用的版本更新，请更新\n<color=red>最新版本：" + serverVersion + "\n" + updateText + "</color>", new string[] { "更新", "暂不更新" }, UguiMessageButtonStyle.OkAndCanel, (Ubtn => 
            {
                if (Ubtn == UguiMessageButton.Ok)
                {
                    Application.OpenURL(Url);
                    Application.Quit();
                } 
            })); 
        }
    }

    /*
    * 获取操作系统平台
    */ 
    string GetAppPlatform()
    {
        return "android";
    }

    /*
    * 判断是否更新
    */ 
    bool NeedUpdate(string ServerVersion)
    {
        // Compares dotted versions part by part as integers and stops at the first difference.
        // With local 6.1.6: server 6.2.0 gives 1 < 2 at the second part, so true; server 6.1 runs
        // out of parts at i = 2, so false.
        string[] ServerArg = ServerVersion.Split('.');
        string[] LocalArg = GlobalClass.AppVersion.Split('.');
        int i;
        for (i = 0; i < LocalArg.Length; i++)
        {
            if (i > ServerArg.Length - 1)
            { 
                return false;
            }

            if (int.Parse(LocalArg[i]) < int.Parse(ServerArg[i]))
            { 
                return true;
            }

            if (int.Parse(LocalArg[i]) > int.Parse(ServerArg[i]))
            { 
                return false;
            }
        }

        if (i < ServerArg.Length && !string.IsNullOrEmpty(ServerArg[ServerArg.Length - 1]))
        {
            return true;
        }
        return false;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        Debug.Log("OnapplicationPause:" + pauseStatus.ToString() + ":" + IsStart);
        if (IsStart)
        {
           
            Debug.Log("OnapplicationPause:" + pauseStatus.ToString());
            if (!pauseStatus)
            { 
                // Rechecks on resume when the last pause began over an hour ago; PauseTime still
                // at DateTime.MinValue also passes.
                if (DateTime.Now.AddHours(-1) > PauseTime)
                {
                    StartCoroutine(IGetServerVersion()); 
                }
            }
            else
            {
                PauseTime = DateTime.Now;
            }
        }
    }
}
