/*
 * Scales a flat mesh to Diameter on x and y, with a fixed Thickness on z. It keeps each textured
 * Unlit/Texture material's tiling in step: repeats equal Diameter times the mesh bound size times
 * 1000, divided by the texture's pixel size. ChangeTexture and GetTextures address materials by
 * their index in the renderer's array.
 */
using UnityEngine;
using System.Collections.Generic;

public class PinhuaMonomer : MonoBehaviour
{
    private float _diameter = 1f;
    public float Diameter
    {
        get { return _diameter; }
        // Example: Diameter 2, mesh bounds 0.5 wide and a 500-pixel texture give 2×0.5×1000/500 =
        // 2 repeats; materials without a texture are skipped.
        set
        {
            _diameter = value;
            gameObject.transform.localScale = new Vector3(_diameter, _diameter, Thickness);
            Mesh m = GetComponent<MeshFilter>().mesh;
            for (int i=0;i<GetComponent<MeshRenderer>().materials.Length;i++)
            {
                if (GetComponent<MeshRenderer>().materials[i].shader.name == "Unlit/Texture" && GetComponent<MeshRenderer>().materials[i].mainTexture != null)
                {
                    GetComponent<MeshRenderer>().materials[i].mainTextureScale = new Vector2(value * m.bounds.size.x * 1000 / GetComponent<MeshRenderer>().materials[i].mainTexture.width,
                            value * m.bounds.size.y * 1000 / GetComponent<MeshRenderer>().materials[i].mainTexture.height);
                }
            }
        }
    }

    private float Thickness = 0.01f;

    /// <summary>
    /// Rebinds each material to the shader that Shader.Find returns for its name, then applies the
    /// default scale without touching tiling.
    /// </summary>
    void Start()
    {
        for (int i = 0; i < GetComponent<MeshRenderer>().materials.Length; i++)
        {
            GetComponent<MeshRenderer>().materials[i].shader = Shader.Find(GetComponent<MeshRenderer>().materials[i].shader.name);
        }
        gameObject.transform.localScale = new Vector3(_diameter, _diameter, Thickness);
    }

    /// <summary>
    /// 改变图片
    /// </summary>
    public void ChangeTexture(int index,Texture2D Tex)
    {
        // index must lie within the materials array, and Tex must be non-null, since its width and
        // height divide the tiling.
        Mesh m = GetComponent<MeshFilter>().mesh;
        GetComponent<MeshRenderer>().materials[index].mainTexture = Tex;
        GetComponent<MeshRenderer>().materials[index].mainTextureScale = new Vector2(Diameter * m.bounds.size.x * 1000 / GetComponent<MeshRenderer>().materials[index].mainTexture.width,
            Diameter * m.bounds.size.y * 1000 / GetComponent<MeshRenderer>().materials[index].mainTexture.height);
    }

    /// <summary>
    /// 获取所有的花片
    /// </summary>
    public List<Texture2D> GetTextures(out List<int> indexs)
    {
        List<Texture2D> textures = new List<Texture2D>();
        indexs = new List<int>();
        for (int i=0;i<transform.GetComponent<MeshRenderer>().materials.Length;i++)
        {
            if (transform.GetComponent<MeshRenderer>().materials[i].shader.name=="Unlit/Texture")
            {
                textures.Add(transform.GetComponent<MeshRenderer>().materials[i].mainTexture as Texture2D);
                indexs.Add(i);
            }
        }
        return textures;
    }


}
