/*
 * Shows one screen's help images one at a time in a spawned canvas, with a page counter.
 * HelpShowLocal collects the image files from that screen's help folder, sorts them, and either
 * shows a notice when there are none or instantiates the HelpCanvas prefab and opens page 0. The
 * paging buttons call ShowPage, which swaps in the next texture and destroys the previous one;
 * closing destroys the current texture and the canvas.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Collections.Generic;

/// <summary>
///     帮助: 显示一个界面的帮助图片 (Files/help/界面名/)
/// </summary>
public class HelpController : MonoBehaviour
{
    public RawImage Page;
    public Text PageText;

    private string[] Pages;
    private int PageIndex;

    /// <summary>
    ///     登录后的界面
    /// </summary>
    public static void HelpShow(string Name)
    {
        HelpShowLocal(Name);
    }

    /// <summary>
    ///     本地帮助图片
    /// </summary>
    public static void HelpShowLocal(string Name)
    {
        string dir = GlobalClass.GetHelp_Path() + "/" + Name;
        List<string> pages = new List<string>();
        if (Directory.Exists(dir))
        {
            foreach (string f in Directory.GetFiles(dir))
            {
                // Only lowercase .png and .jpg files are taken, because EndsWith here compares
                // case-sensitively.
                if (f.EndsWith(".png") || f.EndsWith(".jpg"))
                    pages.Add(f);
            }
            // Page order is string order, so with files 1.png, 2.png and 10.png the order is 1,
            // 10, 2.
            pages.Sort(); // 按文件名排序
        }
        if (pages.Count == 0)
        {
            UguiNoticeBox.Show("暂无帮助");
            return;
        }
        GameObject Temp = Instantiate(Resources.Load("HelpCanvas")) as GameObject;
        Temp.name = "HelpCanvas";
        HelpController help = Temp.GetComponent<HelpController>();
        help.Pages = pages.ToArray();
        help.ShowPage(0);
    }

    void ShowPage(int index)
    {
        // The clamp keeps paging inside the list: with 3 pages, Next on index 2 asks for 3, gets 2
        // and still reads "3/3".
        PageIndex = Mathf.Clamp(index, 0, Pages.Length - 1);
        Destroy(Page.texture); //上一页的图不再用
        Page.texture = ImageTool.LoadTexture2DByPath(Pages[PageIndex]);
        Page.texture.name = Path.GetFileName(Pages[PageIndex]);
        PageText.text = (PageIndex + 1) + "/" + Pages.Length;
    }

    public void Next_Click()
    {
        ShowPage(PageIndex + 1);
    }

    public void Last_Click()
    {
        ShowPage(PageIndex - 1);
    }

    public void Close_Click()
    {
        Destroy(Page.texture);
        Destroy(gameObject);
    }
}
