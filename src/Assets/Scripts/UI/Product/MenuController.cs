using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     PeiZhuan场景的主菜单: 配砖(场景库), 产品, 管理中心; 选中哪个开关显示哪个栏目
/// </summary>
public class MenuController : MonoBehaviour
{
    public static MenuController Init;

    /// <summary>
    ///     栏目开关(同一个ToggleGroup): 0配砖, 1产品, 2管理中心
    /// </summary>
    public Toggle[] MenuList;

    /// <summary>
    ///     对应的栏目
    /// </summary>
    public GameObject[] Panels;

    void Awake()
    {
        Init = this;
        for (int i = 0; i < MenuList.Length; i++)
        {
            Toggle Tog = MenuList[i];
            Tog.onValueChanged.AddListener(value => Menu_ValueChange(Tog));
        }
    }

    private void Menu_ValueChange(Toggle Tog)
    {
        Tog.interactable = !Tog.isOn;
        if (Tog.isOn)
        {
            int Index = System.Array.IndexOf(MenuList, Tog);
            for (int i = 0; i < Panels.Length; i++)
            {
                Panels[i].SetActive(i == Index);
            }
        }
    }

    /// <summary>
    ///     切换到配砖(场景库)
    /// </summary>
    public void SelectPeiZhuan()
    {
        MenuList[0].isOn = true;
    }
}
