/*
 * Captures the current scene for sharing, either as one full-screen screenshot handed to
 * ShareController, or as six cube-face renders plus a thumbnail taken by a temporary camera. In
 * the cube-face path, the JPEG bytes wait in fields while UpLoadFiles posts them. On the handled
 * replies, AddUserVR then writes them to a numbered local folder and appends an entry to
 * VRList.xml, and ClearMemory drops the bytes. Shader_Click picks the path, and IsVRImage, set
 * before the panoramic capture, decides whether a successful upload is shared as a link or shown
 * as a QR code inside a new screenshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

public class DIYShare : MonoBehaviour
{

    public GameObject UIWindow;
    public RawImage QRImage;

    /// <summary>
    /// The seven JPEG byte arrays hold one capture from GetPanoramicImages until ClearMemory nulls
    /// them, so AddUserVR, which writes them to disk, has to run before ClearMemory.
    /// </summary>
    private byte[] Front;
    private byte[] Back;
    private byte[] Up;
    private byte[] Down;
    private byte[] Left;
    private byte[] Right;
    private byte[] SceneCut;

    /// <summary>
    /// Set only by the two panoramic menu choices and read only in the upload callback after a "1"
    /// reply.
    /// </summary>
    private bool IsVRImage;

    //高清分享按钮事件
    public void Shader_Click()
    {
        // A plain screenshot is taken when the scene is not panoramic or the orbit camera rotates
        // Outside; the three-way menu appears only otherwise.
        if (!ModeStaticClass.ModeClass.IsPanoramic || ModeStaticClass.ModeClass.CameraOrbitController.RotationType == CameraRotationType.Outside)
        {
            StartCoroutine("GetImage");
        }
        else
        {
            // A selection name other than the three listed starts nothing.
            PhoneShare.Show(delegate(string SelectName)
            {
                switch (SelectName)
                {
                    case "ImageShare":
                        StartCoroutine("GetImage");
                        break;
                    case "VRShare":
                        IsVRImage = false;
                        StartCoroutine("GetPanoramicImages");
                        break;
                    case "ImageVRShare":
                        IsVRImage = true;
                        StartCoroutine("GetPanoramicImages");
                        break;
                }
            });
        }
    }

    //普通截图
    private IEnumerator GetImage()
    {
        // The window and, if it was visible, the location marker are hidden so they stay out of
        // the captured frame; both are restored after the read.
        UIWindow.SetActive(false);
        bool LocationShow = false;
        if (ModeStaticClass.ModeClass.LocationObject != null)
            LocationShow = ModeStaticClass.ModeClass.LocationObject.activeSelf;
        if (LocationShow)
            ModeStaticClass.ModeClass.LocationObject.SetActive(false);

        // ReadPixels copies from the frame being drawn, which is complete only at end of frame.
        yield return new WaitForEndOfFrame();

        //截图
        int Texturewidth = Screen.width;
        int Textureheight = Screen.height;
        Texture2D t = new Texture2D(Texturewidth, Textureheight, TextureFormat.RGB24, false);
        // Copies the whole screen, for example 1920x1080, into a texture of the same size; RGB24
        // drops alpha.
        t.ReadPixels(new Rect(0, 0, Texturewidth, Textureheight), 0, 0, false);

        //保存截图
        string ImagePath = GlobalClass.GetUser_FilePath() + "/SceneImage.jpg";
        File.WriteAllBytes(ImagePath, t.EncodeToJPG(90));
        Destroy(t);

        if (LocationShow)
            ModeStaticClass.ModeClass.LocationObject.SetActive(true);
        UIWindow.SetActive(true);
        // The QR image is hidden only after the read, so whatever state it had during the capture
        // is what the saved screenshot shows.
        QRImage.gameObject.SetActive(false);

        ShareController.CreatShare(ImagePath);
    }

    //全景截图
    private IEnumerator GetPanoramicImages()
    {
        UguiWaitingBox.Show("处理中...");

        //创建一个摄像头
        GameObject PanoramicCamera = Instantiate(Resources.Load("Share/PanoramicCamera")) as GameObject;
        //设置位置
        PanoramicCamera.transform.position = ModeStaticClass.ModeClass.CameraOrbitController.transform.position;
        PanoramicCamera.transform.localScale = Vector3.one;
        //创建渲染目标
        RenderTexture RT = new RenderTexture(1024, 1024, 24, RenderTextureFormat.ARGB32);
        PanoramicCamera.GetComponent<Camera>().targetTexture = RT;
        //设置摄像头的朝向，朝向与原摄像机保存一致
        PanoramicCamera.transform.localRotation = ModeStaticClass.ModeClass.CameraOrbitController.transform.rotation;
        //获取截图
        yield return new WaitForEndOfFrame();
        // This first read keeps the orbit camera's orientation and is scaled to 400x400 as the
        // scene thumbnail. Each yield before a read lets the camera render its new orientation
        // into RT.
        SceneCut = GetRTPixels(RT, 400, 400).EncodeToJPG();

        //设置摄像头的朝向
        PanoramicCamera.transform.localRotation = Quaternion.Euler(0, 180, 0);
        //获取截图
        yield return new WaitForEndOfFrame();
        Front = GetRTPixels(RT).EncodeToJPG();

        //设置摄像头的朝向
        PanoramicCamera.transform.localRotation = Quaternion.Euler(0, 0, 0);
        //获取截图
        yield return new WaitForEndOfFrame();
        Back = GetRTPixels(RT).EncodeToJPG();

        //设置摄像头的朝向
        PanoramicCamera.transform.localRotation = Quaternion.Euler(0, -90, 0);
        //获取截图
        yield return new WaitForEndOfFrame();
        Left = GetRTPixels(RT).EncodeToJPG();

        //设置摄像头的朝向
        PanoramicCamera.transform.localRotation = Quaternion.Euler(0, 90, 0);
        //获取截图
        yield return new WaitForEndOfFrame();
        Right = GetRTPixels(RT).EncodeToJPG();

        //设置摄像头的朝向
        PanoramicCamera.transform.localRotation = Quaternion.Euler(-90, 180, 0);
        //获取截图
        yield return new WaitForEndOfFrame();
        Up = GetRTPixels(RT).EncodeToJPG();

        //设置摄像头的朝向
        PanoramicCamera.transform.localRotation = Quaternion.Euler(90, 180, 0);
        //获取截图
        yield return new WaitForEndOfFrame();
        Down = GetRTPixels(RT).EncodeToJPG();

        //销毁摄像头
        Destroy(PanoramicCamera);
        //销毁渲染目标
        Destroy(RT);
        //上传图片
        UpLoadFiles();
    }

    //上传文件
    private void UpLoadFiles()
    {
        // The same string goes into the form and, through AddUserVR, into paving.xml; a retry
        // calls this method again and rebuilds it.
        string PavingString = PlanController.UserPlan.CreatPavingString();

        WWWForm form = new WWWForm();
        form.AddField("a", "uploadvr");
        form.AddField("userid", UserDataHelper.User_Name);
        form.AddBinaryData("up", Up);
        form.AddBinaryData("down", Down);
        //调换左右是为了适应unity
        form.AddBinaryData("left", Right);
        form.AddBinaryData("right", Left);
        form.AddBinaryData("front", Front);
        form.AddBinaryData("back", Back);
        form.AddField("brandid", UserDataHelper.Brand);
        // Role "5" omits the paving field from the upload, but paving.xml is still written
        // locally.
        if (UserDataHelper.Role != "5")
            form.AddField("paving", PavingString);
        form.AddField("scenenumber", GlobalClass.OpenSceneName);

        WWW www = new WWW(GlobalClass.NetworkApi, form);
        // The reply is text split on '*', with a status code in the first field. For example, "1*"
        // followed by a URL shares that URL, and "-1*" followed by a message shows the message.
        // Any other code saves nothing and leaves the byte fields set.
        UguiWaitingBox.Show("上传中...", www, delegate(WWW WWWResult)
        {
            Debug.Log(WWWResult.text);
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                string[] infoList = WWWResult.text.Split('*');
                switch (infoList[0])
                {
                    case "-1":
                        AddUserVR(string.Empty, PavingString);
                        ClearMemory();
                        UguiMessageBox.Show("提示", infoList[1] + "\n文件已保存在本地，请前往\"我的VR\"查看");
                        break;
                    case "1":
                        // The returned ShareLogo.jpg path serves as the share image.
                        string CutImagePath = AddUserVR(infoList[1], PavingString);
                        ClearMemory();
                        if (!IsVRImage)
                            ShareController.CreatShare(infoList[1], CutImagePath, GlobalClass.OpenSceneName);
                        else
                        {
                            // The QR code encodes the uploaded URL, and GetImage then screenshots
                            // the screen with it shown.
                            QRImage.texture = QRTool.CreatQRTextureForString(infoList[1], false);
                            QRImage.gameObject.SetActive(true);
                            StartCoroutine("GetImage");
                        }
                        UguiNoticeBox.Show("文件已保存在本地，请前往\"我的VR\"查看");
                        break;
                }
            }
            else
            {
                // Ok resends the same byte fields, which are still set because ClearMemory has not
                // run. Cancel saves locally with an empty URL.
                UguiMessageBox.Show("提示", "服务器连接失败，是否重试？", UguiMessageButtonStyle.OkAndCanel, delegate(UguiMessageButton Ubtn)
                {
                    if (Ubtn == UguiMessageButton.Ok)
                    {
                        UpLoadFiles();
                    }
                    else
                    {
                        AddUserVR(string.Empty, PavingString);
                        ClearMemory();
                        UguiNoticeBox.Show("文件已保存在本地，请前往\"我的VR\"查看");
                    }

                });
            }
        });

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Reads the whole render texture at its own size. The active target is set only around
    /// ReadPixels and reset to null afterwards. The aniso and trilinear settings affect sampling,
    /// not the encoded bytes.
    /// </summary>
    private Texture2D GetRTPixels(RenderTexture rt)
    {
        RenderTexture.active = rt;
        Texture2D temp = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
        temp.ReadPixels(new Rect(0, 0, temp.width, temp.height), 0, 0, false);
        RenderTexture.active = null;

        temp.anisoLevel = 16;
        temp.filterMode = FilterMode.Trilinear;

        temp.Apply();
        return temp;
    }

    /// <summary>
    /// Same read, then scaled by ImageTool to width x height; for example, the 1024x1024 thumbnail
    /// read becomes 400x400.
    /// </summary>
    private Texture2D GetRTPixels(RenderTexture rt, int width, int height)
    {
        RenderTexture.active = rt;
        Texture2D temp = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
        temp.ReadPixels(new Rect(0, 0, temp.width, temp.height), 0, 0, false);
        RenderTexture.active = null;

        temp.anisoLevel = 16;
        temp.filterMode = FilterMode.Trilinear;

        temp.Apply();
        return ImageTool.ZoomTextureByTexture(temp, width, height, false, false);
    }

    //清除内存
    private void ClearMemory()
    {
        Front = null;
        Back = null;
        Up = null;
        Down = null;
        Left = null;
        Right = null;
        SceneCut = null;
    }

    /// <summary>
    /// Each call writes to a folder named after the current vrindex: the first capture goes to "0"
    /// and leaves the counter at 1. It returns the path of the 200x200 ShareLogo.jpg.
    /// </summary>
    private string AddUserVR(string Url, string PavingString)
    {
        string ListFilePath = GlobalClass.GetUser_VRPath() + "/VRList.xml";
        if (!File.Exists(ListFilePath))
        {
            // On first use, the list is created with the counter at 0 and no entries.
            string Content = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><note><index vrindex='0'/></note>";
            File.WriteAllText(ListFilePath, Content);
        }

        XmlDocument doc = new XmlDocument();
        doc.Load(ListFilePath);

        XmlNode root = doc.SelectSingleNode("note");
        XmlNode PlanXMLIndex = doc.SelectSingleNode("note/index");
        // int.Parse throws if the attribute is not an integer.
        int PlanInIndex = int.Parse(PlanXMLIndex.Attributes["vrindex"].Value);

        //创建VR文件
        string DirectoryPath = GlobalClass.GetUser_VRPath() + "/" + PlanInIndex;
        Directory.CreateDirectory(DirectoryPath);
        File.WriteAllBytes(DirectoryPath + "/Front.jpg", Front);
        File.WriteAllBytes(DirectoryPath + "/Back.jpg", Back);
        File.WriteAllBytes(DirectoryPath + "/Up.jpg", Up);
        File.WriteAllBytes(DirectoryPath + "/Down.jpg", Down);
        File.WriteAllBytes(DirectoryPath + "/Left.jpg", Left);
        File.WriteAllBytes(DirectoryPath + "/Right.jpg", Right);
        File.WriteAllBytes(DirectoryPath + "/Image.jpg", SceneCut);

        //保存铺贴数据
        File.WriteAllBytes(DirectoryPath + "/paving.xml", Encoding.UTF8.GetBytes(PavingString));


        // The 1x1 size is replaced by LoadImage with the decoded thumbnail size (400x400), which
        // is then shrunk to 200x200 at quality 100.
        Texture2D CutImageTex = new Texture2D(1, 1, TextureFormat.RGB24, false);
        CutImageTex.LoadImage(SceneCut);
        File.WriteAllBytes(DirectoryPath + "/ShareLogo.jpg", ImageTool.ZoomTextureByTexture(CutImageTex, 200, 200, false, false).EncodeToJPG(100));

        XmlElement xel = doc.CreateElement("VR");
        xel.SetAttribute("id", PlanInIndex.ToString());
        xel.SetAttribute("title", GlobalClass.OpenSceneName);
        xel.SetAttribute("url", Url);
        xel.SetAttribute("time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

        // The counter reaches disk only at doc.Save. If a write fails before then, the counter is
        // unchanged and the next call reuses the same folder number.
        PlanInIndex++;
        PlanXMLIndex.Attributes["vrindex"].Value = PlanInIndex.ToString();

        root.AppendChild(xel);
        doc.Save(ListFilePath);
        return DirectoryPath + "/ShareLogo.jpg";
    }
}
