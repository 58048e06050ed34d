/*
 * Checks a room opened from the library: its scene, toolbars and product bar, paving with real
 * tile sizes, templates, irregular slots, rotation and moving, seams and chamfers, reflection and
 * shadow, undo and redo, markers, and the way back. Names lists a container's active children as a
 * sorted, comma-joined string, so the checks do not depend on child order. Most tests start from
 * OpenRoom. They then compare texture names, which read as template type@template@product, and
 * texture scales on the surface materials returned by Mat.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J13-J18, J20, J22, J23, J26-J28, J30: a room opened from the library, its screen and its paving.</summary>
public class RoomTests : AppTest
{
    static string Names(string path)
    {
        // Inactive children are skipped, and an empty container gives an empty string, which is
        // what the unmatched search in J15 expects.
        return string.Join(",", Find(path).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).OrderBy(n => n));
    }

    [Fact]
    public void J13_RoomOpensWithItsToolbarsLogoAndDefaultTemplate()
    {
        OpenRoom();
        Assert.Equal("JXKT110_720", SceneManager.GetActiveScene().name);
        Assert.False(Shown("Canvas/ScenePage"));
        Assert.False(Shown("WaitingBoxCanvas"));
        Assert.NotNull(Find(C + "/Logo").GetComponent<Image>().sprite);
        Assert.True(Shown(C + "/Bottom/BottomList/Convention"));
        // Undo stays disabled until something has been paved.
        Assert.False(Find(Tools + "ChexiaoBtn").GetComponent<Button>().interactable);
        Assert.False(Shown(C + "/QuanjingBtn"));
        // On opening, the default template cg01 is active, floor is in the seam list and its
        // floor_z object is hidden.
        Assert.True(Shown("PublicMode(Clone)/ConventionCamera/cg01"));
        Assert.True(ModeStaticClass.ModeClass.HaveZhuanFeng.Contains("floor"));
        Assert.False(Shown("JXKT110_720/floor_z"));
        Assert.Equal("1001,1002", Names(Products));
    }

    [Fact]
    public void J13_PanoramicRoomStartsInPanoramaWhereClicksDoNotPave()
    {
        OpenRoom("3");
        // Room 3 opens in panorama, where a floor click leaves the DefaultRoom texture; paving
        // only works after the toggle is turned off.
        Assert.True(Find(C + "/QuanjingBtn").GetComponent<Toggle>().isOn);
        Product("1001");
        Do("click " + C + "/QuanjingBtn", "click OSKT130_720/floor");
        Assert.Equal("DefaultRoom", Mat("OSKT130_720/floor").mainTexture.name);
        Do("click " + C + "/QuanjingBtn", "click OSKT130_720/floor");
        Assert.Equal("常规铺贴@cg01@1001", Mat("OSKT130_720/floor").mainTexture.name);
    }

    [Fact]
    public void J14_ToolbarsAndProductPanelCloseAndOpen()
    {
        OpenRoom();
        var left = Find(C + "/Left").GetComponent<RectTransform>();
        float height = left.sizeDelta.y;
        Do("click " + C + "/ControllerBtn");
        // The controller button shrinks both toolbars to zero size, and a second click restores
        // the recorded height.
        Assert.Equal(0, left.sizeDelta.y);
        Assert.Equal(0, Find(C + "/Bottom").GetComponent<RectTransform>().sizeDelta.x);
        Do("click " + C + "/ControllerBtn");
        Assert.Equal(height, left.sizeDelta.y);

        var panel = Find(C + "/ProductPanel").GetComponent<RectTransform>();
        Do("click " + C + "/ProductButtonPanel/ProductShowBtn");
        // Hiding the product panel gives it a negative height, and showing it again sets the
        // height back to 600.
        Assert.True(panel.sizeDelta.y < 0);
        Do("click " + C + "/ProductButtonPanel/ProductShowBtn");
        Assert.Equal(600, panel.sizeDelta.y);
        Do("click " + C + "/ProductButtonPanel/Style");
        Assert.True(Shown(C + "/ProductPanel/Style"));
        Assert.False(Shown(C + "/ProductPanel/Product"));
        Do("click " + C + "/Left/More");
        // More slides the tool bar up to a positive y position.
        Assert.True(Find(Tools.TrimEnd('/')).GetComponent<RectTransform>().anchoredPosition.y > 0);
    }

    [Fact]
    public void J15_SeriesAndSearchFillTheProductBar_ChosenTileIsCounted()
    {
        OpenRoom();
        Do("click " + C + "/ProductPanel/Product/XiLie1/ScrollView/Viewport/XiLie1List/9");
        Assert.Equal("10", Names(C + "/ProductPanel/Product/XiLie2/ScrollView/Viewport/XiLie2List"));
        // Series 9 opens subseries 10, whose products are 1003 and 1004.
        Do("click " + C + "/ProductPanel/Product/XiLie2/ScrollView/Viewport/XiLie2List/10");
        Assert.Equal("1003,1004", Names(Products));
        Product("1003");
        Assert.Equal("1003", TextureController.UserTexture.SelectTextureName);
        // 1003 is a 300 by 600 texture, and choosing it records one use in productuse.xml.
        Assert.Equal(300, TextureController.UserTexture.SelectTexture.width);
        Assert.Equal(600, TextureController.UserTexture.SelectTexture.height);
        Assert.Contains("id=\"1003\" usenum=\"1\"", File.ReadAllText(State("productuse.xml")));
        Do("click " + C + "/ProductPanel/Product/XiLie2/BackBtn");
        Assert.True(Shown(C + "/ProductPanel/Product/XiLie1"));

        // The search ignores case: pz80 matches 1001 and 1002, whose codes start with PZ80.
        Do("type " + C + "/ProductPanel/Product/SearchInputField pz80");
        Assert.Equal("1001,1002", Names(Products));
        Do("type " + C + "/ProductPanel/Product/SearchInputField XYZ");
        Assert.Equal("", Names(Products));
    }

    [Fact]
    public void J16_FloorsAndWallsArePavedAtRealSize_ElsewhereTheProductIsRefused()
    {
        OpenRoom();
        Product("1001");
        Do("click JXKT110_720/floor", "click JXKT110_720/wall01", "click JXKT110_720/beijingqiang01");
        foreach (var surface in new[] { "floor", "wall01" })
        {
            Assert.Equal("常规铺贴@cg01@1001", Mat("JXKT110_720/" + surface).mainTexture.name);
            // Floor and wall01 both get a texture scale of 1.25 with the 800 mm tile.
            Assert.Equal(new Vector2(1.25f, 1.25f), Mat("JXKT110_720/" + surface).mainTextureScale);
        }
        // 背景墙 3m x 2.6m, 砖 800mm
        Assert.Equal(new Vector2(3.75f, 3.25f), Mat("JXKT110_720/beijingqiang01").mainTextureScale);
        // After paving, undo becomes available.
        Assert.True(Find(Tools + "ChexiaoBtn").GetComponent<Button>().interactable);
        // yaoxian01 refuses the product with a notice and keeps its DefaultRoom texture.
        Do("click JXKT110_720/yaoxian01");
        Assert.Equal("当前产品不可用于所选位置", TextOf("NoticeBoxCanvas/Message"));
        Assert.Equal("DefaultRoom", Mat("JXKT110_720/yaoxian01").mainTexture.name);
        // 从产品栏拖到墙上
        Do("pointer JXKT110_720/wall02", "drag " + Products + "/1002 -200 0");
        Assert.Equal("常规铺贴@cg01@1002", Mat("JXKT110_720/wall02").mainTexture.name);
    }

    [Fact]
    public void J17_ConventionalTemplateShapesTheTiling()
    {
        OpenRoom();
        Product("1001");
        Do("click " + C + "/Bottom/BottomList/Convention");
        const string List = C + "/BottomMiddle/ConventionPanel/ConventionList";
        Assert.Equal("cg01,cg02,cg03,cg04,cg05,cg06,cg07,cg08,cg09,cg10,cg11", Names(List));
        Do("click " + List + "/cg02", "click JXKT110_720/floor");
        Assert.Equal("常规铺贴@cg02@1001", Mat("JXKT110_720/floor").mainTexture.name);
        // cg02 halves the default 1.25 scale to 0.625.
        Assert.Equal(new Vector2(0.625f, 0.625f), Mat("JXKT110_720/floor").mainTextureScale);
        Do("click " + List + "/cg03");
        // cg03 is refused with a notice when only one product, not a mirrored pair, is available.
        Assert.Equal("这个模版需要两块互为镜像的产品才可以实现效果", TextOf("NoticeBoxCanvas/Message"));
    }

    [Fact]
    public void J18_IrregularSlotsAreFilledShuffledAppliedAndPaved()
    {
        OpenRoom();
        Do("click " + C + "/Bottom/BottomList/Irregular", "click " + C + "/BottomMiddle/IrregularPanel/IrregularList/yx01");
        const string Slots = C + "/IrregularWindows/ButtonList/";
        Assert.Equal("0,1", Names(Slots.TrimEnd('/')));
        // 从产品窗口给砖位选产品, 再点一个砖位换成产品栏里点的产品
        Do("click " + C + "/IrregularWindows/SelectBtn", "click ProductViewerCanvas(Clone)/Windows/ProductPage/List/1002",
           "click ProductViewerCanvas(Clone)/Windows/AddBtn");
        Assert.Equal("1002", Find(Slots + "0/ProductImage").GetComponent<RawImage>().texture.name);
        // Clicking slot 1 and then a product in the bar fills that slot with the product.
        Do("click " + Slots + "1");
        Product("1001");
        Assert.Equal("1001", Find(Slots + "1/ProductImage").GetComponent<RawImage>().texture.name);
        Do("click " + C + "/IrregularWindows/RandomBtn", "click " + C + "/IrregularWindows/ApplyBtn", "click JXKT110_720/floor");
        // The texture name lists both products joined with $, and applying closes the irregular
        // window.
        Assert.Equal("不规则铺贴@yx01@1001$1002", Mat("JXKT110_720/floor").mainTexture.name);
        Assert.False(Shown(C + "/IrregularWindows"));
    }

    [Fact]
    public void J20_TilingRotatesIn45DegreeStepsAndMoves()
    {
        OpenRoom();
        Do("click " + C + "/RotateButton");
        // Each click on the wall adds 45 degrees, giving π/4, π/2 and 3π/4. The fourth click wraps
        // the angle back to 0.
        foreach (var angle in new[] { 0.7854f, 1.571f, 2.356f, 0f })
        {
            Do("click JXKT110_720/wall01");
            Assert.Equal(angle, Mat("JXKT110_720/wall01").GetFloat("_Angle"));
        }
        Do("click " + C + "/MoveButton", "drag JXKT110_720/wall01 50 20");
        // In move mode, a drag on the wall shifts its texture offset away from zero.
        Assert.NotEqual(Vector2.zero, Mat("JXKT110_720/wall01").mainTextureOffset);
        // 地面: 砖跟着鼠标下的地面点移动
        Do("drag JXKT110_720/floor 50 0");
        Assert.NotEqual(0f, Mat("JXKT110_720/floor").mainTextureOffset.x);
        // A horizontal drag on the floor only moves the x offset, and move mode turns the rotate
        // toggle off.
        Assert.Equal(0f, Mat("JXKT110_720/floor").mainTextureOffset.y, 3);
        Assert.False(Find(C + "/RotateButton").GetComponent<Toggle>().isOn);
    }

    [Fact]
    public void J22_SeamWidthColourAndChamferChangeTheSurfaces()
    {
        OpenRoom();
        const string W = C + "/ZFWindow/";
        // Seam size 3 selects the zf3 texture and colour 2 is black; ApplyAllBtn applies both to
        // every surface.
        Do("click " + Tools + "ZFButton", "click " + W + "DefaultPanel/SizeList/3", "click " + W + "DefaultPanel/ColorList/2", "click " + W + "ApplyAllBtn");
        Assert.Equal("zf3", Mat("JXKT110_720/floor").GetTexture("_ZhuanFeng").name);
        Assert.Equal(Color.black, Mat("JXKT110_720/floor").GetColor("_ZFColor"));

        Do("click " + W + "Tabs/Chamfer", "click " + W + "ChamferPanel/OpenChamfer");
        // Switching chamfer on is refused until a chamfer has been chosen.
        Assert.Equal("请先设置一款倒角", Message());
        Do("click " + W + "ChamferPanel/ChamferList/1", "click " + W + "ChamferPanel/OpenChamfer", "click " + W + "ApplyAllBtn");
        Assert.Equal("关闭倒角", TextOf(W + "ChamferPanel/OpenChamfer/Label"));
        Assert.NotEqual("zf0", Mat("JXKT110_720/wall01").GetTexture("_Chamfer").name);
        Do("click " + W + "CloseBtn");
        Assert.False(Shown(C + "/ZFWindow"));
    }

    [Fact]
    public void J23_ReflectionAndShadowApplyOrCancel()
    {
        OpenRoom();
        Do("click " + Tools + "RejectButton", "drag " + C + "/RejectWindows/FloorReflection -40 0");
        // Dragging the reflection slider left takes its alpha to 0, and cancelling restores the
        // earlier 0.5.
        Assert.Equal(0f, Mat("JXKT110_720/FloorReflection").color.a, 3);
        Do("click " + C + "/RejectWindows/CanelBtn");
        Assert.Equal(0.5f, Mat("JXKT110_720/FloorReflection").color.a);
        // Turning the shadow off and applying it hides the Shadow object and clears
        // IsEnableShadow.
        Do("click " + Tools + "RejectButton", "click " + C + "/RejectWindows/Shadow", "click " + C + "/RejectWindows/ApplyBtn");
        Assert.False(Shown("JXKT110_720/Shadow"));
        Assert.False(RejectController.Init.IsEnableShadow);
    }

    [Fact]
    public void J26_UndoAndRedoTheLastPaving()
    {
        OpenRoom();
        Product("1001");
        Do("click JXKT110_720/floor");
        Product("1002");
        // Undo brings back 1001, and redo brings back 1002, after which redo is disabled.
        Do("click JXKT110_720/floor", "click " + Tools + "ChexiaoBtn");
        Assert.Equal("常规铺贴@cg01@1001", Mat("JXKT110_720/floor").mainTexture.name);
        Assert.True(Find(Tools + "HuanyuanBtn").GetComponent<Button>().interactable);
        Do("click " + Tools + "HuanyuanBtn");
        Assert.Equal("常规铺贴@cg01@1002", Mat("JXKT110_720/floor").mainTexture.name);
        Assert.False(Find(Tools + "HuanyuanBtn").GetComponent<Button>().interactable);
    }

    [Fact]
    public void J27_J28_MarkersAndTheEnlargedTile()
    {
        OpenRoom();
        Assert.False(Shown("JXKT110_720/Markers/Location"));
        // The Location tool shows and hides its marker with each click.
        Do("click " + Tools + "Location");
        Assert.True(Shown("JXKT110_720/Markers/Location"));
        Do("click " + Tools + "Location");
        Assert.False(Shown("JXKT110_720/Markers/Location"));

        Product("1002");
        Do("click " + Tools + "ShowProductBtn");
        // The enlarged tile's caption shows code and size, and its sprite is 800 pixels wide.
        Assert.Equal("产品编号：PZ8002        产品尺寸：800X800mm", TextOf("ShowProductCanvas/Caption"));
        Assert.Equal(800, Find("ShowProductCanvas/ProductImage").GetComponent<Image>().sprite.texture.width);
        Do("click ShowProductCanvas/CloseBtn");
        Assert.False(Shown("ShowProductCanvas"));
    }

    [Fact]
    public void J30_BackToTheLibraryWhichShowsAgain()
    {
        OpenRoom();
        Do("click " + Tools + "BackBtn");
        // Going back loads PeiZhuan, unloads the room's scene and hides the room canvas. Room 2
        // then opens its own scene.
        Assert.Equal("PeiZhuan", SceneManager.GetActiveScene().name);
        Assert.True(Shown("Canvas/ScenePage/List/1"));
        Assert.False(SceneManager.GetSceneByName("JXKT110_720").isLoaded);
        Assert.False(Shown(C));
        Do("click Canvas/ScenePage/List/2", "click Canvas/ScenePage/List/2");
        Assert.Equal("JXWS90_720", SceneManager.GetActiveScene().name);
    }
}
