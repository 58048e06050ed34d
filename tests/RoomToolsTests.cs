/*
 * Tests for the room tools. Each test opens a scene with the inherited OpenRoom helper and usually
 * picks a product with Product. It then sends command strings such as click, drag, pointer, type
 * and toggle against scene object paths. The asserts check transforms, material texture names and
 * scales, dialog text and the active scene. Some tests change state outside the scene: they set
 * environment variables and clear them in finally blocks, or rewrite files under ServerData before
 * a Restart. StopServer and StartServer bracket the failure cases so that later steps reach the
 * server again.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J19, J21, J24, J25, J29, J60-J63: creative blocks, crop, photo tiles, border lines, stone scenes, panorama.</summary>
public class RoomToolsTests : AppTest
{
    /// <summary>
    /// These are path prefixes under C for the product settings window and the style strip's list.
    /// Strip items are addressed by appending a child name such as "1" or "2".
    /// </summary>
    const string Set = C + "/SetCreatWindows/ProductSet/";
    const string Strip = C + "/ProductPanel/Style/ScrollView/Viewport/ProductList/";

    /// <summary>A creative block placed on the stone room's wall.</summary>
    DragMode PlaceBlock()
    {
        // The order matters. The room opens, product 1001 is chosen, and then the style toggle and
        // a wall click place the block. Product0 is looked up only after that, and callers read
        // Angle and the transform from the returned DragMode.
        OpenRoom("5");
        Product("1001");
        Do("click " + C + "/StyleToggle", "click PSB001/wall01");
        return Find("PSB001/Product0").GetComponent<DragMode>();
    }

    [Fact]
    public void J19_CreativeBlockRotatesResizesAndIsDeleted()
    {
        var block = PlaceBlock();
        // 移动: 砖块在它后面的墙上跟着鼠标走
        Do("click " + C + "/MoveButton", "pointer PSB001/Product0/Zhuan PSB001/wall01", "drag PSB001/Product0/Zhuan 100 0", "click " + C + "/MoveButton");
        Assert.True(block.transform.position.x > 0.3f);
        Assert.Equal(3f, block.transform.position.z, 3);
        // With rotate mode on, a single click on the block sets Angle to 45.
        Do("click " + C + "/RotateButton", "click PSB001/Product0/Zhuan");
        Assert.Equal(45, block.Angle);
        // RotateButton is clicked a second time before the block is clicked again. Typing 1.6 into
        // the width field gives an x scale of 1.6 and a texture scale of 2. That matches 1.6
        // divided by the reset width 0.8 asserted below.
        Do("click " + C + "/RotateButton", "click PSB001/Product0/Zhuan 2", "type " + Set + "WidthInputField 1.6");
        Assert.Equal(1.6f, block.transform.localScale.x, 3);
        Assert.Equal(2f, Mat("PSB001/Product0/Zhuan").mainTextureScale.x, 3);
        Do("click " + Set + "ResetWidthBtn");
        Assert.Equal(0.8f, block.transform.localScale.x, 3);
        // Deleting shows a confirmation text, and the block is then expected to be hidden.
        Do("click " + Set + "DeleteBtn");
        Assert.Equal("是否要删除该产品？", Message());
        Assert.False(Shown("PSB001/Product0"));

        // After the deletion, a style-mode click on the wall paves the wall itself, and its
        // texture name ends in the product id 1001.
        Do("click " + C + "/StyleToggle", "click PSB001/wall01");
        Assert.Equal("常规铺贴@cg01@1001", Mat("PSB001/wall01").mainTexture.name);
    }

    [Fact]
    public void J19_LockedBlockDoesNotRotate()
    {
        var block = PlaceBlock();
        // Locking the position and closing the settings window keeps a later rotate click at Angle
        // 0, compared with 45 in the unlocked test.
        Do("click PSB001/Product0/Zhuan 2", "click " + Set + "IsLockPosition", "click " + Set + "CloseBtn");
        Do("click " + C + "/RotateButton", "click PSB001/Product0/Zhuan");
        Assert.Equal(0, block.Angle);
    }

    [Fact]
    public void J21_CropBecomesThePavingTexture()
    {
        OpenRoom();
        Product("1001");
        const string W = C + "/CutWindows/";
        // The crop runs in this order: width typed as 400, height lowered once with its minus
        // button, the crop area dragged 200 to the right, then applied. The result is read back as
        // 400 by 700.
        Do("click " + Tools + "CutButton", "type " + W + "Width 400", "click " + W + "Height/MinusBtn", "drag " + W + "Product/Area 200 0", "click " + W + "ApplyBtn");
        // The applied crop becomes the selected user texture. It is checked by pixel content, not
        // by frame coordinates.
        var crop = TextureController.UserTexture.SelectTexture;
        Assert.Equal(400, crop.width);
        Assert.Equal(700, crop.height);
        Assert.True(crop.GetPixel(10, 10).r > 0.8f); // 框移到了右边的浅色半边
        Do("click JXKT110_720/floor");
        // Paving the floor with the crop gives a texture scale x of 2.5, compared to two decimals.
        Assert.Equal(2.5f, Mat("JXKT110_720/floor").mainTextureScale.x, 2);
    }

    [Fact]
    public void J24_CameraPhotoPavesAfterTheUploadIsDeclined()
    {
        // CAMERA_IMAGE points at a product photo in the server data so the camera button has an
        // image. The finally block clears the variable so later tests do not see it.
        Environment.SetEnvironmentVariable("CAMERA_IMAGE", Path.Combine(ServerData, "files", "1001", "uploadfile", "p1001.jpg"));
        try
        {
            OpenRoom();
            // The OK in the transform window is followed by the message box's cancel button, which
            // declines the upload. The picture still loads, and the floor's texture name then
            // starts with the Default marker instead of a product id.
            Do("click " + Tools + "CameraBtn", "click TransFormCanvas/OkBtn", "click MessageBoxCanvas/Box/CanelBtn");
            Assert.Equal("图片加载成功，现在可以直接铺贴", TextOf("NoticeBoxCanvas/Message"));
            Do("click JXKT110_720/floor");
            Assert.StartsWith("常规铺贴@cg01@Default", Mat("JXKT110_720/floor").mainTexture.name);
        }
        finally { Environment.SetEnvironmentVariable("CAMERA_IMAGE", null); }
    }

    [Fact]
    public void J24_AlbumWithoutPermissionOffersTheUpgradeAndWithoutPhotoFails()
    {
        // Two accounts cover the two failures. The limited account gets the upgrade prompt, and
        // its OK prints an updatepermissions request for that username. The trial account, after
        // Restart, reaches the photo button, but the pick ends in the failure message.
        Login("limited", "123456");
        Do("click Canvas/ScenePage/List/1", "click Canvas/ScenePage/List/1", "click " + Tools + "PhotoBtn");
        Assert.Equal("您的账号没有该功能权限，是否获取权限？", TextOf("MessageBoxCanvas/Box/Message"));
        Assert.Contains("a=updatepermissions&username=limited", Printed(() => Do("click MessageBoxCanvas/Box/OkBtn")));

        Restart();
        Login("trial", "123456");
        Do("click Canvas/ScenePage/List/1", "click " + Tools + "PhotoBtn");
        Assert.Equal("操作失败", Message());
    }

    [Fact]
    public void J25_BorderLineIsDrawnAndRepaved()
    {
        OpenRoom();
        // The border tool refuses to start before a product is picked, so Product is called
        // between the two clicks on its button.
        Do("click " + Tools + "BodaxianBtn");
        Assert.Equal("请先选择一款产品", Message());
        Product("1001");
        // A pointer over the floor followed by a 300 by 40 drag on the draw panel creates
        // Bodaxian0 under PublicMode(Clone), textured with the current product 1001.
        Do("click " + Tools + "BodaxianBtn", "pointer JXKT110_720/floor", "drag BodaxianCanvas/DrawPanel 300 40");
        Assert.Equal("1001", Mat("PublicMode(Clone)/Bodaxian0").mainTexture.name);
        Do("click BodaxianCanvas/CloseBtn");
        // Choosing 1002 and clicking the existing line repaves it, switching its texture name to
        // 1002 without redrawing the line.
        Product("1002");
        Do("click PublicMode(Clone)/Bodaxian0");
        Assert.Equal("1002", Mat("PublicMode(Clone)/Bodaxian0").mainTexture.name);
    }

    [Fact]
    public void J29_StoneStripDownloadsAndOpensTheOtherProductsRoom()
    {
        OpenRoom("5");
        // In room 5 the strip opens with item 1 toggled on and item 2 dimmed to alpha 0.5.
        Do("click " + C + "/ProductButtonPanel/Style");
        Assert.True(Find(Strip + "1").GetComponent<Toggle>().isOn);
        Assert.Equal(0.5f, Find(Strip + "2").GetComponent<ImageItem>().ImageBase.color.a);
        // With the server stopped, choosing item 2 fails its download. The server is started again
        // before the retry.
        StopServer();
        Do("click " + Strip + "2");
        Assert.Equal("文件下载失败", Message());
        StartServer();
        // 下载失败后点回本场景的产品, 就能再选一次
        Do("click " + Strip + "1", "click " + Strip + "2");
        // The retry opens PSB002 as the active scene, and reopening the strip there shows item 2
        // toggled on.
        Assert.Equal("PSB002", SceneManager.GetActiveScene().name);
        Do("click " + C + "/ProductButtonPanel/Style");
        Assert.True(Find(Strip + "2").GetComponent<Toggle>().isOn);
    }

    [Fact]
    public void J29_ChangedStoneRoomIsUpdatedAfterAsking()
    {
        OpenRoom("5");
        Do("click " + C + "/ProductButtonPanel/Style", "click " + Strip + "2");
        string list = Path.Combine(ServerData, "files", "1001", "xml", "psbproduct.xml");
        // PSB002's version is raised from 1 to 2 in the server's psbproduct.xml after it was
        // downloaded. After Restart and Login, choosing it again brings up the update prompt. The
        // file on disk then reads version 2 through PressData.ByteToStruct.
        File.WriteAllText(list, File.ReadAllText(list).Replace("PSB002.unity3d\" version=\"1\"", "PSB002.unity3d\" version=\"2\""));
        Restart();
        Login("trial", "123456");
        Do("click Canvas/ScenePage/List/5", "click " + C + "/ProductButtonPanel/Style", "click " + Strip + "2");
        Assert.Equal("该文件已经更新，是否需要更新？", Message());
        Assert.Equal("PSB002", SceneManager.GetActiveScene().name);
        Assert.Equal("2", PressData.ByteToStruct(File.ReadAllBytes(GlobalClass.GetScene_Path() + "/PSB002.unity3d")).Version);
    }

    [Fact]
    public void J60_PanoramaTurnsTheCameraOnlyWhileOn()
    {
        OpenRoom("3");
        var camera = Camera.main.transform;
        Do("drag OSKT130_720/floor 100 0");
        // In room 3, a 100-unit drag on the floor turns the camera to yaw 20. After QuanjingBtn is
        // clicked, the same drag leaves it at 20.
        Assert.Equal(20f, camera.eulerAngles.y, 1);
        Do("click " + C + "/QuanjingBtn", "drag OSKT130_720/floor 100 0");
        Assert.Equal(20f, camera.eulerAngles.y, 1);
    }

    [Fact]
    public void J61_VRButtonSplitsTheViewOnWideScreens()
    {
        // SCREEN sets a 1920x1080 size for the run. The first VRButton click halves the camera
        // rect width and hides Left; the second click restores the full width and Left and leaves
        // CutWindows hidden.
        Environment.SetEnvironmentVariable("SCREEN", "1920x1080");
        try
        {
            OpenRoom("3");
            Do("click " + C + "/VRButton");
            Assert.Equal(0.5f, Camera.main.rect.width);
            Assert.False(Shown(C + "/Left"));
            Do("click " + C + "/VRButton");
            Assert.Equal(1f, Camera.main.rect.width);
            Assert.True(Shown(C + "/Left"));
            Assert.False(Shown(C + "/CutWindows"));
        }
        finally { Environment.SetEnvironmentVariable("SCREEN", null); }
        // After leaving and reopening room 3 with SCREEN cleared, the VR button is not shown.
        Do("click " + Tools + "BackBtn", "click Canvas/ScenePage/List/3");
        Assert.False(Shown(C + "/VRButton"));
    }

    [Fact]
    public void J62_HotspotWalksToADownloadedRoomOnly()
    {
        string layout = Path.Combine(ServerData, "files", "1001", "xml", "layout_move.xml");
        // A hotspot that targets OSKT130_720 is appended to layout_move.xml before the room opens,
        // so room 3 gets a hotspot for its own scene.
        File.WriteAllText(layout, File.ReadAllText(layout).Replace("</xml>", "<xml title=\"留在这里\" position=\"(0.5, 1.0, 2.0)\" movescene=\"OSKT130_720\" /></xml>"));
        OpenRoom("3");
        Do("click " + C + "/MovingFocusPanel/OSKT130_720"); // 已在这个场景
        // Neither the hotspot to the current scene nor the one to the undownloaded JXKT110_720
        // leaves the waiting box up. The second one only shows the missing-file message.
        Assert.False(Shown("WaitingBoxCanvas"));
        Do("click " + C + "/MovingFocusPanel/JXKT110_720");
        Assert.Equal("场景文件不存在", Message());
        Assert.False(Shown("WaitingBoxCanvas"));
        // Going back and clicking card 1 gets JXKT110_720 onto disk. Card 3 then reopens the room
        // so the hotspot can walk there. After Back, card 3 opens OSKT130_720 again.
        Do("click " + Tools + "BackBtn", "click Canvas/ScenePage/List/1", "click Canvas/ScenePage/List/3");
        Do("click " + C + "/MovingFocusPanel/JXKT110_720");
        Assert.Equal("JXKT110_720", SceneManager.GetActiveScene().name);
        Do("click " + Tools + "BackBtn", "click Canvas/ScenePage/List/3");
        Assert.Equal("OSKT130_720", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J63_ProductHotspotOpensTheShopPageOrTheError()
    {
        OpenRoom("3");
        // Printed captures the output of the click. The shop page URL it contains carries the
        // scene and product ids as query parameters. With the server stopped, the same hotspot
        // shows the error text instead.
        string printed = Printed(() => Do("click HotSpots/1001"));
        Assert.Contains("[WebView] http://app.tileshop.example/jiajushop.php?scene_id=OSKT130_720&product_id=1001", printed);
        Assert.False(Shown(C + "/FocusWindows/Focus/ErrorText"));
        Do("click " + C + "/FocusWindows/Focus/CloseBtn");
        StopServer();
        Do("click HotSpots/1001");
        Assert.True(Shown(C + "/FocusWindows/Focus/ErrorText"));
    }
}
