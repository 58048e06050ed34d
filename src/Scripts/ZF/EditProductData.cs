/*
 * Value record for an editable product with id, name, three image paths, type, parent id, parent
 * name and size; ToString returns Id.
 */
using UnityEngine;

public struct EditProductData
{
    public string Id;
    public string Name;
    public string MinImage;
    public string PutieImage;
    public string BigImage;//大图地址
    public string Type;
    public string ParentId;
    public string Size;
    public string ParentName;

    /// <summary>
    /// Argument order differs from field order, with parent name before size: new
    /// EditProductData(..., "p1", "Floor", "600") sets ParentName to "Floor" and Size to "600".
    /// </summary>
    public EditProductData(string _id, string _name, string _minimage, string _putieimage, string _bigimage, string _type, string _parendid, string _parentname, string _size)
    {
        Id = _id;
        Name = _name;
        MinImage = _minimage;
        PutieImage = _putieimage;
        BigImage = _bigimage;
        Type = _type;
        ParentId = _parendid;
        ParentName = _parentname;
        Size = _size;
    }

    public override string ToString()
    {
        return Id;
    }
}
