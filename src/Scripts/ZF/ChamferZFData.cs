/*
 * Value record for one chamfer entry: id, title, thumbnail path Src and large image path; ToString
 * yields only Id.
 */
using UnityEngine;

public struct ChamferZFData
{
    public string Id;
    public string Title;
    public string Src;
    public string BigImage;

    public ChamferZFData(string _id, string _title, string _src,string _bigimage)
    {
        Id = _id;
        Title = _title;
        Src = _src;
        BigImage = _bigimage;
    }

    public override string ToString()
    {
        return Id;
    }
}
