/*
 * Runs the login scene: registration through role choice, the user agreement and a register form,
 * password change by old password or by phone code, and online login with an offline fallback.
 * Awake records the first instance in Init, turns off Unity logging, applies the BackGround skybox
 * images when all six exist, and caches the device id. Start shows only the login window and
 * refills remembered credentials. An online login posts to GlobalClass.NetworkApi; a "1" reply
 * fetches scene usage counts, and that callback, whether the request succeeds or fails, runs
 * LoginComplete on the '*'-separated reply stored in LoginResults. If the login request itself
 * fails, LoginCallBack checks the locally stored record instead and may load the PeiZhuan scene.
 * Server replies are split on '*' with a status in field 0: "1" means success and "-1" carries a
 * message in field 1.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System;
using System.Threading;
using System.Xml;
using System.Data;
using UnityEngine.EventSystems;
using Mono.Data.Sqlite;
using UnityEngine.Events;
public class LoginController : MonoBehaviour
{
    public GameObject LoginWindows;//登录窗口
    public GameObject SelectRoleWindows;//选择角色窗口
    public GameObject UserAgreementWindows;//用户协议
    public GameObject RegistWindows;//用户注册窗口
    public GameObject FreeRegistWindows;//免费注册窗口
    public GameObject DownLoadWindows;//下载窗口
    public GameObject ChangePasswordWindows;//修改密码窗口
    public ImageSlider DownLoadProgress;
    /// <summary>
    /// Holds the latest login, registration or password-change request; each of those submits
    /// overwrites it, while the agreement and scene-usage requests use locals.
    /// </summary>
    private WWW NetworkObject;//网络通信对象
    /// <summary>
    /// Seconds left in the verification-code countdown. IVerificationCodeTimer sets it to 60 and
    /// lowers it once per second; it is a field, so every running countdown shares it.
    /// </summary>
    private int WaitVerificationCodeTime;//验证码等待时间
    private bool IsDownStart;//开始文件下载
    private int DownMaxProgress;//下载最大进度
    private int DownProgress;//当前下载进度
    private Thread DownThread;//下载线程
    public bool EnableTouch;
    public GameObject MainCamera;
    public Transform SkyBox;//天空盒
     public GameObject VRButton;

    /// <summary>
    /// Static handle to the first instance whose Awake runs; later instances leave it unchanged.
    /// </summary>
    public static LoginController Init;
    /// <summary>
    /// The six face names FileExists requires under BackGround. Awake then loads files named after
    /// the SkyBox children, so those child names must match these files.
    /// </summary>
    private string[] SkyImages = new string[] { "Front", "Back", "Left", "Right", "Up", "Down" };

    void Awake()
    {
        if (Init == null)
        {
            Init = this;
        }
        // Turns off Unity's default logger, so the Debug.Log in LoginCallBack prints nothing.
        Debug.logger.logEnabled = false;
        VRButton.SetActive(GlobalClass.IsEnableVR());
        // The skybox is replaced only when all six files exist, so a partial set leaves the
        // scene's built-in material untouched.
        if (FileExists() && SkyBox != null)
        {
            for (int i = 0; i < SkyBox.childCount; i++)
            {
                // Starts as a 0x0 texture; LoadImage resizes it to the decoded JPEG.
                Texture2D texture = new Texture2D(0, 0, TextureFormat.RGB24, false);
                texture.LoadImage(System.IO.File.ReadAllBytes(GlobalClass.GetApp_FilePath() + "/BackGround/" + SkyBox.GetChild(i).name + ".jpg"));
                // Clamp stops each face from sampling its opposite edge, which would show seams
                // where cube faces meet.
                texture.wrapMode = TextureWrapMode.Clamp;
                SkyBox.GetChild(i).GetComponent<MeshRenderer>().material.mainTexture = texture;
            }
        }
        // DeviceId is static and survives scene reloads, so it is fetched once per run;
        // SubmitLogin sends its MD5.
        if (DeviceId == string.Empty)
        {
            DeviceId = GlobalClass.GetDeviceId();
        }


    }

    /// <summary>
    /// Returns false at the first missing face file and true only when all six names in SkyImages
    /// exist.
    /// </summary>
    bool FileExists()
    {
        bool Exist = true;
        for (int i = 0; i < SkyImages.Length; i++)
        {
            if (!System.IO.File.Exists(GlobalClass.GetApp_FilePath() + "/BackGround/" + SkyImages[i] + ".jpg"))
            {
                Exist = false;
                break;
            }

        }
        return Exist;
    }

    void Start()
    {
        // The scene databases are created before any login, so both the online and offline paths
        // can read and write local records.
        DataHelper.CreateAllSceneDataBase();
        LoginWindows.SetActive(true);
        RegistWindows.SetActive(false);
        FreeRegistWindows.SetActive(false);
        DownLoadWindows.SetActive(false);
        ChangePasswordWindows.SetActive(false);
        UserAgreementWindows.SetActive(false);
        SelectRoleWindows.SetActive(false);
        // Fills the login form from the stored record, or unticks RememberPwd when nothing is
        // stored.
        SetRecordUser();//设置上次登录的账号

    }



    #region 启动程序
    public static string FilePath = string.Empty;
    /// <summary>
    /// Empty means not fetched yet; Awake fills it.
    /// </summary>
    public static string DeviceId = string.Empty;
    #endregion

    public void Close_Application()
    {
        Application.Quit();
    }
    #region 记住密码

    /// <summary>
    /// GetLoginUser returns [user name, encrypted password]. Both must be non-empty, because a
    /// login with RememberPwd off stores two empty strings. The password is decrypted with the same
    /// DES key string that LoginComplete and the offline branch encrypt with, so the key must match
    /// in all three places.
    /// </summary>
    void SetRecordUser()
    {
        string[] UserName_Password = DataHelper.GetLoginUser();
        if (UserName_Password[0] != string.Empty && UserName_Password[1] != string.Empty)
        {
            LoginWindows.transform.Find("RememberPwd").GetComponent<Toggle>().isOn = true;
            LoginWindows.transform.Find("UserNameInputField").GetComponent<InputField>().text = UserName_Password[0];
            LoginWindows.transform.Find("PassWordInputField").GetComponent<InputField>().text = GlobalClass.DecryptDES(UserName_Password[1], "12345678");
        }
        else
        {
            LoginWindows.transform.Find("RememberPwd").GetComponent<Toggle>().isOn = false;
        }
    }

    #endregion

    #region 用户注册
    /// <summary>
    /// Entry to registration: the role screen comes first, then the agreement, then the register
    /// form.
    /// </summary>
    public void Regist_Click()
    {

        LoginWindows.SetActive(false);
        SelectRoleWindows.SetActive(true);
    }

    /// <summary>
    /// Name of the clicked role button ("1", "4" or "5" in ResetRole). ShowRegistWindows and
    /// GetInvitecode read it, and it is sent as the user type at registration.
    /// </summary>
    string SelectRole = string.Empty;
    //选择角色
    public void SelectRole_Click(Button Btn)
    {
        // Back stays hidden while the buttons animate; ResetRole shows it again.
        SelectRoleWindows.transform.Find("Back").gameObject.SetActive(false);
        ArrayList RoleList = new ArrayList();
        SelectRole = Btn.name;
        // Collects every child except the clicked button and the Back, RegistHelp and Message
        // elements, which means the other role buttons.
        for (int i = 0; i < SelectRoleWindows.transform.childCount; i++)
        {
            RectTransform Role = SelectRoleWindows.transform.GetChild(i).GetComponent<RectTransform>();
            if (Role.name != Btn.name && Role.name != "Back" && Role.name != "RegistHelp" && Role.name != "Message")
            {
                RoleList.Add(Role);
            }
        }
        for (int i = 0; i < RoleList.Count; i++)
        {
            RectTransform RoleButton = (RectTransform)RoleList[i];
            // Each other button slides to local y 600 in 0.3 s. Only the last one carries the
            // completion chain: the chosen button then moves to anchor (0,0) in 0.3 s, and 0.5 s
            // later ShowUserAgreementWindows runs, about 1.1 s after the click. The chain hangs
            // off that last button, so at least one other role button must exist.
            if (i == RoleList.Count - 1)
            {
                // Invoke looks the method up by its name string, so renaming
                // ShowUserAgreementWindows breaks this call without a compile error.
                RoleButton.DOLocalMoveY(600, .3f, true).OnComplete(() => { Btn.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0, 0), .3f, true).OnComplete(() => { base.Invoke("ShowUserAgreementWindows", 0.5f); }); });
            }
            else
            {
                RoleButton.DOLocalMoveY(600, .3f, true);
            }
        }
    }

    /// <summary>
    /// Puts the three role buttons back at their starting anchors: "1" in the centre, "4" at x -300
    /// and "5" at x +300. These numbers must match the scene layout that SelectRole_Click animates
    /// away from.
    /// </summary>
    void ResetRole()
    {
        SelectRoleWindows.transform.Find("Back").gameObject.SetActive(true);
        SelectRoleWindows.transform.Find("1").GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        SelectRoleWindows.transform.Find("4").GetComponent<RectTransform>().anchoredPosition = new Vector2(-300, 0);
        SelectRoleWindows.transform.Find("5").GetComponent<RectTransform>().anchoredPosition = new Vector2(300, 0);
    }


    public void RoleBack()
    {
        LoginWindows.SetActive(true);
        SelectRoleWindows.SetActive(false);
    }

    /// <summary>
    /// ResetRole runs while the role window is hidden, so the next visit opens on the original
    /// layout.
    /// </summary>
    void ShowUserAgreementWindows()
    {
        SelectRoleWindows.SetActive(false);
        UserAgreementWindows.SetActive(true);
        ResetRole();
        GetUserAgreement();
    }

    /// <summary>
    /// Posts action "xieyi". On success the reply text fills the scroll view and Panel slides to y
    /// 0. On failure, pressing OK on the message returns to the login window.
    /// </summary>
    void GetUserAgreement()
    {
        WWWForm form = new WWWForm();
        form.AddField("a", "xieyi");
        WWW Result = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("获取用户协议...", Result, delegate (WWW WWWResult) {
            // The waiting box is closed before either branch, so an error message never sits
            // behind it.
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                UserAgreementWindows.transform.Find("Panel/Content/Viewport/Text").GetComponent<Text>().text = WWWResult.text;
                UserAgreementWindows.transform.Find("Panel").DOLocalMoveY(0, .3f, false);
            }
            else
            {
                UguiMessageBox.Show("提示", "获取用户协议失败", UguiMessageButtonStyle.Ok, delegate (UguiMessageButton Ubtn) {
                    LoginWindows.SetActive(true);
                    UserAgreementWindows.SetActive(false);
                });
            }
        });
    }

    /// <summary>
    /// Slides Panel back up to y 700 and swaps windows only when the tween ends, so the panel is
    /// off-screen on the next show.
    /// </summary>
    public void UserAgreementBack()
    {
        UserAgreementWindows.transform.Find("Panel").DOLocalMoveY(700, .3f, false).OnComplete(() => { LoginWindows.SetActive(true); UserAgreementWindows.SetActive(false); });
    }

    /// <summary>
    /// A fixed URL that FreeRegist_Sumbit and GetInvitecode both encode as a QR code.
    /// </summary>
    string GetFreeRegistUrl()
    {
        return "http://weixin.qq.com/r/szjt9SHEMnxNrWWW922h";
    }

    /// <summary>
    /// Runs after the agreement panel slides away. Role "1" hides the invite-code field and moves
    /// both buttons to y -200. RegistCanel_Click moves them back to -250 and shows the field again,
    /// and roles "4" and "5" depend on that restored layout. Any other role value shows no window
    /// at all.
    /// </summary>
    public void ShowRegistWindows()
    {
        UserAgreementWindows.transform.Find("Panel").DOLocalMoveY(700, .3f, false).OnComplete(() =>
        {
            UserAgreementWindows.SetActive(false);
            switch (SelectRole)
            {
                case "1": RegistWindows.SetActive(true);
                    RegistWindows.transform.FindChild("Title").GetComponent<Text>().text = "试用用户注册";
                    RegistWindows.transform.FindChild("InviteCodeInputField").gameObject.SetActive(false);
                    RegistWindows.transform.Find("SumbitBtn").GetComponent<RectTransform>().anchoredPosition = new Vector2(
                             RegistWindows.transform.Find("SumbitBtn").GetComponent<RectTransform>().anchoredPosition.x,
                            -200);
                    RegistWindows.transform.Find("CanelBtn").GetComponent<RectTransform>().anchoredPosition = new Vector2(
                            RegistWindows.transform.Find("CanelBtn").GetComponent<RectTransform>().anchoredPosition.x,
                            -200);
                    break;
                case "4": RegistWindows.SetActive(true);
                    RegistWindows.transform.FindChild("Title").GetComponent<Text>().text = "商业用户注册";
                    break;
                case "5": RegistWindows.SetActive(true);
                    RegistWindows.transform.FindChild("Title").GetComponent<Text>().text = "免费用户注册";
                    break;
            }
            // ResetRole runs again here because the user may have reached this point without
            // passing through ShowUserAgreementWindows' reset.
            ResetRole();
        });
    }

    #region 注册界面的按钮


    //注册页面取消按钮的委托
    public void RegistCanel_Click()
    {
        // Clears the form, then undoes the trial-role changes made in ShowRegistWindows, before
        // returning to the login window.
        RegistWindows.transform.FindChild("UserNameInputField").GetComponent<InputField>().text = string.Empty;
        RegistWindows.transform.FindChild("PassWordInputField").GetComponent<InputField>().text = string.Empty;
        RegistWindows.transform.FindChild("SecondPassWordInputField").GetComponent<InputField>().text = string.Empty;
        RegistWindows.transform.FindChild("PhoneNumInputField").GetComponent<InputField>().text = string.Empty;
        RegistWindows.transform.FindChild("VerificationCodeInputField").GetComponent<InputField>().text = string.Empty;
        RegistWindows.transform.FindChild("InviteCodeInputField").GetComponent<InputField>().text = string.Empty;
        // The invite-code field and the -250 button height are the layout for roles "4" and "5";
        // role "1" changes them each time it opens the form.
        RegistWindows.transform.FindChild("InviteCodeInputField").gameObject.SetActive(true);
        RegistWindows.transform.Find("SumbitBtn").GetComponent<RectTransform>().anchoredPosition = new Vector2(
                     RegistWindows.transform.Find("SumbitBtn").GetComponent<RectTransform>().anchoredPosition.x,
                    -250);
        RegistWindows.transform.Find("CanelBtn").GetComponent<RectTransform>().anchoredPosition = new Vector2(
                RegistWindows.transform.Find("CanelBtn").GetComponent<RectTransform>().anchoredPosition.x,
                -250);
        LoginWindows.SetActive(true);
        RegistWindows.SetActive(false);
    }

 
    //取消按钮的委托
    public void FreeRegistCanel_Click()
    {
        // Returns from the QR window to the register form without clearing anything.
        FreeRegistWindows.SetActive(false);
        RegistWindows.SetActive(true);
    }

    //提交邀请按钮的委托
    public void FreeRegist_Sumbit()
    {
        // Makes a QR texture from the fixed URL and shows it in an image viewer. Its callback
        // encodes the texture as a quality-100 JPEG and saves it under a fixed name, showing a
        // notice on success and a message box on failure.
        string Url = GetFreeRegistUrl();
    
        CreateImageView.Creat(QRTool.CreatQRTextureForString(Url,1), "配砖宝官方微信公众平台", delegate(Texture2D texture)
        {
         byte[] bytes = texture.EncodeToJPG(100);

            if (ImageViewer.SaveImage(bytes,"peizhuanbao"))
            {
                UguiNoticeBox.Show("二维码保存成功");
            }
            else
            {
                UguiMessageBox.Show("提示", "二维码保存失败");
            }
        });

    }

    //获取邀请码的按钮的委托
    public void GetInvitecode()
    {
        // Role "4" opens an external page to apply for a code. Every other role switches to the
        // free-register window and shows the same QR URL there.
        if(SelectRole=="4")
        {   
            Application.OpenURL("http://app.tiles.example/front/?a=applycode");  
           
        }
        else
        {
            RegistWindows.SetActive(false);
            FreeRegistWindows.SetActive(true);
            FreeRegistWindows.transform.Find("BackGround/QRImage").GetComponent<RawImage>().texture = QRTool.CreatQRTextureForString(GetFreeRegistUrl(), false);
        }
      
    }



    /// <summary>
    /// Opens a fixed website in the system browser.
    /// </summary>
    public void RalbenixUrl_Click()
    {
        Application.OpenURL("http://www.vendor.example");
    }

    #endregion











    #endregion

    #region 用户登录

    /// <summary>
    /// These fields carry the values from Login_Click across the asynchronous chain to
    /// LoginCallBack and LoginComplete.
    /// </summary>
    string UserName;//用户名
    string Password;//密码

    /// <summary>
    /// Reads the offline-login limit from characters 4 and 5 of the permissions string: "ABCD12XY"
    /// gives "12", which parses to 12. An empty string gives 3. A string shorter than six
    /// characters, or non-digits at that position, throws.
    /// </summary>
    public int GetOfflineLoginSum(string Permissions)
    {
        if (Permissions != string.Empty)
        {
            return int.Parse(Permissions.Substring(4, 2));
        }
        else
        {
            return 3;
        }
    }
    /// <summary>
    /// The login reply split on '*'. LoginComplete reads indices 1 to 10: brand id, real name,
    /// phone, sex, brand name, expiry, permissions, role, the value passed to TestingFiles, and the
    /// device id. A reply with fewer than 11 fields ends in its catch.
    /// </summary>
    string[] LoginResults;//登录结果
    #region 网络登录
    //登录按钮的委托
    public void Login_Click()
    {
        // The user name is lowercased, so accounts match regardless of case; the password is kept
        // exactly as typed.
        UserName = LoginWindows.transform.Find("UserNameInputField").GetComponent<InputField>().text.ToLower();
        Password = LoginWindows.transform.Find("PassWordInputField").GetComponent<InputField>().text;
        if (UserName != string.Empty)
        {
            if (Password != string.Empty)
            {
                SubmitLogin();
            }
            else
            {
                UguiMessageBox.Show("提示", "请输入密码");
            }
        }
        else
        {
            UguiMessageBox.Show("提示", "请输入账号");
        }

    }

    /// <summary>
    /// Sends the lowercased MD5 of the password and the MD5 of the cached device id, along with the
    /// platform that FileDownloaded reports.
    /// </summary>
    void SubmitLogin()
    {
        WWWForm form = new WWWForm();
        form.AddField("a", "nlogin");
        form.AddField("name", UserName);
        form.AddField("type", FileDownloaded.Init.GetPlatform());
        form.AddField("password", GlobalClass.MD5Encrypt(Password).ToLower());
        form.AddField("advid", GlobalClass.MD5Encrypt(DeviceId));
        NetworkObject = new WWW(GlobalClass.NetworkApi,form);
        UguiWaitingBox.Show("登录中...", NetworkObject, new UnityAction<WWW>(LoginCallBack));
    }

    /// <summary>
    /// Status "-1" shows the server's message from field 1. Status "1" fetches scene counts first,
    /// and LoginComplete runs from that callback. Any other status gets a generic error. Only a
    /// transport error reaches the offline fallback; a server rejection never does.
    /// </summary>
    void LoginCallBack(WWW WWWResult)
    {
        UguiWaitingBox.Close();
        if (string.IsNullOrEmpty(WWWResult.error))
        {
            LoginResults = WWWResult.text.Split('*');

            switch (LoginResults[0])
            {
                case "-1": UguiMessageBox.Show("提示", LoginResults[1]); break;
                case "1":
                    Debug.Log(WWWResult.text);
                    GetSceneClick();
                    break;
                default: UguiMessageBox.Show("提示", "服务器异常，请重试"); break;
            }
        }
        else
        {
          
            // Offline fallback. GetUserInformation returns null when this user has no record,
            // otherwise [hash, brand id, brand name, permissions, expiry, role, offline count],
            // the order that SetUserInformation writes in LoginComplete.
            string[] DBData = DataHelper.GetUserInformation(UserName);
            if (DBData != null)//判断本地是否存有登录记录
            {
                string Password = DBData[0];//密码
                string Brand = DBData[1];//部门ID
                string Brand_Name = DBData[2];//所属部门
                string Permissions = DBData[3];//机构权限
                string ExpirationTime = DBData[4];//过期时间
                string Role = DBData[5];//角色
                // int.Parse throws if the stored count is not numeric, and nothing here catches
                // it.
                int OfflineNum = int.Parse(DBData[6]);//离线登陆次数            
                // Roles "5" and "6" must log in online; LoginComplete starts the heartbeat only
                // for these roles.
                if (Role == "5" || Role == "6")
                {
                    UguiMessageBox.Show("提示", "网络连接失败，请重试");
                    return;
                }
                // this.Password is the typed field, because the local Password declared above
                // shadows it. The stored hash is compared with the lowercased MD5 of the typed
                // password.
                if (Password == GlobalClass.MD5Encrypt(this.Password).ToLower())
                {
                    if (ExpirationTime != string.Empty)
                    {
                        // DateTime.Parse follows the current culture and throws on a value it
                        // cannot read.
                        DateTime time = System.DateTime.Parse(ExpirationTime);//转换成时间格式
                        // Today must be strictly earlier than the expiry: with an expiry at
                        // midnight starting day D, login works through day D-1 and is refused from
                        // day D.
                        if (System.DateTime.Now.Date < time)//比较现在时间
                        {
                            if (LoginWindows.transform.Find("RememberPwd").GetComponent<Toggle>().isOn)
                            {
                                DataHelper.SetLoginUser(UserName, GlobalClass.EncryptDES(this.Password, "12345678"));
                            }
                            else
                            {
                                DataHelper.SetLoginUser(string.Empty, string.Empty);
                            }
                            // With a limit of 3 and a stored count of 2, login is allowed and the
                            // count becomes 3; the next attempt fails because 3 < 3 is false. An
                            // online login resets the count to "0".
                            if (OfflineNum < GetOfflineLoginSum(Permissions))
                            {
                                DataHelper.SetOfflineNum(UserName, (OfflineNum + 1).ToString());
                                UserDataHelper.ExpirationTime = time;
                                UserDataHelper.User_Name = UserName;
                                UserDataHelper.Brand = Brand;
                                UserDataHelper.Brand_Name = Brand_Name;
                                UserDataHelper.Permissions = Permissions;
                                UserDataHelper.Role = Role;
                                // "0" marks an offline session; LoginComplete sets "1".
                                UserDataHelper.Loginway = "0";
                                // The offline path loads the scene directly. It skips
                                // CreatUserSceneDataBase, the heartbeat and the TestingFiles check
                                // that the online path runs, and it leaves the phone, name and sex
                                // fields unset.
                                SceneManager.LoadScene("PeiZhuan");
                            }
                            else
                            {
                                UguiMessageBox.Show("提示", "您已经离线登录多次，请联网登录验证信息");
                            }
                        }
                        else
                        {
                            UguiMessageBox.Show("提示", "该账号已经过期，请更换账号");
                        }
                    }
                    else
                    {
                        UguiMessageBox.Show("提示", "本地记录过期，请联网登录");
                    }
                }
                else
                {

                    UguiMessageBox.Show("提示", "密码不正确\n(如果已经修改密码，请联网登录)");
                }
            }
            else //本地没有登录记录，请求网络登录
            {
                UguiMessageBox.Show("提示", "首次登录请连接网络");
            }
        }

    }

    /// <summary>
    /// The try covers index and parse errors on LoginResults as well as exceptions thrown by the
    /// helpers, and every one of them shows the same reinstall message.
    /// </summary>
    void LoginComplete()
    {


        try
        {
            if (LoginWindows.transform.Find("RememberPwd").GetComponent<Toggle>().isOn)
            {
                // Encrypted with the same key string that SetRecordUser decrypts with.
                DataHelper.SetLoginUser(UserName, GlobalClass.EncryptDES(Password, "12345678"));
            }
            else
            {
                DataHelper.SetLoginUser(string.Empty, string.Empty);
            }
            UserDataHelper.ExpirationTime = System.DateTime.Parse(LoginResults[6]);//过期日期
            UserDataHelper.User_Name = UserName;//登录账号
            UserDataHelper.Brand = LoginResults[1];//部门ID
            UserDataHelper.Brand_Name = LoginResults[5];//部门名称
            UserDataHelper.PeopleName = LoginResults[2];//真实姓名
            UserDataHelper.PhoneNumber = LoginResults[3];//联系电话
            UserDataHelper.Sex = LoginResults[4];//性别       
            UserDataHelper.Loginway = "1";
            UserDataHelper.Permissions = LoginResults[7];//权限
            UserDataHelper.Role = LoginResults[8];//角色
            HeartBeatController.LoginDeviceId = LoginResults[10];//设备ID
            UserDataHelper.CreatUserSceneDataBase();
            // Roles "5" and "6" get a running heartbeat, and these are the roles the offline
            // branch refuses.
            if (UserDataHelper.Role == "5" || UserDataHelper.Role == "6")
            {
                HeartBeatController.Init.StartHeartBeat();//启动心跳
            }
            // Saves the record for offline logins with the count reset to "0". The argument order
            // must match the index order that GetUserInformation returns in LoginCallBack.
            DataHelper.SetUserInformation(UserName, GlobalClass.MD5Encrypt(Password), LoginResults[1], LoginResults[5], LoginResults[7], LoginResults[6], LoginResults[8], "0");
            // Called last, after the session values and local records are in place.
            FileDownloaded.Init.TestingFiles(LoginResults[9]);
        }
        catch
        {
            UguiMessageBox.Show("提示", "数据结构异常，请完全卸载软件并重装");
        }

    }


    /// <summary>
    /// Posts action "sceneuse"; SceneClickCallBack runs whether the request succeeds or fails.
    /// </summary>
    void GetSceneClick()
    {
        WWWForm form = new WWWForm();
        form.AddField("a", "sceneuse");
        WWW Result = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("获取数据...", Result, SceneClickCallBack);
        

    }


    /// <summary>
    /// On success it parses the XML: each child of the note element adds its id attribute mapped to
    /// its usenum attribute. On a network error it copies id and scene_clicksum from the local
    /// table, and when that table is null, SceneClicks keeps its previous value. Malformed XML or a
    /// repeated id throws before LoginComplete is reached.
    /// </summary>
    void SceneClickCallBack(WWW WWWResult)
    {
      
        //场景使用统计
        if (string.IsNullOrEmpty(WWWResult.error))
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(WWWResult.text);
            var Nodes = doc.SelectSingleNode("note").ChildNodes;
            System.Collections.Hashtable Temp = new System.Collections.Hashtable();
            foreach (XmlNode node in Nodes)
            {
                Temp.Add(node.Attributes["id"].Value,
                    node.Attributes["usenum"].Value);
            }

            GlobalClass.SceneClicks = Temp;
        }
        else
        {
            DataTable Datas = DataHelper.GetSceneClick();
            if (Datas != null)
            {
                System.Collections.Hashtable Temp = new System.Collections.Hashtable();
                for (int i = 0; i < Datas.Rows.Count; i++)
                {
                    Temp.Add(Datas.Rows[i]["id"].ToString(),
                             Datas.Rows[i]["scene_clicksum"].ToString());
                }

                GlobalClass.SceneClicks = Temp;
            }
          
        }
        LoginComplete();
    }
    #endregion


    #endregion

    #region 注册
    //查找国家码
    public void SelectCoutryCode()
    {
        // The picker writes the chosen code into this label, and both registration and the code
        // request split it on a space.
        CoutryCodeController.OpenCoutryCode(RegistWindows.transform.FindChild("CoutryCode/Text").GetComponent<Text>(), true);
    }
    //注册提交注册
    public void RegistSumbit_Click()
    {
        // Takes the second space-separated token of the country label, so a label "CN 86" gives
        // "86"; a label with no space throws. The checks run in order and stop at the first
        // missing or mismatched field. Name and sex are optional: sex stays empty if neither
        // toggle is on, and Woman wins if both are.
        string UserName = RegistWindows.transform.Find("UserNameInputField").GetComponent<InputField>().text.ToLower();
        string password = RegistWindows.transform.Find("PassWordInputField").GetComponent<InputField>().text;
        string PeopleName = RegistWindows.transform.Find("PeopleNameInputField").GetComponent<InputField>().text;
        string sex = string.Empty;
        if (RegistWindows.transform.Find("Sex/Man").GetComponent<Toggle>().isOn)
            sex = "男";
        if (RegistWindows.transform.Find("Sex/Woman").GetComponent<Toggle>().isOn)
            sex = "女";

        string SecondPassword = RegistWindows.transform.Find("SecondPassWordInputField").GetComponent<InputField>().text;
        string CoutryCode = RegistWindows.transform.FindChild("CoutryCode/Text").GetComponent<Text>().text.Split(' ')[1];
        string PhoneNum = RegistWindows.transform.Find("PhoneNumInputField").GetComponent<InputField>().text;
        string invitecode = RegistWindows.transform.Find("InviteCodeInputField").GetComponent<InputField>().text;
        string verificationcode = RegistWindows.transform.Find("VerificationCodeInputField").GetComponent<InputField>().text;
        if (UserName != string.Empty)
        {
            if (SelectRole != string.Empty)
            {
                if (password != string.Empty)
                {
                    if (SecondPassword != string.Empty)
                    {
                        if (password == SecondPassword)
                        {
                            if (PhoneNum != string.Empty)
                            {
                                if (verificationcode != string.Empty)
                                {
                                    // VerificationCodeID is set only by the image-code dialog in
                                    // GetVerificationCode_Click, and it is cleared at the start of
                                    // each new request.
                                    if (VerificationCodeID != string.Empty)
                                    {
                                        SumbitRegistInfromation(UserName, PeopleName, sex, SelectRole, password, CoutryCode, PhoneNum, invitecode, verificationcode);
                                    }
                                    else
                                    {
                                        UguiMessageBox.Show("提示", "请先获取验证码");
                                    }
                                }
                                else
                                {
                                    UguiMessageBox.Show("提示", "请输入验证码");
                                }
                            }
                            else
                            {
                                UguiMessageBox.Show("提示", "请输入手机号码");
                            }
                        }
                        else
                        {
                            UguiMessageBox.Show("提示", "两次密码输入不一致");
                        }

                    }
                    else
                    {
                        UguiMessageBox.Show("提示", "请输入确认密码");
                    }
                }
                else
                {
                    UguiMessageBox.Show("提示", "请输入密码");
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "请选择一个身份");
            }
        }
        else
        {
            UguiMessageBox.Show("提示", "请输入账号");
        }
    }

    /// <summary>
    /// Posts action "m_reg". The password goes out as entered, while SubmitLogin sends an MD5
    /// digest, so the two endpoints expect different forms.
    /// </summary>
    void SumbitRegistInfromation(string UserName, string PeopleName, string sex, string Type, string Password, string CoutryCode, string PhoneNumber, string invitecode, string verificationcode)
    {

        WWWForm form = new WWWForm();
        form.AddField("a", "m_reg");//注册
        form.AddField("name", UserName);//账号
        form.AddField("nickname", PeopleName);//昵称
        form.AddField("xingbie", sex);//性别
        form.AddField("coutrycode", CoutryCode);//国家码
        form.AddField("tel", PhoneNumber);//手机号
        form.AddField("password", Password);//密码
        form.AddField("type", Type);//用户类型
        form.AddField("InviteCode", invitecode);
        form.AddField("VerificationCode", verificationcode);
        form.AddField("VerificationId", VerificationCodeID);
        NetworkObject = new WWW(GlobalClass.NetworkApi, form);

        UguiWaitingBox.Show("信息提交中...", NetworkObject, delegate (WWW WWWResult)
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                string[] results = WWWResult.text.Split('*');
                switch (results[0])
                {
                    // On success, pressing OK on the message clears the form and returns to the
                    // login window through RegistCanel_Click.
                    case "1": UguiMessageBox.Show("提示", results[1], UguiMessageButtonStyle.Ok, delegate (UguiMessageButton Ubtn) { RegistCanel_Click(); }); break;
                    case "-1": UguiMessageBox.Show("提示", results[1]); break;
                    default: UguiMessageBox.Show("提示", "系统错误，请联系软件管理员"); break;
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "注册失败，网络异常");
            }
        });
    }
    #endregion

    #region 验证码
    /// <summary>
    /// One id shared by registration and the phone password change, so a code requested in one form
    /// can be submitted from the other.
    /// </summary>
    string VerificationCodeID = string.Empty;

    public void GetVerificationCode_Click(Button Btn)
    {

        // The button's grandparent tells the forms apart: under RegistWindows it uses the country
        // code and phone number, and anywhere else it uses the change-password user name.
        if (Btn.transform.parent.parent.name == "RegistWindows")
        {
            string coutrycode = RegistWindows.transform.FindChild("CoutryCode/Text").GetComponent<Text>().text.Split(' ')[1];//获取国家码
            string PhoneNum = RegistWindows.transform.Find("PhoneNumInputField").GetComponent<InputField>().text;
            if (coutrycode != string.Empty)
            {
                if (PhoneNum != string.Empty)
                {
                    // Clearing the id first means a later submit is refused until the dialog
                    // returns a new one.
                    VerificationCodeID = string.Empty;
                    ImageCodeView.Show(coutrycode, PhoneNum, Result =>
                    {
                        VerificationCodeID = Result;
                        
                        // The coroutine is started by name with one argument, so the string must
                        // match IVerificationCodeTimer.
                        StartCoroutine("IVerificationCodeTimer", Btn);
                    });
                }
                else
                {
                    UguiMessageBox.Show("提示", "请填写手机号码");
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "请选择国家码");
            }
        }
        else
        {
            string UserName = ChangePasswordWindows.transform.Find("Content/ByPhone/UserName").GetComponent<InputField>().text;



            if (UserName != string.Empty)
            {
                VerificationCodeID = string.Empty;
                ImageCodeView.Show(UserName, Result =>
                {
                    VerificationCodeID = Result;
                    
                    StartCoroutine("IVerificationCodeTimer", Btn);
                });
            }
            else
            {
                UguiMessageBox.Show("提示", "请填写账号");
            }
        }
    }

    /// <summary>
    /// Disables the button and shows a countdown, "60秒", "59秒" and so on down to "1秒", one step per
    /// second, then restores the label and enables the button after about 60 s. Because the button
    /// is disabled meanwhile, it cannot start a second countdown itself.
    /// </summary>
    IEnumerator IVerificationCodeTimer(Button Btn)
    {
        Btn.interactable = false;
        WaitVerificationCodeTime = 60;
        Text Label = Btn.transform.Find("Text").GetComponent<Text>();
        string LastText = "秒";
        while (WaitVerificationCodeTime > 0)
        {
            Label.text = WaitVerificationCodeTime.ToString() + LastText;
            yield return new WaitForSeconds(1);
            WaitVerificationCodeTime--;
        }
        Label.text = "获取验证码";
        Btn.interactable = true;
    }
    #endregion

    #region 修改密码

    public void ChangePassword_Click()
    {
        LoginWindows.SetActive(false);
        ChangePasswordWindows.SetActive(true);
        // Opens in the old-password mode each time.
        ChangePasswordWindows.transform.Find("Type/ByPassWord").GetComponent<Toggle>().isOn = true;
    }

    //切换类型
    public void ChangeType(Toggle Tog)
    {
        // The ticked toggle is made non-clickable so the active mode cannot be unticked by
        // clicking it again. When the other toggle takes over and this one turns off, it becomes
        // clickable again. Switching modes clears the fields of the mode being shown.
        if (Tog.isOn)
        {
            Tog.interactable = false;
            switch (Tog.name)
            {
                case "ByPassWord":
                    ChangePasswordWindows.transform.Find("Content/ByPassWord").gameObject.SetActive(true);
                    ChangePasswordWindows.transform.Find("Content/ByPhone").gameObject.SetActive(false);
                    ChangePasswordWindows.transform.Find("Content/ByPassWord/UserName").GetComponent<InputField>().text = string.Empty;
                    ChangePasswordWindows.transform.Find("Content/ByPassWord/OldPassWord").GetComponent<InputField>().text = string.Empty;
                    ChangePasswordWindows.transform.Find("Content/ByPassWord/NewPassWord").GetComponent<InputField>().text = string.Empty;
                    ChangePasswordWindows.transform.Find("Content/ByPassWord/SNewPassWord").GetComponent<InputField>().text = string.Empty;
                    break;
                case "ByPhone":
                    ChangePasswordWindows.transform.Find("Content/ByPassWord").gameObject.SetActive(false);
                    ChangePasswordWindows.transform.Find("Content/ByPhone").gameObject.SetActive(true);
                    ChangePasswordWindows.transform.Find("Content/ByPhone/UserName").GetComponent<InputField>().text = string.Empty;
                    ChangePasswordWindows.transform.Find("Content/ByPhone/VerificationCodeInputField").GetComponent<InputField>().text = string.Empty;
                    ChangePasswordWindows.transform.Find("Content/ByPhone/NewPassWord").GetComponent<InputField>().text = string.Empty;
                    ChangePasswordWindows.transform.Find("Content/ByPhone/SNewPassWord").GetComponent<InputField>().text = string.Empty;
                    break;
            }
        }
        else
        {
            Tog.interactable = true;
        }
    }

    /// <summary>
    /// Clears only the fields of whichever mode is visible; the hidden mode's fields were cleared
    /// when it was last shown.
    /// </summary>
    public void ChangePasswordCanel_Click()
    {
        LoginWindows.SetActive(true);
        ChangePasswordWindows.SetActive(false);
        if (ChangePasswordWindows.transform.Find("Content/ByPassWord").gameObject.activeSelf)
        {
            ChangePasswordWindows.transform.Find("Content/ByPassWord/UserName").GetComponent<InputField>().text = string.Empty;
            ChangePasswordWindows.transform.Find("Content/ByPassWord/OldPassWord").GetComponent<InputField>().text = string.Empty;
            ChangePasswordWindows.transform.Find("Content/ByPassWord/NewPassWord").GetComponent<InputField>().text = string.Empty;
            ChangePasswordWindows.transform.Find("Content/ByPassWord/SNewPassWord").GetComponent<InputField>().text = string.Empty;
        }
        else if (ChangePasswordWindows.transform.Find("Content/ByPhone").gameObject.activeSelf)
        {
            ChangePasswordWindows.transform.Find("Content/ByPhone/UserName").GetComponent<InputField>().text = string.Empty;
            ChangePasswordWindows.transform.Find("Content/ByPhone/VerificationCodeInputField").GetComponent<InputField>().text = string.Empty;
            ChangePasswordWindows.transform.Find("Content/ByPhone/NewPassWord").GetComponent<InputField>().text = string.Empty;
            ChangePasswordWindows.transform.Find("Content/ByPhone/SNewPassWord").GetComponent<InputField>().text = string.Empty;
        }
    }

    /// <summary>
    /// The visible content panel picks the mode. Each mode checks its fields in order and stops at
    /// the first failure. Only the phone mode needs a VerificationCodeID.
    /// </summary>
    public void ChangePasswordSumbit_Click()
    {
        if (ChangePasswordWindows.transform.Find("Content/ByPassWord").gameObject.activeSelf)
        {
            string UserName = ChangePasswordWindows.transform.Find("Content/ByPassWord/UserName").GetComponent<InputField>().text.ToLower();
            string OldPassWord = ChangePasswordWindows.transform.Find("Content/ByPassWord/OldPassWord").GetComponent<InputField>().text;
            string NewPassWord = ChangePasswordWindows.transform.Find("Content/ByPassWord/NewPassWord").GetComponent<InputField>().text;
            string SnewPassWord = ChangePasswordWindows.transform.Find("Content/ByPassWord/SNewPassWord").GetComponent<InputField>().text;
            if (UserName != string.Empty)
            {
                if (OldPassWord != string.Empty)
                {
                    if (NewPassWord != string.Empty)
                    {
                        if (SnewPassWord != string.Empty)
                        {
                            if (NewPassWord == SnewPassWord)
                            {
                                ChangePassWordByOldPasswordNetWork(UserName, OldPassWord, NewPassWord);
                            }
                            else
                            {
                                UguiMessageBox.Show("提示", "新密码两次输入不一致");
                            }
                        }
                        else
                        {
                            UguiMessageBox.Show("提示", "请填写确认新密码");
                        }
                    }
                    else
                    {
                        UguiMessageBox.Show("提示", "请填写新密码");
                    }
                }
                else
                {
                    UguiMessageBox.Show("提示", "请填写原始密码");
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "请填写账号");
            }
        }
        else if (ChangePasswordWindows.transform.Find("Content/ByPhone").gameObject.activeSelf)
        {
            string UserName = ChangePasswordWindows.transform.Find("Content/ByPhone/UserName").GetComponent<InputField>().text.ToLower();
            string VerificationCode = ChangePasswordWindows.transform.Find("Content/ByPhone/VerificationCodeInputField").GetComponent<InputField>().text;
            string NewPassWord = ChangePasswordWindows.transform.Find("Content/ByPhone/NewPassWord").GetComponent<InputField>().text;
            string SnewPassWord = ChangePasswordWindows.transform.Find("Content/ByPhone/SNewPassWord").GetComponent<InputField>().text;
            if (UserName != string.Empty)
            {
                if (VerificationCode != string.Empty)
                {

                    if (NewPassWord != string.Empty)
                    {
                        if (SnewPassWord != string.Empty)
                        {
                            if (NewPassWord == SnewPassWord)
                            {
                                if (VerificationCodeID != string.Empty)
                                {
                                    ChangePassWordByPhoneNetWork(UserName, VerificationCode, VerificationCodeID, NewPassWord);
                                }
                                else
                                {
                                    UguiMessageBox.Show("提示", "请先获取验证码");
                                }

                            }
                            else
                            {
                                UguiMessageBox.Show("提示", "新密码两次输入不一致");
                            }
                        }
                        else
                        {
                            UguiMessageBox.Show("提示", "请填写确认新密码");
                        }
                    }
                    else
                    {
                        UguiMessageBox.Show("提示", "请填写新密码");
                    }
                }
                else
                {
                    UguiMessageBox.Show("提示", "请填写验证码");
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "请填写账号");
            }
        }
    }

    /// <summary>
    /// Posts action "modify" with both passwords as typed. Status "1" shows the message and then
    /// closes the window through ChangePasswordCanel_Click; any status other than "1" or "-1" shows
    /// nothing.
    /// </summary>
    void ChangePassWordByOldPasswordNetWork(string user_name, string old_password, string new_password)
    {
        WWWForm form = new WWWForm();
        form.AddField("a", "modify");
        form.AddField("name", user_name);
        form.AddField("oldpassword", old_password);
        form.AddField("newpassword", new_password);
        NetworkObject = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("正在修改密码...", NetworkObject, delegate (WWW WWWResult)
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                string[] results = WWWResult.text.Split('*');
                switch (results[0])
                {
                    case "1": UguiMessageBox.Show("提示", results[1], UguiMessageButtonStyle.Ok, delegate (UguiMessageButton Mbtn) { ChangePasswordCanel_Click(); }); break;
                    case "-1": UguiMessageBox.Show("提示", results[1]); break;
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "网络错误，请重试");
            }
        });
    }

    /// <summary>
    /// Posts action "modifypassword" with the typed code and the VerificationCodeID from the
    /// image-code dialog. Replies are handled the same way as in the old-password version.
    /// </summary>
    void ChangePassWordByPhoneNetWork(string user_name, string verification_code, string verification_codeid, string new_password)
    {
        WWWForm form = new WWWForm();
        form.AddField("a", "modifypassword");
        form.AddField("name", user_name);
        form.AddField("VerificationCode", verification_code);
        form.AddField("VerificationId", verification_codeid);
        form.AddField("newpassword", new_password);
        NetworkObject = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("正在修改密码...", NetworkObject, delegate (WWW WWWResult)
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                string[] results = WWWResult.text.Split('*');
                switch (results[0])
                {
                    case "1": UguiMessageBox.Show("提示", results[1], UguiMessageButtonStyle.Ok, delegate (UguiMessageButton Mbtn) { ChangePasswordCanel_Click(); }); break;
                    case "-1": UguiMessageBox.Show("提示", results[1]); break;
                }
            }
            else
            {
                UguiMessageBox.Show("提示", "网络错误，请重试");
            }
        });
    }
    #endregion


    public void Help_Click(Button Btn)
    {
       
        // The help topic is chosen by the clicked button's name.
        HelpController.HelpShowLocal(Btn.name);
    }
}
