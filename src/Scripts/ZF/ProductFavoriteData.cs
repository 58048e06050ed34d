/*
 * Links a favorite record id to a product id; ToString is not overridden.
 */
using UnityEngine;

public struct ProductFavoriteData
{
    public string Id;
    public string Product_Id;

    public ProductFavoriteData(string fid, string pid)
    {
        Id = fid;
        Product_Id = pid;
    }
}
