/*
 * Value record for a user's VR entry: id, scene number, creation time, image path and URL, all
 * strings; ToString returns Id.
 */
using UnityEngine;

public struct UserVRData
{
    public string Id;
    public string SceneNumber;
    public string CreatTime;
    public string Image;
    public string Url;

    public UserVRData(string _id, string _scenenumber, string _creattime, string _image, string _url)
    {
        Id = _id;
        SceneNumber = _scenenumber;
        CreatTime = _creattime;
        Image = _image;
        Url = _url;
    }

    public override string ToString()
    {
        return Id;
    }
}
