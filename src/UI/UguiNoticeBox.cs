/*
 * Keeps at most one notice canvas, created on demand and kept across scene loads. Each Show
 * replaces its text and restarts the hide countdown, so ShowTime counts from the latest message.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
///     提示条, 显示一会儿后自己消失
/// </summary>
public class UguiNoticeBox : MonoBehaviour
{
    public Text Message;

    /// <summary>
    ///     显示的秒数
    /// </summary>
    public float ShowTime = 2f;

    private static GameObject NoticeBox;

    public static void Show(string message)
    {
        if (NoticeBox == null)
        {
            NoticeBox = (GameObject)Instantiate(Resources.Load("NoticeBoxCanvas"));
            NoticeBox.name = "NoticeBoxCanvas";
            DontDestroyOnLoad(NoticeBox);                   // 切换场景时还在
        }
        var box = NoticeBox.GetComponent<UguiNoticeBox>();
        box.Message.text = message;
        box.StopAllCoroutines();
        box.StartCoroutine(box.IHide());
    }

    IEnumerator IHide()
    {
        yield return new WaitForSeconds(ShowTime);
        Destroy(gameObject);
        // Clearing the static reference lets the next Show create a new canvas instead of reaching
        // the destroyed one.
        NoticeBox = null;
    }
}
