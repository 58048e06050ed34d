/*
 * Tests for the scene library shown after Login. Cards reads the list under Canvas/ScenePage/List
 * as a comma-joined string of active card names in order, and filters, tabs, sorting, search,
 * favourites, paging and the download queue are all checked against it. ServerScenes rewrites the
 * server's scene.xml before Login, so the catalogue fetched at login holds the changed rows.
 * Restart followed by Login checks what survives. Dispose clears NETWORK before the base disposal,
 * so a failed assertion in the download test cannot leave the variable set.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>J9-J12, J41 and the calculator: the scene library (scene PeiZhuan) after a login.</summary>
public class SceneLibraryTests : AppTest
{
    const string List = "Canvas/ScenePage/List";

    /// <summary>The scene ids of the cards shown, in order.</summary>
    static string Cards()
    {
        // Only children whose activeSelf is true count, so cards hidden by filters or paging drop
        // out. An empty list gives the empty string that several asserts compare against.
        return string.Join(",", Find(List).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
    }

    void Filter(params string[] toggles)
    {
        // Opens the filter panel, clicks each given toggle path in argument order, then closes the
        // panel. With no arguments it only opens and closes the panel.
        Do("click Canvas/FilterBtn");
        foreach (var t in toggles) Do("click Canvas/FilterPanel/" + t);
        Do("click Canvas/FilterPanel/CloseBtn");
    }

    /// <summary>Scene rows of the brand's catalogue on the server, before the login downloads it.</summary>
    void ServerScenes(System.Func<string, string> change)
    {
        var file = Path.Combine(ServerData, "files/1001/xml/scene.xml");
        // Reads the whole file, passes its text through change and writes the result back. A
        // replacement that finds nothing leaves the file unchanged, and nothing here restores the
        // original afterwards.
        File.WriteAllText(file, change(File.ReadAllText(file)));
    }

    public override void Dispose()
    {
        Environment.SetEnvironmentVariable("NETWORK", null);
        base.Dispose();
    }

    [Fact]
    public void J9_FiltersSortsAndTabsNarrowTheList()
    {
        Login("trial", "123456");
        // The default order is 3,2,1,5, and the Hot sort gives 2,1,3,5. Filters combine: category
        // 302 leaves 2 and 3, function 101 on top leaves 3, and resetting both to all while
        // picking space style 202 leaves 2.
        Assert.Equal("3,2,1,5", Cards());
        Assert.False(Shown("Canvas/FilterPanel"));
        Do("click Canvas/ExtraList/Hot");
        Assert.Equal("2,1,3,5", Cards());
        Filter("ScenePanel/ProductCateList/302");
        Assert.Equal("2,3", Cards());
        Filter("ScenePanel/FunctionList/101");
        Assert.Equal("3", Cards());
        Filter("ScenePanel/FunctionList/all", "ScenePanel/ProductCateList/all", "ScenePanel/SpaceStyleList/202");
        Assert.Equal("2", Cards());
        Filter("ScenePanel/SpaceStyleList/all");
        // The VR list keeps only card 3.
        Do("click Canvas/ExtraList/VR");
        Assert.Equal("3", Cards());

        Do("click Canvas/Tabs/HuXing");
        // The HuXing tab lists card 4, which the scene tab never shows.
        Assert.Equal("4", Cards());
        Do("click Canvas/Tabs/House");
        // City 702 on the house tab empties the list and shows EmptyNotice. City 701 fills
        // HouseList with just all and 801, and picking 801 shows card 4.
        Filter("HousePanel/CityList/702");
        Assert.Equal("", Cards());
        Assert.True(Shown("Canvas/ScenePage/EmptyNotice"));
        Do("click Canvas/FilterBtn", "click Canvas/FilterPanel/HousePanel/CityList/701");
        Assert.Equal("all,801", string.Join(",", Find("Canvas/FilterPanel/HousePanel/HouseList").transform.Cast<Transform>().Select(t => t.name)));
        Do("click Canvas/FilterPanel/HousePanel/HouseList/801", "click Canvas/FilterPanel/CloseBtn");
        Assert.Equal("4", Cards());
        Filter("HousePanel/CityList/702");
        // 户型页不按楼盘页选的城市筛选
        Do("click Canvas/Tabs/HuXing");
        Assert.Equal("4", Cards());
        Do("click Canvas/Tabs/Scene");
        // The Scene tab shows the default order 3,2,1,5 again despite the earlier Hot click.
        Assert.Equal("3,2,1,5", Cards());
    }

    [Fact]
    public void J9_VipScenesAreAFilterOnlyForFreeUsers()
    {
        // The trial account sees the state list but not the VIP toggle. The free account has the
        // toggle, and turning it on leaves 2,1,5, dropping card 3, the VIP scene refused to free
        // users in J11.
        Login("trial", "123456");
        Do("click Canvas/FilterBtn");
        Assert.True(Shown("Canvas/FilterPanel/ScenePanel/StateList"));
        Assert.False(Shown("Canvas/FilterPanel/ScenePanel/VIPToggle"));
        Restart();
        Login("free", "123456");
        Filter("ScenePanel/VIPToggle");
        Assert.Equal("2,1,5", Cards());
    }

    [Fact]
    public void J10_TextSearchFindsByKeywordOrTextAndTellsWhenNothingMatches()
    {
        Login("trial", "123456");
        // A keyword finds card 2, and JXKT finds card 1. A search with no match empties the list
        // and sets EmptyNotice's text, and an empty query restores all four cards.
        Do("type Canvas/SearchInputField 卧室");
        Assert.Equal("2", Cards());
        Do("type Canvas/SearchInputField JXKT");
        Assert.Equal("1", Cards());
        Assert.False(Shown("Canvas/ScenePage/EmptyNotice"));
        Do("type Canvas/SearchInputField 书房");
        Assert.Equal("", Cards());
        Assert.Equal("没有找到符合条件的场景", TextOf("Canvas/ScenePage/EmptyNotice"));
        Do("type Canvas/SearchInputField ");
        Assert.Equal("3,2,1,5", Cards());
    }

    [Fact]
    public void J11_FreeUserIsRefusedAVipScene_OthersDownloadAndOpenIt()
    {
        Login("free", "123456");
        // A free user's click on VIP card 3 is refused with a message, and no scene file is
        // written.
        Do("click " + List + "/3");
        Assert.Equal("这个场景是VIP场景，暂未向免费用户开放使用", Message());
        Assert.False(File.Exists(Path.Combine(AppData, "Files/scene/OSKT130_720.unity3d")));

        Restart();
        Login("trial", "123456");
        // For trial, the first click only downloads: the state reads downloaded and a .version
        // file next to the scene holds 2. The second click opens the scene, hides the page and the
        // waiting box, records OpenSceneName and HideSceneName, and counts one use in
        // sceneuse.xml.
        Do("click " + List + "/3");
        Assert.Equal("已下载", TextOf(List + "/3/State"));
        Assert.Equal("2", File.ReadAllText(Path.Combine(AppData, "Files/scene/OSKT130_720.unity3d.version")));
        Do("click " + List + "/3");
        Assert.Equal("OSKT130_720", SceneManager.GetActiveScene().name);
        Assert.True(Shown("OSKT130_720/floor"));
        Assert.False(Shown("Canvas/ScenePage"));
        Assert.False(Shown("WaitingBoxCanvas"));
        Assert.Equal("OSKT130_720", GlobalClass.OpenSceneName);
        Assert.Equal("PeiZhuan", GlobalClass.HideSceneName);
        Assert.Contains("id=\"3\" usenum=\"1\"", File.ReadAllText(State("sceneuse.xml")));
    }

    [Fact]
    public void J11_ANewerSceneVersionIsOfferedAsAnUpdate()
    {
        Login("trial", "123456");
        Do("click " + List + "/1");
        Assert.Equal("已下载", TextOf(List + "/1/State"));
        // JXKT110_720's scene_version is raised from 1 to 5 on the server after the download.
        // After Restart and Login, card 1 shows the update state, and clicking it rewrites the
        // local version file to 5.
        ServerScenes(x => x.Replace("scene_version=\"1\" scene_url=\"http://app.tileplanner.example/files/scenes/JXKT110_720", "scene_version=\"5\" scene_url=\"http://app.tileplanner.example/files/scenes/JXKT110_720"));
        Restart();
        Login("trial", "123456");
        Assert.Equal("更新", TextOf(List + "/1/State"));
        Do("click " + List + "/1");
        Assert.Equal("5", File.ReadAllText(Path.Combine(AppData, "Files/scene/JXKT110_720.unity3d.version")));
    }

    [Fact]
    public void J12_QueueStopDeleteSurvivesRestartAndShowsFailures()
    {
        // JXWS90_720's URL is pointed at a missing file, so card 2's download fails later in this
        // test.
        ServerScenes(x => x.Replace("files/scenes/JXWS90_720.unity3d", "files/scenes/missing.unity3d"));
        Login("trial", "123456");
        // 点击后不等下载完成: 第一个在下载, 第二个排队
        Program.Run("click " + List + "/1");
        Program.Run("click " + List + "/3");
        Assert.Equal("下载中", TextOf(List + "/1/State"));
        Assert.Equal("等待中", TextOf(List + "/3/State"));
        Program.Run("click Canvas/DownListBtn");
        // Stop puts both rows back to waiting and offers Start. Deleting row 3 removes it from the
        // queue and returns card 3 to the plain download state. Card 1 stays in DownList.xml with
        // no scene file yet.
        Do("click DownListCanvas(Clone)/UI/Window/Bottom/StopBtn");
        const string Rows = "DownListCanvas(Clone)/UI/Window/ScrollView/Viewport/Content/";
        Assert.Equal("等待中...", TextOf(Rows + "1/State"));
        Assert.Equal("等待中...", TextOf(Rows + "3/State"));
        Assert.True(Shown("DownListCanvas(Clone)/UI/Window/Bottom/StartBtn"));
        Do("click " + Rows + "3/Edit/DeleteBtn");
        Assert.False(Shown(Rows + "3"));
        Assert.Equal("下载", TextOf(List + "/3/State"));
        Assert.Contains("id=\"1\"", File.ReadAllText(Path.Combine(AppData, "Files/DownList.xml")));
        Assert.False(File.Exists(Path.Combine(AppData, "Files/scene/JXKT110_720.unity3d")));

        // 重启后队列接着下载
        Restart();
        Login("trial", "123456");
        // After Restart and Login the saved queue finishes: JXKT110_720 is on disk and
        // DownList.xml holds no ids.
        Assert.True(File.Exists(Path.Combine(AppData, "Files/scene/JXKT110_720.unity3d")));
        Assert.DoesNotContain("id=", File.ReadAllText(Path.Combine(AppData, "Files/DownList.xml")));
        Assert.Equal("已下载", TextOf(List + "/1/State"));

        // 移动数据: 先问是否下载, 取消就只排队, 确定才下载
        Environment.SetEnvironmentVariable("NETWORK", "mobile");
        Do("click " + List + "/3");
        Assert.Equal("您当前使用的是移动数据连接，需要耗费流量，是否要开启下载？", TextOf("MessageBoxCanvas/Box/Message"));
        Do("click MessageBoxCanvas/Box/CanelBtn", "click Canvas/DownListBtn");
        Assert.Equal("等待中", TextOf(List + "/3/State"));
        Assert.Equal("等待中...", TextOf(Rows + "3/State"));
        Do("click DownListCanvas(Clone)/UI/Window/Bottom/StartBtn");
        // The second prompt comes from the queue's Start button, not from the card. After it, card
        // 3 reads downloaded and its row has left the queue.
        Assert.Equal("您当前使用的是移动数据连接，需要耗费流量，是否要开启下载？", Message());
        Assert.Equal("已下载", TextOf(List + "/3/State"));
        Assert.False(Shown(Rows + "3"));
        Do("click DownListCanvas(Clone)/UI/Window/Title/Close");
        // NETWORK is cleared here as well as in Dispose, so the remaining clicks run without the
        // prompt.
        Environment.SetEnvironmentVariable("NETWORK", null);

        Do("click " + List + "/2", "click Canvas/DownListBtn");
        // Card 2 hits the missing URL set at the start. Its row shows failure, and the queue shows
        // Start instead of Stop.
        Assert.Equal("下载失败！", TextOf(Rows + "2/State"));
        Assert.True(Shown("DownListCanvas(Clone)/UI/Window/Bottom/StartBtn"));
        Assert.False(Shown("DownListCanvas(Clone)/UI/Window/Bottom/StopBtn"));
        Do("click DownListCanvas(Clone)/UI/Window/Title/Close");
        Assert.False(Shown("DownListCanvas(Clone)"));
        // 失败的留在队尾, 之后加的照样下载
        Do("click " + List + "/5");
        Assert.Equal("已下载", TextOf(List + "/5/State"));
    }

    [Fact]
    public void J41_FavouriteMarksFilterTheListAndSurviveARestart()
    {
        Login("trial", "123456");
        // Cards 2 and 1 are marked, and the Favorites filter then shows just those two in list
        // order. Unmarking 2 drops it at once. After Restart, card 1's toggle is still on and the
        // filter still yields 1.
        Do("click " + List + "/2/Favorites", "click " + List + "/1/Favorites");
        Filter("ScenePanel/StateList/Favorites");
        Assert.Equal("2,1", Cards());
        Do("click " + List + "/2/Favorites");
        Assert.Equal("1", Cards());
        Restart();
        Login("trial", "123456");
        Assert.True(Find(List + "/1/Favorites").GetComponent<UnityEngine.UI.Toggle>().isOn);
        Filter("ScenePanel/StateList/Favorites");
        Assert.Equal("1", Cards());
    }

    [Fact]
    public void PagesTurnAndARemovedCardIsFilledFromTheNextPage()
    {
        // Ids 10 to 17 add eight scenes before the closing note tag, each with fields built from
        // its id. All eight, plus 1, 2 and 3, are written into trial's SceneCollection.xml before
        // login.
        var ids = Enumerable.Range(10, 8).Select(i => i.ToString()).ToArray();
        ServerScenes(x => x.Replace("</note>", string.Concat(ids.Select(i => "<xml id=\"" + i + "\" scene_number=\"S" + i
            + "\" scene_image=\"1001/sceneimages/JXKT110_720.jpg\" scene_path=\"scene/S" + i + ".unity3d\" scene_time=\"2025-01-" + i + "\" />")) + "</note>"));
        var user = Directory.CreateDirectory(Path.Combine(AppData, "User/trial")).FullName;
        File.WriteAllText(Path.Combine(user, "SceneCollection.xml"), "<note>" + string.Concat(ids.Concat(new[] { "1", "2", "3" }).Select(i => "<xml id=\"" + i + "\"/>")) + "</note>");
        Login("trial", "123456");
        // With twelve cards, page one holds eight (3,2,1,5 and then 17 down to 14) and page two
        // holds the other four. Next on the last page changes nothing, and ProBtn returns to page
        // one.
        Assert.Equal("3,2,1,5,17,16,15,14", Cards());
        Do("click Canvas/ScenePage/NextBtn");
        Assert.Equal("13,12,11,10", Cards());
        Do("click Canvas/ScenePage/NextBtn");
        Assert.Equal("13,12,11,10", Cards());
        Do("click Canvas/ScenePage/ProBtn");
        Assert.Equal("3,2,1,5,17,16,15,14", Cards());

        Filter("ScenePanel/StateList/Favorites");
        Do("click " + List + "/2/Favorites");
        // Eleven cards are collected (not 5). Unmarking 2 leaves ten, so 13 and 12 move up to fill
        // page one's eight slots. On page two, unmarking 11 and 10 empties that page and the list
        // shows page one again. Card 10 also leaves the collection file.
        Assert.Equal("3,1,17,16,15,14,13,12", Cards());
        Do("click Canvas/ScenePage/NextBtn", "click " + List + "/11/Favorites", "click " + List + "/10/Favorites");
        Assert.Equal("3,1,17,16,15,14,13,12", Cards());
        Assert.DoesNotContain("id=\"10\"", File.ReadAllText(Path.Combine(user, "SceneCollection.xml")));
    }
}
