/*
 * Pairs an array of toggles with an array of pages by position. Whichever toggle turns on sets the
 * current index, and only the page at that index is left active. ValueChange fires after the pages
 * are switched.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
///     标签栏(如场景库的 0场景, 1户型, 2楼盘): 切换时显示对应的页并通知(ValueChange)
/// </summary>
public class TabsController : MonoBehaviour
{
    public Toggle[] TabList;
    public GameObject[] Pages;
    public UnityEvent ValueChange = new UnityEvent();

    private int TabIndex;

    /// <summary>
    ///     当前标签
    /// </summary>
    public int Index
    {
        get { return TabIndex; }
    }

    protected virtual void Awake()
    {
        for (int i = 0; i < TabList.Length; i++)
        {
            Toggle Tog = TabList[i];
            Tog.onValueChanged.AddListener(value => Tab_ValueChange(Tog));
        }
    }

    private void Tab_ValueChange(Toggle Tog)
    {
        // The toggle that is on becomes non-interactable, so it cannot be clicked off and leave no
        // tab selected; a toggle turning off becomes clickable again.
        Tog.interactable = !Tog.isOn;
        if (Tog.isOn)
        {
            TabIndex = System.Array.IndexOf(TabList, Tog);
            for (int i = 0; i < Pages.Length; i++)
            {
                Pages[i].SetActive(i == TabIndex);
            }
            ValueChange.Invoke();
        }
    }
}
