/*
 * Replaces LogoImage's sprite with the brand folder's MainLogo.png or DIYLogo.png, chosen by Type,
 * when that file exists; otherwise the image keeps its current sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class LoadLogo : MonoBehaviour
{
    public Image LogoImage;
    public LogoType Type;
    public enum LogoType
    { 
        Main,DIY
    }
    // Use this for initialization
    void Start()
    {
        // GetBrand_FilePath also creates the brand folder if it is missing.
        string BrandPath = GlobalClass.GetBrand_FilePath();

        switch (Type)
        {
            case LogoType.Main:
                BrandPath += "/MainLogo.png";
                break;
            case LogoType.DIY:
                BrandPath += "/DIYLogo.png";
                break;
        }

        if(File.Exists(BrandPath))
        { 
            LogoImage.sprite = ImageTool.LoadSpritByPath(BrandPath,true);
        }
    }
}
