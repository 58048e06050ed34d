/*
 * Login-scene tests against the server: each writes the server's state files (releases, accounts)
 * where needed, starts or logs in, then checks the active scene, the files under AppData, the user
 * fields and the message shown. Program.Start is called directly, without Restart's Clear, to
 * start the app again in the same test. Offline cases log in online first to leave a cached
 * record, then stop the server before starting again.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J1-J8: the login scene's jobs, from the start, against the server stand-in.</summary>
public class LoginTests : AppTest
{
    [Fact]
    public void J1_NewerReleaseIsOffered_ForcedOneOpensLinkAndQuits()
    {
        // A newer, non-forced release; starting again makes the app check releases against it.
        File.WriteAllText(State("releases.xml"), "<releases><release type=\"android\" version=\"6.2.0\" link=\"http://app.tileplanner.example/download/new.apk\" content=\"修复问题\" force=\"0\"/></releases>");
        Program.Start(ServerUrl, AppData);
        // The box shows the version and the content on separate lines.
        Assert.Contains("最新版本：6.2.0\n修复问题", TextOf("MessageBoxCanvas/Box/Message"));
        Assert.True(Shown("MessageBoxCanvas/Box/CanelBtn"));
        // Cancel closes the box without quitting.
        Assert.DoesNotContain("[Application.Quit]", Printed(() => Do("click MessageBoxCanvas/Box/CanelBtn")));

        File.WriteAllText(State("releases.xml"), "<releases><release type=\"android\" version=\"6.1.10\" link=\"http://app.tileplanner.example/download/new.apk\" force=\"1\"/></releases>");
        Program.Start(ServerUrl, AppData);
        // A forced release hides Cancel; its OK opens the link and quits.
        Assert.False(Shown("MessageBoxCanvas/Box/CanelBtn"));
        Assert.Equal("更新", TextOf("MessageBoxCanvas/Box/OkBtn/Text"));
        var printed = Printed(() => Do("click MessageBoxCanvas/Box/OkBtn"));
        Assert.Contains("[OpenURL] http://app.tileplanner.example/download/new.apk", printed);
        Assert.Contains("[Application.Quit]", printed);
    }

    [Fact]
    public void J1_SameOrOlderReleaseShowsNothing()
    {
        // Release 6.1 is not newer, so no box opens.
        File.WriteAllText(State("releases.xml"), "<releases><release type=\"android\" version=\"6.1\" link=\"x\" force=\"1\"/></releases>");
        Program.Start(ServerUrl, AppData);
        Assert.False(Shown("MessageBoxCanvas"));
    }

    [Fact]
    public void J2_LoginDownloadsFilesAndOpensPeiZhuan()
    {
        Login("Trial", "123456");
        Assert.Equal("PeiZhuan", SceneManager.GetActiveScene().name);
        Assert.True(File.Exists(Path.Combine(AppData, "Files/1001/xml/products_content.xml")));
        Assert.Contains("1001/xml/scene.xml", File.ReadAllText(Path.Combine(AppData, "Files/1001/zips.xml")));
        // The name typed as "Trial" is stored as "trial".
        Assert.Equal("trial", UserDataHelper.User_Name);
        Assert.Equal("1001", UserDataHelper.Brand);
        Assert.Equal(1, DataHelper.SelectSceneBySceneNumber("JXKT110_720").Rows.Count);
    }

    [Fact]
    public void J2_EmptyNameAndWrongPasswordAreRefused()
    {
        Do("click Canvas/LoginWindows/LoginBtn");
        Assert.Equal("请输入账号", Message());
        Login("trial", "654321");
        Assert.Equal("密码错误", Message());
        // A refused login must leave no waiting box behind.
        Assert.False(Shown("WaitingBoxCanvas"));
        Assert.Equal("Login", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J2_OfflineLoginUsesTheCachedRecordWithinItsRules()
    {
        Login("trial", "123456");
        // Login2 starts the app again, so both accounts have a cached record.
        Login2("free");
        StopServer();
        Program.Start(ServerUrl, AppData);
        Login("free", "123456");
        // The free account gets the network error instead of an offline login.
        Assert.Equal("网络连接失败，请重试", Message());
        Login("nobody", "123456");
        Assert.Equal("首次登录请连接网络", Message());
        Login("trial", "000000");
        Assert.StartsWith("密码不正确", Message());
        // 权限 111103: 可以离线登录 3 次
        for (int i = 0; i < 3; i++)
        {
            Login("trial", "123456");
            Assert.Equal("PeiZhuan", SceneManager.GetActiveScene().name);
            Program.Start(ServerUrl, AppData);
        }
        // The fourth offline login is refused.
        Login("trial", "123456");
        Assert.Equal("您已经离线登录多次，请联网登录验证信息", Message());
    }

    void Login2(string name)
    {
        Program.Start(ServerUrl, AppData);
        Login(name, "123456");
        Assert.Equal("PeiZhuan", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J2_OfflineLoginOfAnExpiredRecordIsRefused()
    {
        var accounts = File.ReadAllText(State("accounts.xml"));
        // The regex keeps everything up to expiry=" and replaces only the date, here with today's.
        File.WriteAllText(State("accounts.xml"), System.Text.RegularExpressions.Regex.Replace(accounts,
            "(name=\"business\"[^>]*expiry=\")[^\"]*", "${1}" + DateTime.Now.ToString("yyyy-MM-dd")));
        Login("business", "123456");
        Assert.Equal("PeiZhuan", SceneManager.GetActiveScene().name);
        StopServer();
        Program.Start(ServerUrl, AppData);
        Login("business", "123456");
        // An expiry of today still lets the online login through but is refused offline.
        Assert.Equal("该账号已经过期，请更换账号", Message());
    }

    [Fact]
    public void J2_FreeUserIsLoggedOutWhenTheAccountLogsInElsewhere()
    {
        Login("free", "123456");
        Assert.Equal("PeiZhuan", SceneManager.GetActiveScene().name);
        // Before the account changes, a wait of 61 seconds must open no box.
        Do("wait 61");
        Assert.False(Shown("MessageBoxCanvas"));
        var accounts = File.ReadAllText(State("accounts.xml"));
        // Setting the account's device to another value makes the next wait log the user out back
        // to the Login scene.
        File.WriteAllText(State("accounts.xml"), System.Text.RegularExpressions.Regex.Replace(accounts,
            "(name=\"free\"[^>]*device=\")[^\"]*", "${1}another-device"));
        Do("wait 61");
        Assert.Equal("该账号已在其他设备登录", Message());
        Assert.Equal("Login", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J2_SecondLoginDownloadsOnlyChangedFiles()
    {
        Login("trial", "123456");
        var menu = Path.Combine(AppData, "Files/1001/xml/products_menu.xml");
        var logo = Path.Combine(AppData, "Files/1001/MainLogo.png");
        // The local menu is overwritten and the logo's write time is kept; only the server's
        // content file changes.
        File.WriteAllText(menu, "local");
        var logoTime = File.GetLastWriteTimeUtc(logo);
        File.AppendAllText(Path.Combine(ServerData, "files/1001/xml/products_content.xml"), "<!-- 新版 -->");
        Program.Start(ServerUrl, AppData);
        Login("trial", "123456");
        Assert.Contains("新版", File.ReadAllText(Path.Combine(AppData, "Files/1001/xml/products_content.xml")));
        Assert.Equal("local", File.ReadAllText(menu));
        // Only the file changed on the server is fetched again: the local menu keeps its edit and
        // the logo is not rewritten.
        Assert.Equal(logoTime, File.GetLastWriteTimeUtc(logo));
    }
}
