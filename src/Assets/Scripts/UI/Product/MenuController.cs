using UnityEngine;

/// <summary>
///     PeiZhuan场景的主菜单: 配砖(场景库), 产品, 管理中心; 和场景库的标签栏一样, 选中哪个开关显示哪个栏目
/// </summary>
public class MenuController : TabsController
{
    public static MenuController Init;

    protected override void Awake()
    {
        Init = this;
        base.Awake();
    }

    /// <summary>
    ///     切换到配砖(场景库)
    /// </summary>
    public void SelectPeiZhuan()
    {
        TabList[0].isOn = true;
    }
}
