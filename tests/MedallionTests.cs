using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J31-J34: medallions (拼花), combinations and corner + border sets.</summary>
public class MedallionTests : AppTest
{
    const string Panel = C + "/BottomMiddle/PinhuaPanel/";
    const string W = C + "/PinhuaWindows/";
    const string Cmb = C + "/BottomMiddle/CombinationPanel/";

    /// <summary>The medallions placed in the room.</summary>
    static GameObject[] Placed()
    {
        // Only root objects count, so any PinhuaTypeObject on a child of a medallion is left out.
        return Object.FindObjectsOfType<PinhuaTypeObject>().Where(p => p.transform.parent == null).Select(p => p.gameObject).ToArray();
    }

    /// <summary>Opens the room and the medallion template's window.</summary>
    void Make(string template)
    {
        OpenRoom();
        NewMedallion(template);
    }

    /// <summary>ph01 with tile 1002 in the middle, 0.2 m borders, turned once, placed on the floor.</summary>
    GameObject PlaceMedallion()
    {
        Make("ph01");
        Do("click " + W + "DefaultPanel/TextureList/Huapian");
        Product("1002");
        // Order matters: the middle slot is chosen before the product, the 0.2 border and one turn
        // are set before ApplyBtn, and the floor click is what places it.
        Do("click " + W + "DefaultPanel/BorderWidth/0.2", "click " + W + "DefaultPanel/RotationBtn", "click " + W + "ApplyBtn", "click JXKT110_720/floor");
        return Placed().Single();
    }

    [Fact]
    public void J31_MedallionIsMadeThenPlacedWithAClickOnTheFloor()
    {
        var medallion = PlaceMedallion();
        Assert.StartsWith("ph01*", medallion.name);
        var middle = Mat(medallion.name + "/centen");
        Assert.Equal("1002", middle.mainTexture.name);
        // One turn sets _Angle to 0.786, about a quarter of pi.
        Assert.Equal(0.786f, middle.GetFloat("_Angle"));
        // The corner piece's local x scale equals the chosen border width of 0.2.
        Assert.Equal(0.2f, Find(medallion.name + "/leftup").transform.localScale.x, 3);

        Do("click " + C + "/Bottom/BottomList/Pinhua", "click " + Panel + "PinhuaButtonPanel/ManageBtn");
        // The management list shows the medallion as a 120-pixel-wide thumbnail.
        Assert.Equal(120, Find(Panel + "PinhuaManagePanel/PinhuaManageUIList/" + medallion.name + "/PinhuaImage").GetComponent<RawImage>().texture.width);

        // 两圈波打线的拼花: 中间段的贴图按它改过的长度铺
        NewMedallion("ph02");
        // For a 1200 by 2000 mm ph02, each middle segment's texture scale must equal its local x
        // scale divided by 0.8, the tile size. For example, a segment scaled to 1.2 would show 1.5
        // tiles.
        Do("type " + W + "DefaultPanel/Width 1200", "type " + W + "DefaultPanel/Height 2000", "click " + W + "ApplyBtn", "click JXKT110_720/floor");
        string two = Placed().Single(p => p.name.StartsWith("ph02*")).name;
        foreach (var side in new[] { "/centenupcenten", "/centenleftcenten" })
            Assert.Equal(Find(two + side).transform.localScale.x / 0.8f, Mat(two + side).mainTextureScale.x, 3);
    }

    [Fact]
    public void J31_MonomerMedallionTakesItsDiameter()
    {
        Make("phdt01");
        Do("click " + W + "MonomerPanel/ButtonList/0");
        Product("1001");
        Do("type " + W + "MonomerPanel/Diameter 1200", "click " + W + "ApplyBtn", "click JXKT110_720/floor");
        var placed = Placed().Single();
        // The 1200 mm diameter becomes a local scale of 1.2.
        Assert.Equal(1.2f, placed.transform.localScale.x, 3);
        // 800 mm 的砖铺在 1200 mm 的单体上: 1.5 块
        Assert.Equal(1.5f, Mat(placed.name).mainTextureScale.x, 3);
    }

    [Fact]
    public void J32_PlacedMedallionIsChangedFromTheListKeepingItsBorderThenDeletedByDoubleClick()
    {
        var medallion = PlaceMedallion();
        // 另做一个拼花时选了别的波打线宽度，然后取消
        Do("click " + C + "/Bottom/BottomList/Pinhua", "click " + Panel + "PinhuaCreatPanel/PinhuaUIList/ph02",
           "click " + W + "DefaultPanel/BorderWidth/0.1", "click " + W + "CanelBtn");

        // The cancelled ph02 attempt with a 0.1 border must not carry over: changing the placed
        // medallion's width to 1200 keeps its own 0.2 border.
        Do("click " + C + "/Bottom/BottomList/Pinhua", "click " + Panel + "PinhuaButtonPanel/ManageBtn",
           "click " + Panel + "PinhuaManagePanel/PinhuaManageUIList/" + medallion.name, "type " + W + "DefaultPanel/Width 1200", "click " + W + "ApplyBtn");
        Assert.Equal(1.2f, Find(medallion.name + "/centen").transform.localScale.x, 3);
        Assert.Equal(0.2f, Find(medallion.name + "/leftup").transform.localScale.x, 3);

        // The trailing 2 makes this a double click on the medallion, which shows the delete
        // button. Deleting then clears both the scene object and the controller's list.
        Do("click " + medallion.name + " 2");
        Assert.True(Shown(W + "DeleteBtn"));
        Do("click " + W + "DeleteBtn");
        Assert.Empty(Placed());
        Assert.Empty(PinhuaController.UserController.PinhuaList);
    }

