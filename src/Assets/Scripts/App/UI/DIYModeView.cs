/*
 * Show loads the DIYModeCanvas prefab and stores the close callback on its view. It then places a
 * new Manage/DIYMode page under Content. Close_Click destroys the canvas and then invokes the
 * callback.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
///     房间里的DIY模板管理弹窗: 装着管理中心的模板页(Manage/DIYMode), 关闭后回调让房间重新加载模板列表
/// </summary>
public class DIYModeView : MonoBehaviour
{
    /// <summary>
    ///     模板页的父物体
    /// </summary>
    public Transform Content;

    private UnityAction OnClosed;

    #region 显示
    public static void Show(UnityAction onClosed)
    {
        GameObject Canvas = Instantiate(Resources.Load("DIYModeCanvas")) as GameObject;
        Canvas.name = "DIYModeCanvas";
        DIYModeView View = Canvas.GetComponent<DIYModeView>();
        View.OnClosed = onClosed;
        GameObject Page = Instantiate(Resources.Load("Manage/DIYMode")) as GameObject;
        Page.name = "DIYMode";
        Page.transform.SetParent(View.Content, false);
        // The page's scale is reset to 1 after it is parented.
        Page.transform.localScale = new Vector3(1, 1, 1);
    }
    #endregion

    #region 关闭
    public void Close_Click()
    {
        // Destroy takes effect at the end of the frame, so the callback below still runs on this
        // component.
        Destroy(gameObject);
        if (OnClosed != null)
        {
            OnClosed();
        }
    }
    #endregion
}
