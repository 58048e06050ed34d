using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     开关事件转发: 开关每次变化(打开和关闭)都传出开关自己
/// </summary>
public class ToggleValueChange : MonoBehaviour
{
    public delegate void ToggleValueChangeEventHandler(Toggle tog);
    public event ToggleValueChangeEventHandler ValueChange;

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
}
