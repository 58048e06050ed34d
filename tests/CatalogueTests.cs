/*
 * Drives the product catalogue screens end to end through AppTest: each test logs in, clicks and
 * types by scene path, then checks which rows a list shows, the texts on screen and the XML files
 * kept by the app and by the server. Paths are built from the P, Grid, Detail, E and Form
 * prefixes, Names reads the active rows of a list, and AddOwnProduct runs the free user's
 * add-category-and-product flow up to saving. Tests that set ALBUM_IMAGE clear it in a finally,
 * since environment variables are process-wide and would reach later tests. Restart and StopServer
 * check what survives a new start and what changes offline.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J35-J40: the product catalogue, its search, trying a product in a room, my own catalogue, custom products, favourites.</summary>
public class CatalogueTests : AppTest
{
    /// <summary>
    /// Every catalogue path starts with P; Grid is the product grid and Detail the product detail
    /// panel, both under it.
    /// </summary>
    const string P = "MenuCanvas/ProductCanvas/";
    const string Grid = P + "ProductPanel/ProductPage/List";
    const string Detail = P + "ProductContent/";

    /// <summary>
    /// Logs in with the shared test password and opens the catalogue from the main menu; the trial
    /// account is the default.
    /// </summary>
    void OpenCatalogue(string name = "trial")
    {
        Login(name, "123456");
        Do("click MenuCanvas/Menu/Product");
    }

    /// <summary>
    /// Joins, in hierarchy order, the names of the direct children that are active themselves, e.g.
    /// "1001,1002"; activeSelf ignores a hidden parent, and inactive children are left out.
    /// </summary>
    static string Names(string path)
    {
        return string.Join(",", Find(path).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
    }

    [Fact]
    public void J35_SeriesTreeListsProductsAndTheDetailShowsImagesSizeAndQR()
    {
        OpenCatalogue();
        // Shown is false when Find throws, so the room list must no longer be findable once the
        // catalogue is open.
        Assert.False(Shown("Canvas/ScenePage"));
        Assert.Equal("1001,1002", Names(Grid));
        // Clicking tree nodes 9 and then 10 must narrow the grid to exactly 1003 and 1004.
        Do("click " + P + "FilterPanel/TreeView/List/9", "click " + P + "FilterPanel/TreeView/List/10");
        Assert.Equal("1003,1004", Names(Grid));

        // Node 8 is clicked again so that 1001 is back in the grid before its detail is opened.
        Do("click " + P + "FilterPanel/TreeView/List/8", "click " + Grid + "/1001");
        // The detail lists exactly three image buttons, in this order.
        Assert.Equal("product,xiaoguo1,peijian1", Names(Detail + "ButtonList/List"));
        Assert.Equal("PZ8001", TextOf(Detail + "ProductText/ProducnName"));
        Assert.Equal("800X800mm", TextOf(Detail + "ProductText/ProductSize"));
        // The QR image must have a texture once the detail is open.
        Assert.NotNull(Find(Detail + "QrCodeImage").GetComponent<RawImage>().texture);
        // Picking the third button swaps both the name and the picture for that item's own, here
        // 300 pixels wide.
        Do("click " + Detail + "ButtonList/List/peijian1");
        Assert.Equal("PJ8001", TextOf(Detail + "ProductText/ProducnName"));
        Assert.Equal(300, Find(Detail + "Image").GetComponent<Image>().sprite.texture.width);
        Do("click " + Detail + "BackBtn");
        // Back must return to the grid with 1001 still in it.
        Assert.True(Shown(Grid + "/1001"));
    }

    [Fact]
    public void J36_TextAndPictureSearchFindTheProducts()
    {
        OpenCatalogue();
        // Typing runs the search at once; "pz36" must leave exactly 1003 and 1004.
        Do("type " + P + "ProductPanel/SearchInputField pz36");
        Assert.Equal("1003,1004", Names(Grid));
        Do("type " + P + "ProductPanel/SearchInputField xyz");
        // Message reads the topmost box and closes it with OK, so the following steps start with
        // no box open.
        Assert.Equal("没有搜索到符合条件的产品！", Message());
        // 选着 300x600 系列时搜到的 PZ8001 显示它自己的系列
        Do("click " + P + "FilterPanel/TreeView/List/9", "click " + P + "FilterPanel/TreeView/List/10", "type " + P + "ProductPanel/SearchInputField 8001", "click " + Grid + "/1001");
        Assert.Equal("800x800", TextOf(Detail + "ProductText/XilieName"));
        Do("click " + Detail + "BackBtn");

        // The album picture is the server's own p1003.jpg, so the picture search must return
        // product 1003 and nothing else.
        Environment.SetEnvironmentVariable("ALBUM_IMAGE", Path.Combine(ServerData, "files", "1001", "uploadfile", "p1003.jpg"));
        try { Do("click " + P + "ProductPanel/ImageSearchBtn", "click ImageSearchCanvas/Box/PhotoBtn"); }
        finally { Environment.SetEnvironmentVariable("ALBUM_IMAGE", null); }
        Assert.Equal("1003", Names(Grid));
    }

    [Fact]
    public void J37_TryInSceneListsOnlyThatProductInTheNextRoom()
    {
        OpenCatalogue();
        // SceneBtn on the detail of 1003 sends the user back to the room list.
        Do("type " + P + "ProductPanel/SearchInputField pz36", "click " + Grid + "/1003", "click " + Detail + "SceneBtn");
        Assert.True(Shown("Canvas/ScenePage"));
        // Two clicks on the room, as in OpenRoom: one to fetch it, one to open it.
        Do("click Canvas/ScenePage/List/1", "click Canvas/ScenePage/List/1");
        // The room's product bar must hold only the product that was being tried.
        Assert.Equal("1003", Names(Products));
    }

    [Fact]
    public void J39_UploadedPhotoIsACustomProductUntilALongPressDeletesIt()
    {
        Environment.SetEnvironmentVariable("ALBUM_IMAGE", Path.Combine(ServerData, "files", "1001", "uploadfile", "p1003.jpg"));
        try
        {
            OpenRoom();
            // The photo tool reads ALBUM_IMAGE; OK on the transform window then asks whether to
            // upload.
            Do("click " + Tools + "PhotoBtn", "click TransFormCanvas/OkBtn");
            // The question is checked while the box is still open, and OK is clicked directly
            // rather than through Message.
            Assert.Equal("是否需要上传到‘自定义产品’栏目中？", TextOf("MessageBoxCanvas/Box/Message"));
            Do("click MessageBoxCanvas/Box/OkBtn");
            Assert.Equal("上传成功", TextOf("NoticeBoxCanvas/Message"));
        }
        finally { Environment.SetEnvironmentVariable("ALBUM_IMAGE", null); }

        // After the restart a single click opens room 1, since it was fetched before.
        Restart();
        Login("trial", "123456");
        Do("click Canvas/ScenePage/List/1");
        // The login records the uploaded picture under the user's path in the brand's zips.xml.
        Assert.Contains("user/trial/b1.jpg", File.ReadAllText(GlobalClass.GetBrand_FilePath() + "/zips.xml"));
        Do("click " + C + "/ProductPanel/Product/XiLie1/ScrollView/Viewport/XiLie1List/ulanredex");
        Assert.Equal("自定义1", TextOf(Products + "/u1/MainPanel/ProductName"));
        // A hold of 1.5 seconds on the row asks for deletion; Message confirms it.
        Do("hold " + Products + "/u1 1.5");
        Assert.Equal("您确定要删除该产品自定义1吗", Message());
        // Deleting must clear every copy: the row, the local picture, the local catalogue entry,
        // the zips.xml record and the server's copy of the user's catalogue.
        Assert.False(Shown(Products + "/u1"));
        Assert.False(File.Exists(GlobalClass.GetUserProduct_Path() + "/b1.jpg"));
        Assert.DoesNotContain("u1", File.ReadAllText(GlobalClass.GetUserProduct_Path() + "/products_content.xml"));
        Assert.DoesNotContain("user/trial/b1.jpg", File.ReadAllText(GlobalClass.GetBrand_FilePath() + "/zips.xml"));
        Assert.DoesNotContain("u1", File.ReadAllText(Path.Combine(ServerData, "files", "user", "trial", "products_content.xml")));
    }

    [Fact]
    public void J40_FavouritesAreAddedListedOpenedAndDeleted()
    {
        OpenCatalogue();
        // Each grid row has its own Collection button; the notice confirms the favourite.
        Do("click " + Grid + "/1001/Collection");
        Assert.Equal("收藏成功", TextOf("NoticeBoxCanvas/Message"));
        Do("click " + Grid + "/1002/Collection", "click " + P + "ProductPanel/FavoritesBtn");
        const string List = "FavoritesCanvas(Clone)/Windows/Page/List";
        var items = Names(List).Split(',');
        // Favourite rows are named "favouriteId*productId"; the part after '*' must be 1001 then
        // 1002.
        Assert.Equal(new[] { "1001", "1002" }, items.Select(n => n.Split('*')[1]));
        Do("click " + List + "/" + items[1]);
        Assert.True(Shown("ShowProductCanvas"));
        // Row names are read before deleting, so items[1] is still valid afterwards.
        Do("click " + List + "/" + items[0] + "/DeleteBtn");
        Assert.Equal("您确定要删除这个收藏吗？", Message());
        Assert.Equal(items[1], Names(List));
        // The deletion must reach the server's favorites.xml too.
        Assert.DoesNotContain("proid=\"1001\"", File.ReadAllText(State("favorites.xml")));

        // 一页8个, 删了第一页的一个, 最后一格补上第9个收藏
        string favorites = "";
        // Builds nine favourites f1 to f9: 1001 to 1004 already exist, and for i > 4 AddProduct
        // adds "101" + i, e.g. i = 5 gives product 1015 and proid "1015".
        for (int i = 1; i <= 9; i++)
        {
            if (i > 4) AddProduct("101" + i, "public");
            favorites += "<favorite id=\"f" + i + "\" username=\"trial\" brandid=\"1001\" proid=\"" + (i > 4 ? "101" : "100") + i + "\" />";
        }
        // The server state is written directly, and Restart makes the app read it afresh.
        File.WriteAllText(State("favorites.xml"), "<favorites>" + favorites + "</favorites>");
        Restart();
        OpenCatalogue();
        Do("click " + P + "ProductPanel/FavoritesBtn", "click " + List + "/f1*1001/DeleteBtn");
        Message();
        // f1 is gone, so f2 to f9 fill the first page as eight rows.
        Assert.Equal("f2*1002,f3*1003,f4*1004,f5*1015,f6*1016,f7*1017,f8*1018,f9*1019", Names(List));
    }

    [Fact]
    public void J40_FavouritesAreHiddenForFreeUsersAndOffline()
    {
        // A free user gets a message box on opening the catalogue, which Message closes.
        OpenCatalogue("free");
        Message();
        Assert.False(Shown(P + "ProductPanel/FavoritesBtn"));
        Assert.False(Shown(Grid + "/1001/Collection"));

        // The first trial login is online and leaves a cached record; the second runs with the
        // server stopped, so it is an offline login.
        Restart();
        OpenCatalogue();
        Restart();
        StopServer();
        OpenCatalogue();
        // Offline the Collection buttons are hidden, but the favourites button stays and only
        // answers with a message.
        Assert.False(Shown(Grid + "/1001/Collection"));
        Do("click " + P + "ProductPanel/FavoritesBtn");
        Assert.Equal("当前是离线登录状态，请打开网络并重新登录！", Message());
    }

    /// <summary>
    /// E is the editing window and Form the new-product form inside it.
    /// </summary>
    const string E = P + "EditProductWindows/EditProductPanel/EditProduct/";
    const string Form = E + "EditProductPanel/CreatProductPanel/";

    /// <summary>The free user adds the category 11 "我的瓷砖" (背景墙) and in it the product 1005 MY001 with the album's picture.</summary>
    void AddOwnProduct(params string[] beforeSave)
    {
        OpenCatalogue("free");
        // Only the start of the free user's message is checked.
        Assert.StartsWith("您是免费用户", Message());
        Environment.SetEnvironmentVariable("ALBUM_IMAGE", Path.Combine(ServerData, "files", "1001", "uploadfile", "b1001.jpg"));
        try
        {
            // Names a category and picks its type by the dropdown's text, adds it, selects the new
            // category 11, opens the product form, enters MY001 at 600 by 600 and opens the album
            // picture.
            Do("click " + P + "ProductPanel/EditProductBtn", "type " + E + "EditMenuPanel/MenuNameInputField 我的瓷砖", "type " + E + "EditMenuPanel/MenuTypeDropdown 背景墙",
               "click " + E + "EditMenuPanel/AddMenuBtn", "click " + E + "Menu/ScrollView/MenuList/11", "click " + E + "EditProductPanel/AddProductBtn",
               "type " + Form + "ProductName MY001", "type " + Form + "Width 600", "type " + Form + "Height 600", "click " + Form + "OpenImageBtn");
            // Steps run after the picture is chosen and before saving; with no arguments this Do
            // does nothing.
            Do(beforeSave);
            Do("click " + Form + "SaveBtn");
        }
        finally { Environment.SetEnvironmentVariable("ALBUM_IMAGE", null); }
    }

    [Fact]
    public void J38_FreeUsersOwnCategoryAndCroppedProductShowInTheCatalogueAndTheRoom()
    {
        // Opens the cutter, drags its scale handle by -100, 100 and saves the crop before the
        // product is saved.
        AddOwnProduct("click " + Form + "OpneCutBtn", "drag " + Form + "CutPanel/OriginalImage/CutRect/ScaleHandle -100 100", "click " + Form + "CutPanel/SaveBtn");
        Do("click " + E + "CloseBtn");
        // The chosen type is stored as the protype attribute, and the category is stored with
        // parentid 6 and prodiy 0.
        Assert.Contains("title=\"我的瓷砖\" parentid=\"6\" prodiy=\"0\" protype=\"beijingqiang\"", File.ReadAllText(GlobalClass.GetXml_Path() + "/products_menu.xml"));
        // Single throws unless exactly one node has cid 1005.
        var big = GlobalClass.ProductNodes.Cast<System.Xml.XmlNode>().Single(n => n.Attributes["cid"].Value == "1005").Attributes["bigthumb"].Value;
        // The saved big picture of the cropped product must be 640 pixels wide.
        Assert.Equal(640, ImageTool.LoadTexture2DByPath(GlobalClass.GetProduct_Path() + "/" + big, false).width);
        Do("click " + P + "FilterPanel/TreeView/List/11");
        Assert.Equal("1005", Names(Grid));

        // In a room, series 11 of the product bar must list the new product.
        Do("click MenuCanvas/Menu/PeiZhuan", "click Canvas/ScenePage/List/1", "click Canvas/ScenePage/List/1", "click " + C + "/ProductPanel/Product/XiLie1/ScrollView/Viewport/XiLie1List/11");
        Assert.Equal("1005", Names(Products));

        Restart();
        OpenCatalogue("free");
        // After a restart the free user's catalogue opens without the message box that the first
        // visit showed.
        Assert.False(Shown("MessageBoxCanvas"));
    }

    [Fact]
    public void J38_OwnProductsAndCategoriesAreEditedAndDeleted()
    {
        AddOwnProduct();
        // A second product without a picture is refused, and Cancel closes the form.
        Do("click " + E + "EditProductPanel/AddProductBtn", "type " + Form + "ProductName MY002", "type " + Form + "Width 600", "type " + Form + "Height 600", "click " + Form + "SaveBtn");
        Assert.Equal("请选择产品图片", Message());
        Do("click " + Form + "CancelBtn");
        // Only the width is retyped, so the stored size becomes 300X600mm.
        Do("click " + E + "EditProductPanel/ProductPanel/List/1005/EditBtn", "type " + Form + "Width 300", "click " + Form + "SaveBtn");
        Assert.Contains("size=\"300X600mm\"", File.ReadAllText(GlobalClass.GetXml_Path() + "/products_content.xml"));
        Do("click " + E + "EditProductPanel/ProductPanel/List/1005/DeleteBtn");
        Assert.Equal("确定删除该产品吗？", Message());
        Assert.DoesNotContain("cid=\"1005\"", File.ReadAllText(GlobalClass.GetXml_Path() + "/products_content.xml"));
        // EditMenuToggle switches to editing categories; deleting category 11 warns first, then
        // removes its tid from the menu file.
        Do("click " + E + "Menu/EditMenuToggle", "click " + E + "EditMenuPanel/GridView/List/11/DeleteBtn");
        Assert.Equal("该分类下的产品也会一起删除，确定删除吗？", Message());
        Assert.DoesNotContain("tid=\"11\"", File.ReadAllText(GlobalClass.GetXml_Path() + "/products_menu.xml"));
    }
}
