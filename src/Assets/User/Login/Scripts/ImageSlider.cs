/*
 * Drives a filled image and a whole-percent label from one value clamped to 0-1.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     进度条 (资源下载进度)
/// </summary>
public class ImageSlider : MonoBehaviour
{
    public Image Fill;
    public Text ValueText;

    private float SliderValue;

    /// <summary>
    ///     进度 0-1
    /// </summary>
    public float Value
    {
        get { return SliderValue; }
        set
        {
            SliderValue = Mathf.Clamp01(value);
            Fill.fillAmount = SliderValue;
            // The percent is floored: 0.999 shows 99%, and values above 1 show 100%.
            ValueText.text = Mathf.FloorToInt(SliderValue * 100) + "%";
        }
    }
}
