/*
 * Keeps the MeshRenderer materials of the assigned Zhuan object in line with this product's
 * settings. Awake rebinds each material's shader by looking up its current name with Shader.Find.
 * SetTexture and SetZhuanfengcolor then find materials only by shader name: the texture goes on
 * Unlit/Texture materials and the colour on Unlit/Color ones.
 */
using UnityEngine;

public class ConventionMode : MonoBehaviour
{
    public float WidthScale;
    public float HeightScale;
    public GameObject Zhuan;
    public bool NoZhuanFeng;



    void Awake()
    {
        for (int i = 0; i < Zhuan.GetComponent<MeshRenderer>().materials.Length; i++)
        {
            Zhuan.GetComponent<MeshRenderer>().materials[i].shader = Shader.Find(Zhuan.GetComponent<MeshRenderer>().materials[i].shader.name);
        }
    }
    /// <summary>
    ///     设置贴图
    /// </summary>
    /// <param name="Tex"></param>
    public void SetTexture(Texture Tex)
    {
        for (int i = 0; i < Zhuan.GetComponent<MeshRenderer>().materials.Length; i++)
        {
            // Every material whose shader is Unlit/Texture gets the same texture, not just the
            // first one found.
            if (Zhuan.GetComponent<MeshRenderer>().materials[i].shader.name=="Unlit/Texture")
            {
                Zhuan.GetComponent<MeshRenderer>().materials[i].mainTexture= Tex;
               
            }
        }  
    }
    /// <summary>
    ///     设置转风颜色
    /// </summary>
    /// <param name="clr"></param>
    public void SetZhuanfengcolor(Color clr)
    {
        // When NoZhuanFeng is true the call does nothing, so no Unlit/Color material is tinted.
        if (NoZhuanFeng == false)
        {
            for (int i = 0; i < Zhuan.GetComponent<MeshRenderer>().materials.Length; i++)
            {
                if (Zhuan.GetComponent<MeshRenderer>().materials[i].shader.name == "Unlit/Color")
                {
                    Zhuan.GetComponent<MeshRenderer>().materials[i].color = clr;

                }
            }
        }
    
    }

}
