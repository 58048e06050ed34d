/*
 * Drives the app through scripted UI steps to check the order cart, customer records, the
 * management centre's menu and sections, template management, the tile calculator and cache
 * clearing. Each test starts from Login or OpenRoom, runs step strings through Do against scene
 * paths, and reads the result back with Message, TextOf, Shown and Find. The private helpers
 * OpenCart, Manage and SubmitOrder hold the step sequences that several tests share. Some tests
 * also read or edit the state files reached through State, to check what the app stored rather
 * than only what it shows.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J47-J54: the cart and orders, customers, the management centre's sections, templates, calculator, cache.</summary>
public class ManagementTests : AppTest
{
    /// <summary>
    /// These prefixes are joined to the rest of a scene path, so each ends in a slash; where the
    /// list object itself is looked up, as with Menu in J51, the slash is trimmed off first.
    /// </summary>
    const string Cart = C + "/OrderUI/OrderWindows/";
    const string Address = Cart + "Other/Address/";
    const string Menu = "MenuCanvas/ManageCanvas/FilterPanel/TreeView/List/";
    const string Content = "MenuCanvas/ManageCanvas/ContentPanel/";

    /// <summary>trial's plan of room 1 with the floor paved with 1001: the room's cart is open.</summary>
    void OpenCart()
    {
        // The cart only appears once the plan is saved, and saving needs a paved surface, so the
        // floor is paved with 1001 before SavePlanBtn is clicked.
        OpenRoom();
        Product("1001");
        Do("click JXKT110_720/floor", "click " + Tools + "SavePlanBtn");
    }

    void Manage(string name, string section)
    {
        // For an account without the section's permission, the section click raises a permission
        // prompt instead of opening it; J51 reads that prompt with Message.
        Login(name, "123456");
        Do("click MenuCanvas/Menu/Manage", "click " + Menu + section);
    }

    [Fact]
    public void J48_ConsigneeIsAddedAsCustomer_EditedAndPickedFromTheList()
    {
        OpenCart();
        // Confirming the consignee first asks whether to add it to the customer list and then
        // reports that it was added, so the two Message reads must come in that order.
        Do("type " + Address + "AddressEditor/NameInputField 张三", "type " + Address + "AddressEditor/PhoneInputField 13900000000",
           "type " + Address + "AddressEditor/AddressInputField 北京路1号", "click " + Address + "AddressEditor/OkBtn");
        Assert.Equal("是否将信息添加到客户列表？", Message());
        Assert.Equal("客户添加成功", Message());
        Assert.Equal("姓名：张三    联系电话：13900000000\n地址：北京路1号", TextOf(Address + "AddressInformation/AddressText"));

        Do("click " + Address + "AddressInformation/EditBtn", "click " + Address + "AddressEditor/SelectCustomerBtn");
        const string Row = "CustomerCanvas/CustomerPage/List/1/";
        // The first customer row is dragged sideways before its edit button is clicked; the new
        // address is saved on the customer record, not typed into the cart.
        Do("drag CustomerCanvas/CustomerPage/List/1 -150 0", "click " + Row + "ButtonPanel/EditBtn", "type " + Row + "CustomerEdit/AddressInputField 上海路2号", "click " + Row + "CustomerEdit/SaveBtn");
        Assert.Equal("保存成功", Message());
        // Selecting the edited customer copies its updated address into the cart's address text,
        // and customers.xml on disk holds the new address as well.
        Do("click " + Row + "CustomerInformation/SelectBtn");
        Assert.Equal("姓名：张三    联系电话：13900000000\n地址：上海路2号", TextOf(Address + "AddressInformation/AddressText"));
        Assert.Contains("上海路2号", File.ReadAllText(State("customers.xml")));
    }

    [Fact]
    public void J51_SectionsFollowTheMenuRoleAndPermissions()
    {
        Manage("free", "DIYMode");
        // The free account gets a permission prompt for DIYMode, yet its menu still lists exactly
        // these three sections, in this order.
        Assert.Equal("您的账号没有该功能权限，是否获取权限？", Message());
        Assert.Equal("Plan,DIYMode,JSQManage", string.Join(",", Find(Menu.TrimEnd('/')).transform.Cast<Transform>().Select(t => t.name)));
        // Restart puts the app back to its start state between accounts, so each login sees its
        // own menu.
        Restart();
        Manage("trial", "DIYMode");
        Assert.True(Shown(Content + "DIYMode"));
        Assert.True(Shown(Menu + "Order"));
        Restart();
        // The limited account is refused as soon as the centre opens, before any section is
        // chosen, and the Plan content stays hidden.
        Login("limited", "123456");
        Do("click MenuCanvas/Menu/Manage");
        Assert.Equal("您的账号没有该功能权限，是否获取权限？", Message());
        Assert.False(Shown(Content + "Plan"));
    }

    [Fact]
    public void J52_AddedTemplateIsTheRoomsOnlyTemplate_RemovedOnlyAboveTen()
    {
        Manage("trial", "DIYMode");
        // Adding cg02 and then filtering with IsSelect shows the selected templates, and with one
        // selected template the delete is refused.
        Do("click " + Content + "DIYMode/Square/List/cg02/AddBtn", "click " + Content + "DIYMode/Bottom/IsSelect");
        Assert.True(Shown(Content + "DIYMode/Square/List/cg02"));
        Do("click " + Content + "DIYMode/Square/List/cg02/DeleteBtn");
        Assert.Equal("每个类型最少需要10个以上才可以删除", Message());

        // Back in a room, the convention list offers only the templates selected in the centre,
        // here just cg02.
        Do("click MenuCanvas/Menu/PeiZhuan", "click Canvas/ScenePage/List/1", "click Canvas/ScenePage/List/1", "click " + C + "/Bottom/BottomList/Convention");
        Assert.Equal("cg02", string.Join(",", Find(C + "/BottomMiddle/ConventionPanel/ConventionList").transform.Cast<Transform>().Select(t => t.name)));

        // 同一类型超过10个才可以删除
        Do("click " + Tools + "BackBtn", "click MenuCanvas/Menu/Manage", "click " + Menu + "DIYMode", "click " + Content + "DIYMode/Bottom/All");
        // The ten templates added here plus cg02 make eleven of type Convention. Deleting cg02
        // brings the count to 10, so the next delete, of cg03, is refused because more than ten
        // are needed.
        foreach (var n in new[] { "cg01", "cg03", "cg04", "cg05", "cg06", "cg07", "cg08", "cg09", "cg10", "cg11" })
            Do("click " + Content + "DIYMode/Square/List/" + n + "/AddBtn");
        Do("click " + Content + "DIYMode/Bottom/IsSelect", "click " + Content + "DIYMode/Square/List/cg02/DeleteBtn");
        Assert.Equal("您确定要删除该模型吗", Message());
        Assert.False(Shown(Content + "DIYMode/Square/List/cg02"));
        Assert.Equal(10, UserDataHelper.GetModeSumByType("Convention"));
        Do("click " + Content + "DIYMode/Square/List/cg03/DeleteBtn");
        Assert.Equal("每个类型最少需要10个以上才可以删除", Message());
        // Under the All filter the deleted cg02 is still listed, with its add button offered
        // again.
        Do("click " + Content + "DIYMode/Bottom/All");
        Assert.True(Shown(Content + "DIYMode/Square/List/cg02/AddBtn"));
    }

    [Fact]
    public void J53_CalculatorCountsWholeTiles_WrongSizeIsRefused()
    {
        Login("trial", "123456");
        // Whole tiles are counted per side: 3300 / 600 = 5.5 rounds up to 6 and 3000 / 600 = 5,
        // giving 6 × 5 = 30. Dividing the areas instead would give 27.5, so the expected 30 fixes
        // the per-side rounding.
        Do("click Canvas/JSQBtn", "type JSQCanvas/Box/RoomLength 3.3", "type JSQCanvas/Box/RoomWidth 3",
           "type JSQCanvas/Box/TileLength 600", "type JSQCanvas/Box/TileWidth 600", "click JSQCanvas/Box/CalculateBtn");
        Assert.Equal("需要瓷砖：30块", TextOf("JSQCanvas/Box/Result"));
        // A zero tile width is refused, and the refusal replaces the count in the same result
        // text.
        Do("type JSQCanvas/Box/TileWidth 0", "click JSQCanvas/Box/CalculateBtn");
        Assert.Equal("请输入正确的尺寸", TextOf("JSQCanvas/Box/Result"));
        Do("click JSQCanvas/Box/CloseBtn");
        Assert.False(Shown("JSQCanvas"));
    }

    [Fact]
    public void J54_ClearingTheCacheEmptiesTemp()
    {
        Manage("trial", "Plan");
        // A file written into the temp folder must be gone after the cache is cleared.
        File.WriteAllText(GlobalClass.GetApp_Temp() + "/x.tmp", "x");
        Do("click MenuCanvas/ManageCanvas/ClearCacheBtn");
        Assert.Equal("清理完毕", Message());
        Assert.False(File.Exists(GlobalClass.GetApp_Temp() + "/x.tmp"));
    }

    [Fact]
    public void J47_CartTotalsItsLinesAndSubmitsTheOrder()
    {
        OpenCart();
        const string Line = Cart + "Product/ProductPanel/Viewport/List/1001/";
        // The total reads 250.00, which matches price 100 × quantity 2 after one Add, plus 50 of
        // expenses. The note's text is checked again after submit.
        Do("type " + Line + "PriceInputField 100", "click " + Line + "Add", "type " + Line + "NoteInputField 客厅$2", "type " + Cart + "Other/Expenses/ExpensesInputField 50");
        Assert.Equal("250.00", TextOf(Cart + "Other/Total/TotalText"));
        // A second product, 1002, is added through the product viewer and then removed after a
        // delete confirmation, which leaves 1001 as the only line.
        Do("click " + Cart + "Product/ProductEditor/AddProductBtn", "click ProductViewerCanvas(Clone)/Windows/ProductPage/List/1002", "click ProductViewerCanvas(Clone)/Windows/AddBtn",
           "click " + Cart + "Product/ProductEditor/DeleteProductBtn", "click " + Cart + "Product/ProductPanel/Viewport/List/1002/DeletePanel/DeleteBtn");
        Assert.Equal("您确定要从列表中删除该产品吗？", Message());
        Assert.False(Shown(Cart + "Product/ProductPanel/Viewport/List/1002"));
        // Submitting before the delivery details are set is refused.
        Do("click " + Cart + "SumbitBtn");
        Assert.Equal("请确定收货信息", Message());

        // Choosing delivery way 1, entering the consignee and answering CanelBtn to the
        // add-as-customer question lets the next submit go through.
        Do("click " + Cart + "Other/Way/1", "type " + Address + "AddressEditor/NameInputField 张三", "type " + Address + "AddressEditor/PhoneInputField 13900000000",
           "type " + Address + "AddressEditor/AddressInputField 北京路1号", "click " + Address + "AddressEditor/OkBtn", "click MessageBoxCanvas/Box/CanelBtn", "click " + Cart + "SumbitBtn");
        Assert.StartsWith("订单提交成功。\n订单编号是：", Message());
        var order = File.ReadAllText(State("orders.xml"));
        Assert.Contains("1001", order);
        // The note typed as 客厅$2 is stored in the order's remaks attribute as 客厅2, without the $.
        Assert.Contains("remaks=\"客厅2\"", order);
        Assert.False(Shown(Cart + "SumbitBtn"));
    }

    [Fact]
    public void J49_OrderPictureIsSavedToTheAlbum()
    {
        OpenCart();
        Do("click " + Cart + "Product/SaveImageBtn");
        // This confirmation is read from the notice box with TextOf, not through Message.
        Assert.Equal("图片已经保存到相册中", TextOf("NoticeBoxCanvas/Message"));
        // Exactly one picture file must land in the Album folder.
        Assert.Single(Directory.GetFiles(Path.Combine(AppData, "Album")));
    }

    /// <summary>A plan of the open room goes through the cart as an order for this consignee.</summary>
    void SubmitOrder(string name, string price)
    {
        // Each call saves the open room's plan again, which opens the cart, so the floor must
        // already be paved. Each call then submits one order priced at the given value.
        Do("click " + Tools + "SavePlanBtn", "type " + Cart + "Product/ProductPanel/Viewport/List/1001/PriceInputField " + price,
           "type " + Address + "AddressEditor/NameInputField " + name, "type " + Address + "AddressEditor/PhoneInputField 13900000000",
           "type " + Address + "AddressEditor/AddressInputField 北京路1号", "click " + Address + "AddressEditor/OkBtn", "click MessageBoxCanvas/Box/CanelBtn", "click " + Cart + "SumbitBtn");
        // The submit result is read but not checked; the caller only looks at the stored orders.
        Message();
    }

    [Fact]
    public void J50_OrdersAreListedSearchedOpenedAndDeleted_TheRowsLeftKeepTheirOrders()
    {
        OpenRoom();
        Product("1001");
        Do("click JXKT110_720/floor");
        SubmitOrder("张三", "10");
        SubmitOrder("李四", "20");
        SubmitOrder("王五", "30");
        var orders = new System.Xml.XmlDocument();
        orders.Load(State("orders.xml"));
        ((System.Xml.XmlElement)orders.SelectSingleNode("//*[@sname='王五']")).SetAttribute("state", "2"); // 商家已收款
        orders.Save(State("orders.xml"));
        Do("click " + Tools + "BackBtn", "click MenuCanvas/Menu/Manage", "click " + Menu + "Order", "click " + Menu + "allOrder");
        const string List = Content + "OrderManage/OrderWindows/Mask/List";
        var rows = Find(List).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToArray();
        // Rows are listed newest first, in reverse order of submission.
        Assert.Equal(new[] { "姓名：王五", "姓名：李四", "姓名：张三" }, rows.Select(r => r.Find("Information/CustomerNameText").GetComponent<Text>().text));
        Assert.False(rows[0].Find("Edit/DeleteBtn").gameObject.activeSelf);

        // Typing a name into the search field leaves one active row. Clearing the field and
        // picking the 0Order filter follows.
        Do("type " + Content + "OrderManage/OrderWindows/SelectInputField 张三");
        Assert.Equal(1, Find(List).transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));
        Do("type " + Content + "OrderManage/OrderWindows/SelectInputField", "click " + Menu + "0Order");
        var first = Find(List).transform.GetChild(0).name;
        // Deleting the first row under 0Order asks for confirmation and then reports success, and
        // a different row moves to the top.
        Do("click " + List + "/" + first + "/Edit/DeleteBtn");
        Assert.Equal("您确定要删除该订单吗？", Message());
        Assert.Equal("删除成功", Message());
        var left = Find(List).transform.GetChild(0);
        Assert.NotEqual(first, left.name);
        // With the server stopped, opening the remaining order's details reports a connection
        // error and must not leave the waiting box up.
        StopServer();
        Do("click " + List + "/" + left.name + "/Edit/InformationBtn");
        Assert.Equal("网络连接错误", Message());
        Assert.False(Shown("WaitingBoxCanvas"));
        StartServer();
        Do("click " + Content + "OrderManage/OrderInformation/CloseBtn");
        Do("click " + List + "/" + left.name + "/Edit/InformationBtn");
        // Once the server is back, the same row opens with price 10, the price given to 张三's
        // order, so the row kept its own order after the delete.
        Assert.Equal("10", TextOf(Content + "OrderManage/OrderInformation/OrderPanel/Product/ProductPanel/Viewport/List/1001/PeiceText"));
        Do("click " + Content + "OrderManage/OrderInformation/PavingBtn");
        Assert.True(Shown(Content + "OrderManage/PackageWindows/ScrollView/Viewport/PavingList/cg01"));
    }

    [Fact]
    public void J47_PlanRowSumbitFillsTheManagementCart()
    {
        OpenRoom();
        Product("1001");
        // The cart that appears on save is closed, and the room is left for the centre, whose
        // first plan row's Sumbit then fills the centre's own cart with 1001.
        Do("click JXKT110_720/floor", "click " + Tools + "SavePlanBtn", "click " + Cart + "CloseBtn", "click " + Tools + "BackBtn", "click MenuCanvas/Menu/Manage");
        const string Rows = Content + "Plan/PlanPanel/Mask/List";
        Do("click " + Rows + "/" + Find(Rows).transform.GetChild(0).name + "/Sumbit");
        Assert.True(Shown(Content + "Plan/OrderWindows/Product/ProductPanel/Viewport/List/1001"));
    }
}
