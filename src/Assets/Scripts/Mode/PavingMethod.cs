/// <summary>
///     铺贴方式: 常规模版(也写作Standard), 不规则造型
/// </summary>
public enum PavingMethod
{
    Convention,
    Standard = Convention,
    Irregular
}
