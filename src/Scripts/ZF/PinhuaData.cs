/*
 * Pairs a Texture2D with a GameObject; struct copies share both referenced objects.
 */
using UnityEngine;

public struct PinhuaData
{
    public Texture2D Image;
    public GameObject PinhuaObject;

    public PinhuaData(Texture2D _image, GameObject _pinhuaObject)
    {
        Image = _image;
        PinhuaObject = _pinhuaObject;
    }
}
