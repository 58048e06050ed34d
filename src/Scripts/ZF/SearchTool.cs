/*
 * Scans the list in order, comparing each element's ToString with Key. The first match wins, and a
 * missing key gives default(T), which is null for reference types.
 */
using System.Collections.Generic;

/// <summary>
///     按ID查找列表里的数据(数据的ToString是它的ID)
/// </summary>
public static class SearchTool
{
    /// <summary>
    ///     找不到时返回默认值
    /// </summary>
    public static T SearchData<T>(List<T> List, string Key)
    {
        for (int i = 0; i < List.Count; i++)
        {
            if (List[i].ToString() == Key)
            {
                return List[i];
            }
        }
        return default(T);
    }
}
