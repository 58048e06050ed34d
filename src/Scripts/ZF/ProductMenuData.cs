/*
 * Value record for a menu node with Id, Name, ParentId, Prodiy and Type; ToString returns Id.
 */
using UnityEngine;

public struct ProductMenuData
{
    public string Id;
    public string Name;
    public string ParentId;
    public string Prodiy;
    public string Type;

    public ProductMenuData(string _id, string _name, string _parentid, string _prodiy, string _type)
    {
        Id = _id;
        Name = _name;
        ParentId = _parentid;
        Prodiy = _prodiy;
        Type = _type;
    }

    public override string ToString()
    {
        return Id;
    }

    /// <summary>
    /// 得到一个空的菜单数据
    /// </summary>
    public static ProductMenuData GetEmpty()
    {
        // Every field is string.Empty rather than null, so callers can compare fields with
        // string.Empty without null checks.
        return new ProductMenuData(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
    }
}
