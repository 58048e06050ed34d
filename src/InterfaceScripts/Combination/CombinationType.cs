/// <summary>
///     组合类型: 花片, 转角波打线
/// </summary>
public enum CombinationType
{
    /// <summary>
    /// Members take the values 0 and 1 in this order. Adding new ones at the end keeps those
    /// values.
    /// </summary>
    huapian,
    zjbdx
}
