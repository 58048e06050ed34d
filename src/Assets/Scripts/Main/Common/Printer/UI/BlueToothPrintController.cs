/*
 * Show spawns the print window and keeps the given texture as both the preview and the print
 * source. Print checks the BlueToothManage connection first. IPrint then shows the printing panel,
 * sends the image, waits two seconds, and closes the window through PrintListController.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

/// <summary>
/// 蓝牙打印窗口：打印一张图片（二维码卡片、产品标签）。
/// 打印机的搜索、连接和断开用同一物体上的 PrintListController
/// </summary>
public class BlueToothPrintController : MonoBehaviour
{
    public RawImage PrintImage;

    private Texture2D Tex;

    public static void Show(Texture2D image)
    {
        GameObject go = Instantiate(Resources.Load("BlueToothPrintCanvas")) as GameObject;
        go.name = "BlueToothPrintCanvas";
        BlueToothPrintController Controller = go.GetComponent<BlueToothPrintController>();
        // The same texture is both previewed and printed, so changing it afterwards also changes
        // what prints.
        Controller.Tex = image;
        Controller.PrintImage.texture = image;
    }

    public void Print()
    {
        // The manager is looked up by this object's name, which Show sets to
        // "BlueToothPrintCanvas".
        BlueToothManage blueToothManage = BlueToothManage.getInstance(gameObject.name);
        if (blueToothManage.IsConn)
        {
            StartCoroutine(IPrint(blueToothManage));
        }
        else
        {
            UguiMessageBox.Show("提示", "请先连接打印机");
        }
    }

    IEnumerator IPrint(BlueToothManage blueToothManage)
    {
        PrintListController PrintList = GetComponent<PrintListController>();
        PrintList.Windows.gameObject.SetActive(false);
        PrintList.PrintPanel.SetActive(true);
        PrintList.PrintStateText.text = "打印中...";

        // The image is sent base64-encoded along with its pixel width and height.
        blueToothManage.PrintBitmap(Tex.width, Tex.height, Convert.ToBase64String(PrintListController.convertToBMW(Tex, 128)), 1);

        //等打印机打完再断开
        yield return new WaitForSeconds(2.0f);
        UguiNoticeBox.Show("打印完成");
        // The window is closed after a fixed wait, with no confirmation from the printer.
        PrintList.Close();
    }
}
