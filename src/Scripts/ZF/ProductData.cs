/*
 * Value record for a product id, name and image paths; ToString returns Product_ID.
 */
using UnityEngine;

public struct ProductData
{
    public string Product_ID;

    public string Product_Name;

    public string Product_Path;
    public string Product_BigPath;

    /// <summary>
    /// bigpath defaults to an empty string, so three-argument calls leave Product_BigPath empty.
    /// </summary>
    public ProductData(string id, string name, string path,string bigpath="")
    {
        Product_ID = id;
        Product_Name = name;
        Product_Path = path;
        Product_BigPath = bigpath;

    }


    public override string ToString()
    {
        return Product_ID;
    }
}
