using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J3-J8: registering, invite codes, passwords, help, quitting and the vendor's site.</summary>
public class AccountTests : AppTest
{
    /// <summary>Register as role, up to the filled form with an SMS code.</summary>
    void FillRegistration(string role, string name, string password, string second)
    {
        Do("click Canvas/LoginWindows/RegistBtn", "click Canvas/SelectRoleWindows/" + role);
        // The agreement text has to be shown before it is accepted. Only "协议" is looked for,
        // anywhere in it.
        Assert.Contains("协议", TextOf("Canvas/UserAgreementWindows/Panel/Content/Viewport/Text"));
        Do("click Canvas/UserAgreementWindows/Panel/AgreeBtn");
        Do("type Canvas/RegistWindows/UserNameInputField " + name, "type Canvas/RegistWindows/PassWordInputField " + password,
           "type Canvas/RegistWindows/SecondPassWordInputField " + second, "type Canvas/RegistWindows/PeopleNameInputField 张三",
           "toggle Canvas/RegistWindows/Sex/Man on", "click Canvas/RegistWindows/CoutryCode", "click CoutryCodeCanvas/Windows/Mask/GridList/HK",
           "type Canvas/RegistWindows/PhoneNumInputField 13900000009",
           "click Canvas/RegistWindows/VerificationCodeInputField/GetCodeBtn");
        // SmsCode reads the last SMS line of the server's log, so the captcha box is confirmed
        // first and the code is read only after that.
        Do("type ImageCodeCanvas/Box/CodeInput " + Captcha(), "click ImageCodeCanvas/Box/OkBtn");
        Do("type Canvas/RegistWindows/VerificationCodeInputField " + SmsCode());
    }

    [Fact]
    public void J3_RegisterTrialUserThenLogIn()
    {
        FillRegistration("1", "newuser", "abc123", "abc123");
        Assert.Equal("试用用户注册", TextOf("Canvas/RegistWindows/Title"));
        Assert.Equal("中国香港 +852", TextOf("Canvas/RegistWindows/CoutryCode/Text"));
        Assert.False(Shown("CoutryCodeCanvas"));
        // A trial user (role 1) gets no invite code field. Role 4 below is refused without one.
        Assert.False(Shown("Canvas/RegistWindows/InviteCodeInputField"));
        Do("click Canvas/RegistWindows/SumbitBtn");
        Assert.Equal("注册成功", Message());
        Assert.True(Shown("Canvas/LoginWindows"));
        Login("newuser", "abc123");
        Assert.Equal("PeiZhuan", SceneManager.GetActiveScene().name);
        Assert.Equal("1", UserDataHelper.Role);
    }

    [Fact]
    public void J3_BusinessUserNeedsAnInviteCode_DifferentPasswordsAreRefused()
    {
        // The second password differs by one character. The first submit stops at the password
        // check, and only then is the missing invite code reported.
        FillRegistration("4", "shop", "abc123", "abc124");
        Assert.Equal("商业用户注册", TextOf("Canvas/RegistWindows/Title"));
        Do("click Canvas/RegistWindows/SumbitBtn");
        Assert.Equal("两次密码输入不一致", Message());
        Do("type Canvas/RegistWindows/SecondPassWordInputField abc123", "click Canvas/RegistWindows/SumbitBtn");
        Assert.Equal("邀请码无效", Message());
        Do("type Canvas/RegistWindows/InviteCodeInputField INV2026", "click Canvas/RegistWindows/SumbitBtn");
        Assert.Equal("注册成功", Message());
        Login("shop", "abc123");
        Assert.Equal("4", UserDataHelper.Role);
    }

    [Fact]
    public void J4_BusinessGetsTheInvitePage_OthersSaveTheOfficialQR()
    {
        Do("click Canvas/LoginWindows/RegistBtn", "click Canvas/SelectRoleWindows/4", "click Canvas/UserAgreementWindows/Panel/AgreeBtn");
        // An opened address shows up in the console output as an "[OpenURL] <address>" line.
        var printed = Printed(() => Do("click Canvas/RegistWindows/InviteCodeInputField/GetInviteCodeBtn"));
        Assert.Contains("[OpenURL] http://app.tiles.example/front/?a=applycode", printed);

        Do("click Canvas/RegistWindows/CanelBtn", "click Canvas/LoginWindows/RegistBtn", "click Canvas/SelectRoleWindows/5",
           "click Canvas/UserAgreementWindows/Panel/AgreeBtn", "click Canvas/RegistWindows/InviteCodeInputField/GetInviteCodeBtn");
        // Roles other than 4 get the QR window instead of the invite page. Its code picture is 256
        // pixels wide.
        Assert.Equal(256, Find("Canvas/FreeRegistWindows/BackGround/QRImage").GetComponent<RawImage>().texture.width);
        Do("click Canvas/FreeRegistWindows/SaveBtn");
        Assert.Equal("二维码保存成功", TextOf("NoticeBoxCanvas/Message"));
        Assert.True(File.Exists(Path.Combine(AppData, "Album/peizhuanbao.jpg")));
    }

