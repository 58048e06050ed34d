/*
 * One paving group read from a plan's paving file: its name, its count kept as a string, and the
 * list of product names it uses.
 */
using System.Collections;

/// <summary>
///     方案铺贴文件里的一组铺贴: 铺贴名, 数量, 用到的产品
/// </summary>
public class ModePavingInformation
{
    public string PavingName;
    public string PavingNum;
    public ArrayList ProductNames;

    public ModePavingInformation(string pavingName, string pavingNum, ArrayList productNames)
    {
        PavingName = pavingName;
        PavingNum = pavingNum;
        ProductNames = productNames;
    }
}
