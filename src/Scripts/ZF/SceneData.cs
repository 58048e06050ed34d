/*
 * Value record for a scene: id, number, thumbnail, panorama path, Istour, Area, VIP, text, an int
 * Type and Version. The two constructors differ only in whether the last three values are
 * supplied.
 */
using UnityEngine;

public struct SceneData
{
    /// <summary>
    /// 场景编号
    /// </summary>
    public string Scene_Number;

    /// <summary>
    /// 场景缩略图
    /// </summary>
    public string Scene_Image;

    /// <summary>
    /// 全景图地址
    /// </summary>
    public string Scene_Path;

    public string Scene_ID;

    public string Istour;

    public string Area;

    public string VIP;

    public string Scene_Text;

    public int Type;

    public string Version;

    /// <summary>
    /// This short form sets Scene_Text and Version to string.Empty and Type to 0.
    /// </summary>
    public SceneData(string id, string number, string image, string path, string istour, string area, string vip)
    {
        Scene_ID = id;
        Scene_Number = number;
        Scene_Image = image;
        Scene_Path = path;
        Istour = istour;
        Area = area;
        VIP = vip;
        Scene_Text = string.Empty;
        Type = 0;
        Version = string.Empty;
    }

    public SceneData(string id, string number, string image, string path, string istour, string area, string vip, string text, int type,string version)
    {
        Scene_ID = id;
        Scene_Number = number;
        Scene_Image = image;
        Scene_Path = path;
        Istour = istour;
        Area = area;
        VIP = vip;
        Scene_Text = text;
        Type = type;
        Version = version;
    }

    /// <summary>
    /// 得到一个空场景数据
    /// </summary>
    public SceneData GetEmpty()
    {
        // Unlike ProductMenuData.GetEmpty this is an instance method, so it needs an existing
        // value to be called on; it ignores that value's fields and returns all-empty strings with
        // Type 0.
        return new SceneData(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
    }

    public override string ToString()
    {
        // Returns Scene_ID, not Scene_Number.
        return Scene_ID;
    }
}
