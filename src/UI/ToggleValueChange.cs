/*
 * Relays every onValueChanged of the toggle on the same object, turning on or off, as ValueChange.
 * LongPress is raised when a pointer stays down for LongPressTime seconds; releasing earlier
 * cancels the pending call.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
///     开关事件转发: 开关每次变化(打开和关闭)都传出开关自己; 按住不放一会儿是长按
/// </summary>
public class ToggleValueChange : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public delegate void ToggleValueChangeEventHandler(Toggle tog);
    public event ToggleValueChangeEventHandler ValueChange;

    public delegate void LongPressEventHandler(Toggle tog);
    public event LongPressEventHandler LongPress;

    /// <summary>
    ///     长按的秒数
    /// </summary>
    public float LongPressTime = 1f;

    void Awake()
    {
        Toggle Tog = GetComponent<Toggle>();
        Tog.onValueChanged.AddListener(value =>
        {
            if (ValueChange != null)
            {
                ValueChange(Tog);
            }
        });
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Invoke by name runs OnLongPress after LongPressTime seconds unless OnPointerUp cancels
        // it first.
        Invoke("OnLongPress", LongPressTime);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        CancelInvoke("OnLongPress");
    }

    void OnLongPress()
    {
        if (LongPress != null)
        {
            LongPress(GetComponent<Toggle>());
        }
    }
}
