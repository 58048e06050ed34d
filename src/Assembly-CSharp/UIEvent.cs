/*
 * Re-exposes a sibling Button's click and Toggle's value change as C# events, wired once in Awake.
 * Clicks pass this GameObject and toggle changes pass the Toggle itself.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     界面事件转发: 按钮点击时传出自己的物体, 开关变化时传出开关
/// </summary>
public class UIEvent : MonoBehaviour
{
    public delegate void UnityUIHandle<T>(T arg);

    public event UnityUIHandle<GameObject> OnClick;
    public event UnityUIHandle<Toggle> OnToggleValueChange;

    void Awake()
    {
        Button Btn = GetComponent<Button>();
        if (Btn != null)
        {
            // With no subscribers, a click does nothing.
            Btn.onClick.AddListener(() => { if (OnClick != null) OnClick(gameObject); });
        }
        Toggle Tog = GetComponent<Toggle>();
        if (Tog != null)
        {
            // The new bool is not forwarded, so handlers read Tog.isOn.
            Tog.onValueChanged.AddListener(value => { if (OnToggleValueChange != null) OnToggleValueChange(Tog); });
        }
    }
}
