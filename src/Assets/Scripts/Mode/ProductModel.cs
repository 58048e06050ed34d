/// <summary>
///     铺贴模式: 替换墙地面的贴图(也写作Paving), 创意铺贴(拖出砖块)
/// </summary>
public enum ProductModel
{
    Show,
    Paving = Show,
    Creat
}
