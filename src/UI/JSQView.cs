/*
 * Show instantiates the calculator canvas from Resources. Calculate_Click turns room metres and
 * tile millimetres into a whole-tile count, or shows an error for unparsable or non-positive
 * input. Close destroys the object this view sits on.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     瓷砖计算器: 按房间的长宽(米)和瓷砖的长宽(毫米)算出需要的瓷砖块数(整块计, 切开的也算一块)
/// </summary>
public class JSQView : MonoBehaviour
{
    public InputField RoomLength;
    public InputField RoomWidth;
    public InputField TileLength;
    public InputField TileWidth;
    public Text Result;

    public static void Show()
    {
        GameObject Canvas = Instantiate(Resources.Load("JSQCanvas")) as GameObject;
        Canvas.name = "JSQCanvas";
    }

    public void Calculate_Click()
    {
        float Length, Width, TLength, TWidth;
        if (!float.TryParse(RoomLength.text, out Length) || !float.TryParse(RoomWidth.text, out Width) ||
            !float.TryParse(TileLength.text, out TLength) || !float.TryParse(TileWidth.text, out TWidth) ||
            Length <= 0 || Width <= 0 || TLength <= 0 || TWidth <= 0)
        {
            Result.text = "请输入正确的尺寸";
            return;
        }
        // Each side is rounded up separately. Example: a 3.3 m by 2 m room with 600 mm tiles gives
        // ceil(5.5) = 6 by ceil(3.33) = 4, so 24 tiles.
        int Count = Mathf.CeilToInt(Length * 1000f / TLength) * Mathf.CeilToInt(Width * 1000f / TWidth);
        Result.text = "需要瓷砖：" + Count + "块";
    }

    public void Close()
    {
        Destroy(gameObject);
    }
}