    [Fact]
    public void J5_ChangePasswordByOldOneAndByPhone()
    {
        Do("click Canvas/LoginWindows/ChangePasswordBtn",
           "type Canvas/ChangePasswordWindows/Content/ByPassWord/UserName trial",
           "type Canvas/ChangePasswordWindows/Content/ByPassWord/OldPassWord 123456",
           "type Canvas/ChangePasswordWindows/Content/ByPassWord/NewPassWord 222222",
           "type Canvas/ChangePasswordWindows/Content/ByPassWord/SNewPassWord 222222",
           "click Canvas/ChangePasswordWindows/SumbitBtn");
        Assert.Equal("密码修改成功", Message());
        // After the change, the old password 123456 must be refused.
        Login("trial", "123456");
        Assert.Equal("密码错误", Message());

        Do("click Canvas/LoginWindows/ChangePasswordBtn", "toggle Canvas/ChangePasswordWindows/Type/ByPhone on",
           "type Canvas/ChangePasswordWindows/Content/ByPhone/UserName trial",
           "click Canvas/ChangePasswordWindows/Content/ByPhone/VerificationCodeInputField/GetCodeBtn");
        var codeId = Log(@"CAPTCHA (\S+)");
        // The wrong answer is the right one with an "x" in front. It must be refused, and a new
        // captcha must be issued: the last CAPTCHA id in the log changes, so Captcha() then reads
        // the new code.
        Do("type ImageCodeCanvas/Box/CodeInput x" + Captcha(), "click ImageCodeCanvas/Box/OkBtn");
        Assert.Equal("图形验证码错误", Message());
        Assert.NotEqual(codeId, Log(@"CAPTCHA (\S+)"));
        Do("type ImageCodeCanvas/Box/CodeInput " + Captcha(), "click ImageCodeCanvas/Box/OkBtn");
        // Once the SMS is sent, the get-code button is disabled.
        Assert.False(Find("Canvas/ChangePasswordWindows/Content/ByPhone/VerificationCodeInputField/GetCodeBtn").GetComponent<Button>().interactable);
        Do("type Canvas/ChangePasswordWindows/Content/ByPhone/VerificationCodeInputField " + SmsCode(),
           "type Canvas/ChangePasswordWindows/Content/ByPhone/NewPassWord 333333",
           "type Canvas/ChangePasswordWindows/Content/ByPhone/SNewPassWord 333333",
           "click Canvas/ChangePasswordWindows/SumbitBtn");
        Assert.Equal("密码修改成功", Message());
        // The phone route replaced 222222 with 333333, so only the latest password works.
        Login("trial", "222222");
        Assert.Equal("密码错误", Message());
        Login("trial", "333333");
        Assert.Equal("PeiZhuan", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J6_HelpShowsTheScreensPages()
    {
        Do("click Canvas/LoginWindows/RegistBtn", "click Canvas/SelectRoleWindows/RegistHelp");
        Assert.Equal("暂无帮助", TextOf("NoticeBoxCanvas/Message"));
        Do("click Canvas/SelectRoleWindows/Back");
        Login("trial", "123456");
        // This starts the app again without calling Clear, unlike Restart.
        Program.Start(ServerUrl, AppData);
        Do("click Canvas/LoginWindows/RegistBtn", "click Canvas/SelectRoleWindows/RegistHelp");
        // After a login, help has two pages; before it, help had none.
        Assert.Equal("1/2", TextOf("HelpCanvas/PageText"));
        Do("click HelpCanvas/NextBtn");
        Assert.Equal("2.png", Find("HelpCanvas/Page").GetComponent<RawImage>().texture.name);
        Do("click HelpCanvas/CloseBtn");
        Assert.False(Shown("HelpCanvas"));
    }

    [Fact]
    public void J7_J8_QuitEndsTheProgram_VendorSiteIsOpened()
    {
        Assert.Contains("[OpenURL] http://www.vendor.example", Printed(() => Do("click Canvas/LoginWindows/RalbenixUrl")));
        // Quitting shows up as an "[Application.Quit]" line in the console output.
        Assert.Contains("[Application.Quit]", Printed(() => Do("click Canvas/LoginWindows/CloseBtn")));
    }
}
