/*
 * Keeps the most recently awakened instance in Init so the static Hide and Show can switch its
 * object. Both do nothing until an instance has woken.
 */
using UnityEngine;

/// <summary>
///     悬浮按钮: 进入DIY场景时隐藏, 回到场景库时显示
/// </summary>
public class FloatingController : MonoBehaviour
{
    public static FloatingController Init;

    void Awake()
    {
        Init = this;
    }

    public static void Hide()
    {
        if (Init != null)
        {
            Init.gameObject.SetActive(false);
        }
    }

    public static void Show()
    {
        if (Init != null)
        {
            Init.gameObject.SetActive(true);
        }
    }
}