    [Fact]
    public void J32_DeletingAMedallionBeingMadeKeepsThePlacedOnes()
    {
        var medallion = PlaceMedallion();
        // Deleting a medallion still being made hides the button, and leaves the same placed
        // object and a single list entry.
        Do("click " + C + "/Bottom/BottomList/Pinhua", "click " + Panel + "PinhuaCreatPanel/PinhuaUIList/ph02", "click " + W + "DeleteBtn");
        Assert.False(Shown(W + "DeleteBtn"));
        Assert.Same(medallion, Placed().Single());
        Assert.Single(PinhuaController.UserController.PinhuaList);
    }

    [Fact]
    public void J33_CombinationIsSavedAndBecomesTheTile()
    {
        OpenRoom();
        Do("click " + C + "/Bottom/BottomList/Combination", "click " + Cmb + "CombinationUIList/hp01", "click " + C + "/CombinationWindows/ButtonList/1");
        Product("1002");
        Do("click " + C + "/CombinationWindows/SaveBtn", "click JXKT110_720/floor");
        Assert.True(File.Exists(GlobalClass.GetZDYHP_Path() + "/hp01@1002.jpg"));
        Assert.Equal("组合铺贴@hp01@1002", Mat("JXKT110_720/floor").mainTexture.name);

        // 同一模板再做一个: 已经打开的 hp01 再点一次也打开组合窗口
        Do("click " + C + "/Bottom/BottomList/Combination", "click " + Cmb + "CombinationUIList/hp01", "click " + C + "/CombinationWindows/ButtonList/1");
        // A second product on the same template writes a second file next to the first one.
        Product("1001");
        Do("click " + C + "/CombinationWindows/SaveBtn");
        Assert.True(File.Exists(GlobalClass.GetZDYHP_Path() + "/hp01@1001.jpg"));
    }

    [Fact]
    public void J33_CornerAndBorderSetSavesBothPictures()
    {
        OpenRoom();
        Do("click " + C + "/Bottom/BottomList/Combination", "click " + Cmb + "Types/zjbdx", "click " + Cmb + "CombinationUIList/zjbdx01");
        Product("1001");
        Do("click " + C + "/CombinationWindows/SaveBtn");
        // A corner-plus-border set writes two pictures, zj01 and bdx01, both named with the
        // product.
        Assert.True(File.Exists(GlobalClass.GetZJBDX_Path() + "/zj01@1001.jpg"));
        Assert.True(File.Exists(GlobalClass.GetZJBDX_Path() + "/bdx01@1001.jpg"));
    }

    [Fact]
    public void J33_TwentySavedCombinationsAreTheMost()
    {
        OpenRoom();
        // Twenty empty files named like saved combinations fill the limit. Saving one more is
        // refused, and nothing is written.
        for (int i = 0; i < 20; i++) File.WriteAllBytes(GlobalClass.GetZDYHP_Path() + "/hp01@" + i + ".jpg", new byte[0]);
        Do("click " + C + "/Bottom/BottomList/Combination", "click " + Cmb + "CombinationUIList/hp01", "click " + C + "/CombinationWindows/ButtonList/1");
        Product("1002");
        Do("click " + C + "/CombinationWindows/SaveBtn");
        Assert.Equal("您只能保存20张组合图片，请您删除一部分组合图片，并重新保存", Message());
        Assert.False(File.Exists(GlobalClass.GetZDYHP_Path() + "/hp01@1002.jpg"));
    }

    [Fact]
    public void J34_SavedCombinationIsListedAppliedAndDeleted()
    {
        OpenRoom();
        const string Series = C + "/ProductPanel/Product/XiLie1/ScrollView/Viewport/XiLie1List/ZDYHP";
        // With nothing saved yet, opening the ZDYHP series shows a message instead of a list; the
        // ZJBDX series behaves the same way further down.
        Do("click " + Series);
        Assert.Equal("您还未保存组合方案", Message());

        // 从产品选择窗口填入的组合
        Do("click " + C + "/Bottom/BottomList/Combination", "click " + Cmb + "CombinationUIList/hp01", "click " + C + "/CombinationWindows/SelectBtn",
           "click ProductViewerCanvas(Clone)/Windows/ProductPage/List/1001", "click ProductViewerCanvas(Clone)/Windows/ProductPage/List/1002",
           "click ProductViewerCanvas(Clone)/Windows/AddBtn", "click " + C + "/CombinationWindows/SaveBtn");
        // 选择窗口的产品放在 Hashtable 里, 先后不定
        string saved = Path.GetFileName(Directory.GetFiles(GlobalClass.GetZDYHP_Path()).Single());
        // Both product ids go into the file name joined with $, so either order is accepted.
        Assert.Contains(saved, new[] { "hp01@1001$1002.jpg", "hp01@1002$1001.jpg" });
        Do("click " + C + "/ProductPanel/Product/XiLie1/ScrollView/Viewport/XiLie1List/ZJBDX");
        Assert.Equal("您还未保存转角波导线方案", Message());
        Do("click " + Series, "click " + Products + "/" + saved);
        // Applying the listed picture selects a texture named with the prefix and the file name
        // minus .jpg. Its DeleteBtn removes both the file and the list entry.
        Assert.Equal("组合铺贴@" + saved.Replace(".jpg", ""), TextureController.UserTexture.SelectTextureName);
        Do("click " + Products + "/" + saved + "/DeleteBtn");
        Assert.False(File.Exists(GlobalClass.GetZDYHP_Path() + "/" + saved));
        Assert.False(Shown(Products + "/" + saved));
    }
}
