/// <summary>
///     拼花类型: 单波打线(ph01), 双波打线(ph02), 单体
/// </summary>
public enum PinhuaType
{
    oneBodaxian,
    twoBodaxian,
    monomer
}
