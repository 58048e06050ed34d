/*
 * Tests for the VR viewer window, pushing and publishing a room, sharing and QR cards.
 * OpenVRWindow paves room 3's floor, optionally with a ph02 medallion, and opens the VR window.
 * AddViewer fills the add-user form, picking HK as the country code. Shared copies the last
 * content given to a ShareSDK component on a canvas into a small struct. Server-side effects are
 * checked through files under ServerData, and StandIn.Settle runs after waits and before the
 * asserts that depend on them.
 */
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J55-J59, J64, J65: VR viewers, pushing and publishing the room, sharing, QR cards.</summary>
public class ShareTests : AppTest
{
    const string VR = C + "/VRGameObject/VRPanel/";

    /// <summary>The panorama (room 3), paved (with a ph02 medallion too), with the VR window open.</summary>
    void OpenVRWindow(bool medallion = false)
    {
        OpenRoom("3");
        Product(medallion ? "1002" : "1001");
        // QuanjingBtn is toggled off before the floor click that paves it with the chosen product.
        Do("toggle " + C + "/QuanjingBtn off", "click OSKT130_720/floor");
        if (medallion)
        {
            // In the medallion case 1002 is chosen first, then a ph02 medallion is built with the
            // Huapian texture and applied with 1001, so the floor carries both products.
            NewMedallion("ph02");
            Do("click " + C + "/PinhuaWindows/DefaultPanel/TextureList/Huapian");
            Product("1001");
            Do("click " + C + "/PinhuaWindows/ApplyBtn", "click OSKT130_720/floor");
        }
        Do("toggle " + Tools + "SaveVRButton on");
    }

    void AddViewer(string name, string phone)
    {
        // The phone number is typed after the country code is chosen, and the SMS line that J55
        // reads back shows it as +852 followed by the number.
        Do("type " + VR + "AddUser/NameInputField " + name, "click " + VR + "AddUser/CoutryCode", "click CoutryCodeCanvas/Windows/Mask/GridList/HK",
           "type " + VR + "AddUser/PhonenumberInputField " + phone, "click " + VR + "AddUser/AddBtn");
    }

    static ShareSDK_Last Shared(string canvas)
    {
        // Only Title, Url and ImagePath are copied, read at call time, so callers check the share
        // made just before.
        var sdk = Find(canvas).GetComponent<cn.sharesdk.unity3d.ShareSDK>();
        return new ShareSDK_Last { Title = sdk.LastContent.Title, Url = sdk.LastContent.Url, Image = sdk.LastContent.ImagePath };
    }
    struct ShareSDK_Last { public string Title, Url, Image; }

    [Fact]
    public void J55_ViewersAreAddedInvitedAndShowOnline_WithoutPermissionTheUpgrade()
    {
        OpenVRWindow();
        AddViewer("张三", "91234567");
        const string Row = VR + "UserList/List/1/";
        Assert.Equal("姓名：张三", TextOf(Row + "NameText"));
        Assert.Equal("离线", TextOf(Row + "StateText"));
        // The invitation code is taken from the regex group of the VRSMS log line, and the row
        // must show the same code.
        string code = Log(@"VRSMS 1 \+852 91234567 (\d+)");
        Assert.Equal("邀请码：" + code, TextOf(Row + "Password"));
        Do("click " + VR + "ResendBtn");
        Assert.Equal("请选择重发对象", Message());
        // Resend needs a selected row. Without one a prompt asks for a choice; with row 1
        // selected, the message names the full number.
        Do("click " + Row + "Select", "click " + VR + "ResendBtn");
        Assert.Equal("邀请短信已重新发送至+852 91234567", Message());

        var viewers = new XmlDocument();
        viewers.Load(State("vrviewers.xml"));
        ((XmlElement)viewers.SelectSingleNode("//*[@tel='91234567']")).SetAttribute("online", "1"); // 他在VR眼镜上登录了
        viewers.Save(State("vrviewers.xml"));
        Do("wait 31");
        StandIn.Settle();
        Assert.Equal("在线", TextOf(Row + "StateText"));
        Assert.Single(File.ReadLines(Path.Combine(ServerData, "server.log")), l => l.StartsWith("vronline ")); // 加人后重载列表, 只有一个刷新在跑

        Restart();
        // The limited account gets the upgrade prompt as soon as it turns on the VR save toggle.
        Login("limited", "123456");
        Do("click Canvas/ScenePage/List/3", "toggle " + Tools + "SaveVRButton on");
        Assert.Equal("您的账号没有该功能权限，是否获取权限？", Message());
    }

