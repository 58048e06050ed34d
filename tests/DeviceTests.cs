/*
 * Tests the app's use of the camera, the Bluetooth printer and the microphone by setting
 * environment variables the app reads in their place: CAMERA_IMAGE names a PNG, PRINTERS lists
 * name=address pairs and MICROPHONE_WAV names a WAV. CameraSees renders a QR code with ZXing and
 * saves it with ImageSharp, and MicrophoneHears makes speech with espeak-ng and converts it with
 * sox. Dispose clears the camera and printer variables before the base class stops the server,
 * while the voice test clears its own in a finally. Printing is checked by counting the files
 * under AppData/Printed.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J66-J68 and the QR and voice parts of J10 and J36: the camera, the printer and the microphone through their stand-ins.</summary>
public class DeviceTests : AppTest
{
    /// <summary>
    /// Three printers as space-separated name=address pairs; Connect expects only the first to be
    /// listed.
    /// </summary>
    const string Printer = "PZB-1=AA:BB:CC:DD:EE:01 PZB-2=AA:BB:CC:DD:EE:02 XP-58=AA:BB:CC:DD:EE:03";

    /// <summary>The camera sees a QR code of this text.</summary>
    void CameraSees(string text)
    {
        // A 300 by 300 QR code with a margin of 2, encoded as UTF-8 so that non-ASCII text
        // survives.
        var writer = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.QrCode.QrCodeEncodingOptions { Width = 300, Height = 300, Margin = 2, CharacterSet = "UTF-8" } };
        var pixels = writer.Write(text);
        string file = Path.Combine(AppData, "qr.png");
        // The raw buffer from Write is loaded as Bgra32, four bytes per pixel, and saved as PNG
        // before the variable points at it.
        using (var image = SixLabors.ImageSharp.Image.LoadPixelData<SixLabors.ImageSharp.PixelFormats.Bgra32>(pixels.Pixels, pixels.Width, pixels.Height))
            SixLabors.ImageSharp.ImageExtensions.SaveAsPng(image, file);
        Environment.SetEnvironmentVariable("CAMERA_IMAGE", file);
    }

    public override void Dispose()
    {
        Environment.SetEnvironmentVariable("CAMERA_IMAGE", null);
        Environment.SetEnvironmentVariable("PRINTERS", null);
        base.Dispose();
    }

    /// <summary>
    /// The address a product's QR code carries: the id as the id parameter, with brand 1001.
    /// </summary>
    static string ProductPage(string id) { return "http://app.tileplanner.example/front/?a=product&id=" + id + "&brandid=1001"; }

    [Fact]
    public void J68_ScannedProductBecomesTheTile_FetchedWhenNotHeldLocally()
    {
        // Product 1021 is added before logging in, so the downloaded catalogue includes it.
        AddProduct("1021", "yaoxian");
        OpenRoom();
        // 先铺了腰线, 扫到的是地砖
        Product("1021");
        // Clicking a part of the room lays the selected product there.
        Do("click JXKT110_720/yaoxian01");
        CameraSees(ProductPage("1002"));
        Do("click " + Tools + "QRScanBtn");
        Assert.Equal("产品加载完毕，您可以直接点击铺贴位置进行铺贴！", Message());
        // The scanned product is now the selected one, so the floor gets it; its texture name ends
        // in @1002.
        Do("click JXKT110_720/floor");
        Assert.Equal("常规铺贴@cg01@1002", Mat("JXKT110_720/floor").mainTexture.name);

        // 服务器的产品目录里新加的产品, 本机还没有 (也在腰线之后)
        AddProduct("1009", "public");
        // Product 1021 is selected again so that the scan has to replace it.
        Product("1021");
        CameraSees(ProductPage("1009"));
        Do("click " + Tools + "QRScanBtn");
        // Product 1009 is only on the server, so the scan must fetch it; the server log shows a
        // request with type=peizhuanbao.
        Assert.Contains("type=peizhuanbao", File.ReadAllText(Path.Combine(ServerData, "server.log")));
        // This time a notice confirms the product, not a message box.
        Assert.StartsWith("产品加载完毕", TextOf("NoticeBoxCanvas/Message"));
        Do("click JXKT110_720/wall01");
        Assert.Contains("1009", Mat("JXKT110_720/wall01").mainTexture.name);

        // 品牌页的二维码 (没有产品 id): 打开网页, 不加载产品
        CameraSees("http://app.tileplanner.example/front/?a=news&brandid=1001");
        // Printed captures console output, where the opened address appears; no product is loaded
        // and no box opens.
        Assert.Contains("a=news&brandid=1001", Printed(() => Do("click " + Tools + "QRScanBtn")));
        Assert.False(Shown("MessageBoxCanvas"));
    }

    [Fact]
    public void J10_J36_ScannedQRFillsTheSearch()
    {
        Login("trial", "123456");
        // The QR text is a room number: scanning fills the search and leaves only room 2 in the
        // list.
        CameraSees("JXWS90_720");
        Do("click Canvas/QRBtn");
        Assert.Equal("JXWS90_720", Find("Canvas/SearchInputField").GetComponent<InputField>().text);
        Assert.Equal("2", string.Join(",", Find("Canvas/ScenePage/List").transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name)));

        CameraSees(ProductPage("1003"));
        Do("click MenuCanvas/Menu/Product", "click MenuCanvas/ProductCanvas/ProductPanel/QRButton");
        // A product QR code fills the catalogue search with that product's title.
        Assert.Equal("PZ3601", Find("MenuCanvas/ProductCanvas/ProductPanel/SearchInputField").GetComponent<InputField>().text);
    }

    /// <summary>Search for printers, connect to PZB-1 (the only one on the brand's list).</summary>
    void Connect(string canvas)
    {
        // ConnBtn opens the search window and SeachBtn lists devices by address; only the first of
        // the three printers appears.
        Do("click " + canvas + "/Windows/ConnBtn", "click " + canvas + "/SeachWindows/SeachBtn");
        Assert.Equal("AA:BB:CC:DD:EE:01", string.Join(",", Find(canvas + "/SeachWindows/DeviceList").transform.Cast<Transform>().Select(t => t.name)));
        // The device's toggle must be on before ConnBtn connects.
        Do("toggle " + canvas + "/SeachWindows/DeviceList/AA:BB:CC:DD:EE:01 on", "click " + canvas + "/SeachWindows/ConnBtn");
    }

    [Fact]
    public void J66_ProductLabelAndRoomCardArePrinted()
    {
        Environment.SetEnvironmentVariable("PRINTERS", Printer);
        Login("trial", "123456");
        Do("click MenuCanvas/Menu/Product", "click MenuCanvas/ProductCanvas/ProductPanel/ProductPage/List/1001", "click MenuCanvas/ProductCanvas/ProductContent/PrintBtn",
           "type PrientProductCanvas/Windows/PriceInputField 0128.456");
        // "0128.456" becomes "128.45": the leading zero is dropped and the third decimal cut, not
        // rounded, which would give 128.46.
        Assert.Equal("128.45", Find("PrientProductCanvas/Windows/PriceInputField").GetComponent<InputField>().text);
        Do("click PrientProductCanvas/Windows/PrintBtn");
        // The label image is 384 pixels wide.
        Assert.Equal(384, Find("BlueToothPrintCanvas/Windows/PrintImage").GetComponent<RawImage>().texture.width);
        Connect("BlueToothPrintCanvas");
        // Do skips Settle after a wait step, so it is called here before counting files.
        Do("click BlueToothPrintCanvas/Windows/PrintBtn", "wait 3");
        StandIn.Settle();
        Assert.Single(Directory.GetFiles(Path.Combine(AppData, "Printed")));

        // The room's QR card goes through the same print window, with the printer still connected,
        // and adds a second file.
        Do("click MenuCanvas/Menu/PeiZhuan", "click Canvas/ScenePage/List/1", "click Canvas/ScenePage/List/1", "toggle " + Tools + "QRCode on", "click " + C + "/QRWindows/PrintBtn",
           "click BlueToothPrintCanvas/Windows/PrintBtn", "wait 3");
        StandIn.Settle();
        Assert.Equal(2, Directory.GetFiles(Path.Combine(AppData, "Printed")).Length);
    }

    [Fact]
    public void J67_QueuedLabelsPrintDeleteAndSurviveARestart()
    {
        Environment.SetEnvironmentVariable("PRINTERS", Printer);
        Login("trial", "123456");
        Do("click MenuCanvas/Menu/Product");
        // Queues two products at price 99, going back to the grid after each.
        foreach (var id in new[] { "1001", "1002" })
            Do("click MenuCanvas/ProductCanvas/ProductPanel/ProductPage/List/" + id, "click MenuCanvas/ProductCanvas/ProductContent/PrintBtn",
               "type PrientProductCanvas/Windows/PriceInputField 99", "click PrientProductCanvas/Windows/AddPrintListBtn", "click MenuCanvas/ProductCanvas/ProductContent/BackBtn");
        Do("click MenuCanvas/ProductCanvas/ProductPanel/PrintListBtn");
        const string List = "PrintListCanvas/Windows/List";
        Assert.Equal(2, Find(List).transform.childCount);
        Do("click PrintListCanvas/Windows/PrintBtn");
        // Printing before connecting is refused.
        Assert.Equal("请先连接打印机", Message());
        // The second row is deleted and the first is kept for after the restart.
        string deleted = Find(List).transform.GetChild(1).name, printed = Find(List).transform.GetChild(0).name;
        Do("click " + List + "/" + deleted + "/Delete");
        Assert.False(Shown(List + "/" + deleted));

        Restart();
        Login("trial", "123456");
        Do("click MenuCanvas/Menu/Product", "click MenuCanvas/ProductCanvas/ProductPanel/PrintListBtn");
        // The queue must survive the restart without the deleted row.
        Assert.Equal(printed, string.Join(",", Find(List).transform.Cast<Transform>().Select(t => t.name)));
        Connect("PrintListCanvas");
        // A type step with no text empties the copy count, which is refused.
        Do("type " + List + "/" + printed + "/NumberInputField", "click PrintListCanvas/Windows/PrintBtn");
        Assert.Equal("请输入打印份数", Message());
        Do("type " + List + "/" + printed + "/NumberInputField 2", "click PrintListCanvas/Windows/PrintBtn", "wait 4");
        StandIn.Settle();
        // AppData is fresh for each test, so the two files come from the two copies just asked
        // for.
        Assert.Equal(2, Directory.GetFiles(Path.Combine(AppData, "Printed")).Length);
        Assert.False(Shown(List + "/" + printed));
    }

    /// <summary>The microphone hears these words (espeak-ng's voice, 16 kHz mono), then silence up to seconds if given; none: silence.</summary>
    void MicrophoneHears(string words, int seconds = 0)
    {
        // espeak-ng writes raw, and sox converts it into wav, the file the microphone reads.
        string raw = Path.Combine(AppData, "voice.wav"), wav = Path.Combine(AppData, "mic.wav");
        // espeak-ng speaks US English at speed 130 with word gap 20; sox resamples to 16 kHz mono
        // 16-bit, and when seconds is set it pads silence at the end and trims to that length,
        // e.g. 12 gives exactly 12 seconds.
        foreach (var (cmd, args) in new[] { ("espeak-ng", "-v en-us -s 130 -g 20 -w \"" + raw + "\" \"" + words + "\""), ("sox", "-D \"" + raw + "\" -r 16000 -c 1 -b 16 \"" + wav + "\"" + (seconds > 0 ? " pad 0 " + seconds + " trim 0 " + seconds : "")) })
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(cmd, args) { RedirectStandardError = true }).WaitForExit();
        Environment.SetEnvironmentVariable("MICROPHONE_WAV", wav);
    }

    void Speak(string button)
    {
        // Opens the voice box, listens through a wait of 4 without settling, then ends the
        // recording by hand.
        Do("click " + button, "click ASRCanvas(Clone)/Box/ListenBtn", "wait 4", "click ASRCanvas(Clone)/Box/EndBtn");
    }

    [Fact]
    public void J10_J36_SpokenNumbersFillTheSearch_SilenceIsNotHeard()
    {
        try
        {
            Login("trial", "123456");
            MicrophoneHears("one one zero");
            Speak("Canvas/ASRBtn");
            // "one one zero" must become the digits 110 and leave only room 1.
            Assert.Equal("110", Find("Canvas/SearchInputField").GetComponent<InputField>().text);
            Assert.Equal("1", string.Join(",", Find("Canvas/ScenePage/List").transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name)));

            MicrophoneHears("three six zero one");
            Do("click MenuCanvas/Menu/Product");
            Speak("MenuCanvas/ProductCanvas/ProductPanel/ASRBtn");
            // In the product search, "three six zero one" must leave only product 1003.
            Assert.Equal("1003", string.Join(",", Find("MenuCanvas/ProductCanvas/ProductPanel/ProductPage/List").transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name)));

            // 录满时间自动停止 (不按结束)
            MicrophoneHears("one two three", 12);
            // EndBtn is never clicked; the wait of 12 matches the padded recording, and Settle
            // runs afterwards.
            Do("click MenuCanvas/ProductCanvas/ProductPanel/ASRBtn", "click ASRCanvas(Clone)/Box/ListenBtn", "wait 12");
            StandIn.Settle();
            Assert.Equal("123", Find("MenuCanvas/ProductCanvas/ProductPanel/SearchInputField").GetComponent<InputField>().text);

            // With no WAV the microphone hears nothing, and a notice says so.
            Environment.SetEnvironmentVariable("MICROPHONE_WAV", null);
            Speak("MenuCanvas/ProductCanvas/ProductPanel/ASRBtn");
            Assert.Equal("很抱歉，我听不到你在说什么", TextOf("NoticeBoxCanvas/Message"));
        }
        finally { Environment.SetEnvironmentVariable("MICROPHONE_WAV", null); }
    }
}
