/// <summary>
///     画布缩放: 界面按1024宽设计
/// </summary>
public static class UICanvesScaler
{
    /// <summary>
    ///     画布高度(参考分辨率下)
    /// </summary>
    public static float GetScaleHeight()
    {
        return GlobalClass.GetScaleSceneHeight();
    }
}