    [Fact]
    public void J56_RoomWithAMedallionIsPushedToTheSelectedViewer()
    {
        OpenVRWindow(true);
        AddViewer("张三", "91234567");
        // Selecting the viewer, pushing, waiting 3 and settling must leave exactly one folder
        // under vrpush/1, or Single throws. Its paving.xml is version 4.0 and records the pinhua
        // type and the HP.jpg medallion image.
        Do("click " + VR + "UserList/List/1/Select", "click " + VR + "PushBtn", "wait 3");
        StandIn.Settle();
        Assert.Equal("已推送给张三", Message());
        var pushed = Directory.GetDirectories(Path.Combine(ServerData, "vrpush", "1")).Single();
        string paving = File.ReadAllText(Path.Combine(pushed, "paving.xml"));
        Assert.Contains("<version content='4.0'/>", paving);
        Assert.Contains("type='pinhua' ", paving);
        Assert.Contains(" huapian='HP.jpg'", paving);
    }

    [Fact]
    public void J57_J58_J65_RoomIsPublishedAsAVRPage_SharedAndItsQRSaved()
    {
        OpenVRWindow();
        // The VR toggle is switched off before sharing, and the VR share option publishes the
        // room. The last path segment of the URL is the id that names the page's front.jpg on the
        // server, and the URL is listed in the user's VRList.xml.
        Do("toggle " + Tools + "SaveVRButton off", "click " + Tools + "ShareBtn", "click PhoneShareCanvas(Clone)/Windows/VRShare", "wait 3");
        StandIn.Settle();
        string url = Find("ShareCanvas/Windows/URLInputField").GetComponent<InputField>().text;
        string id = url.Split('/').Last();
        Assert.Equal("http://app.tileplanner.example/vr/" + id, url);
        Assert.True(File.Exists(Path.Combine(ServerData, "files", "vr", id, "front.jpg")));
        Assert.Contains(url, File.ReadAllText(Path.Combine(GlobalClass.GetUser_VRPath(), "VRList.xml")));

        // The typed title and the URL are what the share component last received. Saving the QR
        // writes a file named after the id into the Album folder.
        Do("type ShareCanvas/Windows/TitleInputField 我的客厅VR", "click ShareCanvas/Windows/WeChatSession");
        var shared = Shared("ShareCanvas");
        Assert.Equal("我的客厅VR", shared.Title);
        Assert.Equal(url, shared.Url);
        Assert.Equal("分享成功", Message());
        Do("click ShareCanvas/Windows/SaveQRBtn");
        Assert.Equal("二维码保存成功", TextOf("NoticeBoxCanvas/Message"));
        Assert.True(File.Exists(Path.Combine(AppData, "Album", id + ".jpg")));
    }

    [Fact]
    public void J58_ProductIsSharedWithItsPage()
    {
        Login("trial", "123456");
        // The product share carries the product page URL with product and brand ids, and an image
        // path ending in s1001.jpg.
        Do("click MenuCanvas/Menu/Product", "click MenuCanvas/ProductCanvas/ProductPanel/ProductPage/List/1001", "click MenuCanvas/ProductCanvas/ProductContent/ShareBtn",
           "click ShareProductCanvas/Windows/WeChatSession");
        var shared = Shared("ShareProductCanvas");
        Assert.Equal("http://app.tileplanner.example/front/?a=product&id=1001&brandid=1001", shared.Url);
        Assert.EndsWith("s1001.jpg", shared.Image);
    }

    [Fact]
    public void J59_PCShareShowsTheQRAndCopiesTheLink()
    {
        Login("trial", "123456");
        PCShare.Show("http://app.tileplanner.example/vr/abc");
        StandIn.Settle();
        Assert.NotNull(Find("PCShareCanvas(Clone)/Windows/QRImage").GetComponent<RawImage>().texture);
        // The copy buffer is emptied first, so the assert shows the copy button put the link
        // there.
        GUIUtility.systemCopyBuffer = "";
        Do("click PCShareCanvas(Clone)/Windows/CopyBtn");
        Assert.Equal("http://app.tileplanner.example/vr/abc", GUIUtility.systemCopyBuffer);
    }

    [Fact]
    public void J64_J65_RoomQRShowsItsSceneAndIsSaved()
    {
        OpenRoom();
        Do("toggle " + Tools + "QRCode on");
        // The room QR texture is 256 wide. The saved card is loaded from Album and decoded with
        // ZXing's BarcodeReader, and the result must be JXKT110_720, the room OpenRoom opens
        // without an argument.
        Assert.Equal(256, Find(C + "/QRWindows/QRImage").GetComponent<RawImage>().texture.width);
        Do("click " + C + "/QRWindows/SaveBtn");
        Assert.Equal("二维码保存成功", TextOf("NoticeBoxCanvas/Message"));
        var card = ImageTool.LoadTexture2DByPath(Path.Combine(AppData, "Album", "JXKT110_720.jpg"), false);
        var reader = new ZXing.BarcodeReader();
        Assert.Equal("JXKT110_720", reader.Decode(card.GetPixels32(), card.width, card.height).Text);
    }
}
