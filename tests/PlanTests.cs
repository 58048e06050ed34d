/*
 * Checks plans saved from a paved room: the files written, the row in the management centre's plan
 * list, restoring the room, deleting, and the paving list with its products. SavedPlan is the
 * shared start state: the free user's paved room 1 saved and the centre opened, returning the path
 * of the first plan row. Other tests check the folder under GlobalClass.GetUserPlan_Path, the
 * record from UserDataHelper.GetPlan and the scene state after a restore. Some tests delete or
 * edit files on disk to make a restore or product lookup fail.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J42-J46: plans saved from a room, listed, opened, deleted, and their paving lists.</summary>
public class PlanTests : AppTest
{
    const string Rows = "MenuCanvas/ManageCanvas/ContentPanel/Plan/PlanPanel/Mask/List";
    const string Cart = C + "/OrderUI/OrderWindows/";

    void OpenRoom(string name, string id)
    {
        Login(name, "123456");
        // The room's library entry is clicked twice to open it, as in the other room tests.
        Do("click Canvas/ScenePage/List/" + id, "click Canvas/ScenePage/List/" + id);
    }

    /// <summary>The free user's plan of room 1 with its floor paved with 1001, then the management centre's plan list.</summary>
    string SavedPlan()
    {
        OpenRoom("free", "1");
        Product("1001");
        Do("click JXKT110_720/floor", "click " + Tools + "SavePlanBtn", "click " + Tools + "BackBtn", "click MenuCanvas/Menu/Manage");
        // The first child of the plan list is the only plan at this point, so its path is
        // returned.
        return Rows + "/" + Find(Rows).transform.GetChild(0).name;
    }

    /// <summary>
    /// Single fails unless exactly one plan folder exists, so tests that call this expect one saved
    /// plan.
    /// </summary>
    static string PlanFolder() { return Directory.GetDirectories(GlobalClass.GetUserPlan_Path()).Single(); }

    [Fact]
    public void J42_PlanIsSavedWithItsFilesAndGoesOnToTheCart()
    {
        OpenRoom("trial", "1");
        Product("1001");
        Do("click JXKT110_720/floor", "click " + Tools + "SavePlanBtn");
        Assert.True(Shown(Cart + "Product/ProductPanel/Viewport/List/1001"));
        var folder = PlanFolder();
        // The expected names are filtered by whether the file exists, so a failure shows which of
        // the four files is absent.
        Assert.Equal(new[] { "SceneImage.jpg", "floor.jpg", "paving.xml", "plan.xml" }, new[] { "SceneImage.jpg", "floor.jpg", "paving.xml", "plan.xml" }.Where(f => File.Exists(Path.Combine(folder, f))));
        Assert.Contains("<version content='4.0'/>", File.ReadAllText(Path.Combine(folder, "plan.xml")));
        // The stored record's plan_name equals the plan folder's name.
        Assert.Equal(Path.GetFileName(folder), UserDataHelper.GetPlan().Rows[0]["plan_name"]);
    }

    [Fact]
    public void J42_FreeUserSavesLocally_AnUnpavedRoomIsRefused()
    {
        OpenRoom("free", "1");
        Do("click " + Tools + "SavePlanBtn");
        Assert.Equal("必须使用一种产品才可以保存方案", Message());
        Product("1001");
        Do("click JXKT110_720/floor", "click " + Tools + "SavePlanBtn");
        // The free user gets a save notice instead of the cart, so no submit button is shown.
        Assert.Equal("方案已经保存到本地，请前往个人中心查看", TextOf("NoticeBoxCanvas/Message"));
        Assert.False(Shown(Cart + "SumbitBtn"));
    }

    [Fact]
    public void J43_PlanRowShowsNumberSceneTimeAndPicture()
    {
        var row = SavedPlan();
        Assert.Equal("方案：1", TextOf(row + "/PlanNumber"));
        Assert.Equal("JXKT110_720", TextOf(row + "/SceneNumber"));
        Assert.Equal(UserDataHelper.GetPlan().Rows[0]["plan_time"], TextOf(row + "/PlanTime"));
        // The time is stored and shown in the form yyyy-MM-dd HH:mm.
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d$", TextOf(row + "/PlanTime"));
        Assert.NotNull(Find(row + "/PlanImage").GetComponent<Image>().sprite);
        // For the free user, the row's Sumbit button is shown but not clickable.
        Assert.False(Find(row + "/Sumbit").GetComponent<Button>().interactable);
    }

    [Fact]
    public void J44_PlanRestoresTilesBlocksMedallionsAndShadow()
    {
        OpenRoom("trial", "5");
        Product("1001");
        // Room 5 is paved, then in style mode Product0 on the wall is double-clicked and set to
        // width 1.6 before style mode is left.
        Do("click PSB001/floor", "click " + C + "/StyleToggle", "click PSB001/wall01", "click PSB001/Product0/Zhuan 2",
           "type " + C + "/SetCreatWindows/ProductSet/WidthInputField 1.6", "click " + C + "/SetCreatWindows/ProductSet/CloseBtn", "click " + C + "/StyleToggle");
        Do("click " + C + "/Bottom/BottomList/Pinhua", "click " + C + "/BottomMiddle/PinhuaPanel/PinhuaButtonPanel/CreatBtn",
           "click " + C + "/BottomMiddle/PinhuaPanel/PinhuaCreatPanel/PinhuaUIList/ph01", "click " + C + "/PinhuaWindows/ApplyBtn", "click PSB001/floor");
        // The shadow is switched off and applied, so that the restore can be checked for it.
        Do("click " + Tools + "RejectButton", "click " + C + "/RejectWindows/Shadow", "click " + C + "/RejectWindows/ApplyBtn");
        Do("click " + Tools + "SavePlanBtn", "click " + Cart + "CloseBtn", "click " + Tools + "BackBtn");
        // Leaving the room unloads PSB001, so the checks after the restore see the restored state
        // and not what was left over.
        Assert.Null(GameObject.Find("PSB001"));

        Do("click MenuCanvas/Menu/Manage");
        Do("click " + Rows + "/" + Find(Rows).transform.GetChild(0).name + "/Restore");
        Assert.Equal("PSB001", SceneManager.GetActiveScene().name);
        Assert.Equal("常规铺贴@cg01@1001", Mat("PSB001/floor").mainTexture.name);
        Assert.Equal(1.6f, Find("PSB001/Product0").transform.localScale.x, 3);
        Assert.Single(PinhuaController.UserController.PinhuaList);
        Assert.False(RejectController.Init.IsEnableShadow); // 房间默认开着阴影, 方案里关了
    }

    [Fact]
    public void J44_RestoreIsRefusedForAMissingOrVIPScene()
    {
        var row = SavedPlan();
        // With plan.xml deleted, restore is refused, and the waiting box must not stay up.
        File.Delete(PlanFolder() + "/plan.xml");
        Do("click " + row + "/Restore");
        Assert.Equal("缺少文件，加载失败", Message());
        Assert.False(Shown("WaitingBoxCanvas"));
        Do("click " + Tools + "BackBtn", "click MenuCanvas/Menu/Manage");
        // With the room's scene bundle deleted, restore asks for the scene to be downloaded.
        File.Delete(GlobalClass.GetScene_Path() + "/JXKT110_720.unity3d");
        Do("click " + row + "/Restore");
        Assert.Equal("您尚未下载该方案所需的场景，请去下载", Message());

        // A plan record for scene OSKT130_720 is inserted directly. Switching to JSQManage and
        // back to Plan reloads the list so this record is first, and the free user is refused it
        // as a VIP scene.
        UserDataHelper.InsertPlan("OSKT130_720x", "OSKT130_720", "2026-12-01 10:00");
        Do("click MenuCanvas/ManageCanvas/FilterPanel/TreeView/List/JSQManage", "click MenuCanvas/ManageCanvas/FilterPanel/TreeView/List/Plan");
        Do("click " + Rows + "/" + Find(Rows).transform.GetChild(0).name + "/Restore");
        Assert.Equal("这个场景是VIP场景，暂未对免费用户开放使用", Message());
    }

    [Fact]
    public void J45_DeletedPlanLeavesNoRowFolderOrRecord()
    {
        var row = SavedPlan();
        var folder = PlanFolder();
        Do("click " + row + "/Delete");
        Assert.Equal("您确定要删除该方案吗", Message());
        Assert.False(Shown(row));
        Assert.False(Directory.Exists(folder));
        Assert.Equal(0, UserDataHelper.GetPlan().Rows.Count);
    }

    [Fact]
    public void J46_PavingListShowsTheProducts_OrThatOneIsWithdrawn()
    {
        var row = SavedPlan();
        const string Pavings = "MenuCanvas/ManageCanvas/ContentPanel/Plan/PackageWindows/ScrollView/Viewport/PavingList";
        Do("click " + row + "/ProductList");
        Assert.Equal("常规铺贴\nCG01", TextOf(Pavings + "/cg01/PavingText"));
        Assert.Equal("800X800mm", TextOf(Pavings + "/cg01/ProductList/PZ8001/ProductSize"));

        string catalogue = Path.Combine(ServerData, "files", "1001", "xml", "products_content.xml");
        // Every catalogue line with cid 1001 is dropped, and the app is restarted, so the same
        // plan's paving list reports the product as withdrawn.
        File.WriteAllText(catalogue, string.Join("\n", File.ReadAllLines(catalogue).Where(l => !l.Contains("cid=\"1001\""))));
        Restart();
        Login("free", "123456");
        Do("click MenuCanvas/Menu/Manage");
        Do("click " + Rows + "/" + Find(Rows).transform.GetChild(0).name + "/ProductList");
        Assert.Equal("该产品已经下架", TextOf(Pavings + "/cg01/Message"));
    }
}
