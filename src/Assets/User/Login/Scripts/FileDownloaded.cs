/*
 * Syncs local resource files with a server list, then enters the next scene. ITestingFiles fetches
 * the list XML and compares each entry's title and version against the local zips.xml record and
 * the file on disk. It downloads every entry that differs or is missing, updates the record,
 * stores scene data in the database and loads NextScene. Init points to the most recently awakened
 * instance and is cleared only by that instance. IsDown is true from the start of a check until it
 * fails or finishes, which is what GetDownState reports.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine.SceneManagement;

/// <summary>
///     资源下载: 登录后对照服务器的文件列表, 下载缺少或更新过的文件, 然后进入配砖场景
/// </summary>
public class FileDownloaded : MonoBehaviour
{
    public enum AppPlatform
    {
        Ios,
        Android,
        Windows
    }

    public static FileDownloaded Init;

    public AppPlatform Platform = AppPlatform.Android;

    /// <summary>
    ///     下载完成后打开的场景
    /// </summary>
    public string NextScene = "PeiZhuan";

    private bool IsDown;

    void Awake()
    {
        Init = this;
    }

    void OnDestroy()
    {
        if (Init == this)
        {
            Init = null;
        }
    }

    public string GetPlatform()
    {
        // Gives the lowercase enum name, so Android becomes "android".
        return Platform.ToString().ToLower();
    }

    /// <summary>
    ///     是否正在下载
    /// </summary>
    public bool GetDownState()
    {
        return IsDown;
    }

    /// <summary>
    ///     检测文件, ListUrl 是登录时服务器给的文件列表地址
    /// </summary>
    public void TestingFiles(string ListUrl)
    {
        StartCoroutine(ITestingFiles(ListUrl));
    }

    IEnumerator ITestingFiles(string ListUrl)
    {
        IsDown = true;
        WWW ListResult = new WWW(ListUrl);
        yield return ListResult;
        XmlDocument ServerList = new XmlDocument();
        try
        {
            // A list response counts as a failure when it has an error or its text starts with
            // "-1". The logged message is the WWW error when present, otherwise the server text.
            if (!string.IsNullOrEmpty(ListResult.error) || ListResult.text.StartsWith("-1"))
            {
                throw new System.Exception(ListResult.error != null ? ListResult.error : ListResult.text);
            }
            ServerList.LoadXml(ListResult.text);
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message);
            DownFailed("获取资源列表失败，请重试");
            yield break;
        }

        #region 对照本地记录
        string ZipsPath = GlobalClass.GetBrand_FilePath() + "/zips.xml";
        XmlDocument Zips = new XmlDocument();
        if (File.Exists(ZipsPath))
        {
            Zips.Load(ZipsPath);
        }
        else
        {
            Zips.LoadXml("<note></note>");
        }
        // Indexes local records by title. If zips.xml repeats a title, the later element wins.
        Dictionary<string, XmlElement> LocalFiles = new Dictionary<string, XmlElement>();
        foreach (XmlElement node in Zips.SelectSingleNode("note").ChildNodes)
        {
            LocalFiles[node.GetAttribute("title")] = node;
        }
        List<XmlElement> DownList = new List<XmlElement>();
        foreach (XmlElement node in ServerList.SelectSingleNode("note").ChildNodes)
        {
            string title = node.GetAttribute("title");
            // A file is queued when it has no local record, its recorded version differs from the
            // server's, or the file is missing on disk. For example, a file whose recorded version
            // matches the server but which was deleted is still downloaded again.
            if (!LocalFiles.ContainsKey(title) || LocalFiles[title].GetAttribute("version") != node.GetAttribute("version")
                || !File.Exists(GlobalClass.GetApp_FilePath() + "/" + title))
            {
                DownList.Add(node);
            }
        }
        #endregion

        #region 下载
        // When nothing needs downloading, the login window stays visible and the loop below does
        // not run.
        UguiWaitingBox.Close();
        if (DownList.Count > 0)
        {
            LoginController.Init.LoginWindows.SetActive(false);
            LoginController.Init.DownLoadWindows.SetActive(true);
            LoginController.Init.DownLoadProgress.Value = 0;
        }
        for (int i = 0; i < DownList.Count; i++)
        {
            string title = DownList[i].GetAttribute("title");
            WWW FileResult = new WWW(DownList[i].GetAttribute("url"));
            yield return FileResult;
            if (!string.IsNullOrEmpty(FileResult.error))
            {
                Debug.Log(title + ":" + FileResult.error);
                // The record is saved before giving up, so files already written in this run keep
                // their new versions and are not fetched again on the next check.
                Zips.Save(ZipsPath);
                DownFailed("文件下载失败，请重试");
                yield break;
            }
            string FilePath = GlobalClass.GetApp_FilePath() + "/" + title;
            // The folder of the target path goes to GlobalClass.GetPath before writing, because a
            // title can contain subfolders.
            GlobalClass.GetPath(Path.GetDirectoryName(FilePath));
            File.WriteAllBytes(FilePath, FileResult.bytes);
            XmlElement node;
            if (!LocalFiles.TryGetValue(title, out node))
            {
                // A new title gets a new element under note. It is also added to LocalFiles, so a
                // repeated title in the server list reuses that element.
                node = Zips.CreateElement("xml");
                node.SetAttribute("title", title);
                Zips.SelectSingleNode("note").AppendChild(node);
                LocalFiles[title] = node;
            }
            node.SetAttribute("version", DownList[i].GetAttribute("version"));
            // Progress counts finished files: after the second of four downloads it is 0.5.
            LoginController.Init.DownLoadProgress.Value = (i + 1f) / DownList.Count;
        }
        Zips.Save(ZipsPath);
        #endregion

        //场景数据写入数据库
        XmlDocument SceneXml = new XmlDocument();
        // Reached only when every queued download succeeded. The scene list in scene.xml is stored
        // in the database before the login scene is left.
        SceneXml.Load(GlobalClass.GetXml_Path() + "/scene.xml");
        DataHelper.SaveScenes(SceneXml.SelectSingleNode("note").ChildNodes);
        IsDown = false;
        SceneManager.LoadScene(NextScene);
    }

    /// <summary>
    /// Clears the running flag and takes the user from the download window back to the login window
    /// with the given message.
    /// </summary>
    void DownFailed(string Message)
    {
        IsDown = false;
        UguiWaitingBox.Close();
        LoginController.Init.DownLoadWindows.SetActive(false);
        LoginController.Init.LoginWindows.SetActive(true);
        UguiMessageBox.Show("提示", Message);
    }
}
