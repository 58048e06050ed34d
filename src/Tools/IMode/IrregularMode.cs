/*
 * Drives the child named Zhuan and keeps the shared IrregularController.UserIrregular size in step
 * with it. Awake rebinds each material's shader by name. When IsGetProductSize is set, Awake works
 * out width and height from the texture on material 0. In every case it then pushes width and
 * height to UserIrregular and calls UpdateRenderTexture. SetTexture repeats that sizing when slot
 * 0 changes. SetZhuanFengColor and GetTextures pick materials by shader name.
 */
using UnityEngine;
using System.Collections.Generic;

public class IrregularMode : MonoBehaviour
{
    /// <summary> 贴图宽度  </summary>
    public int width;
    /// <summary> 贴图高度  </summary>
    public int height;

    /// <summary>
    ///     缩放倍数。   用于放大缩小
    /// </summary>
    public Vector2 Scale = new Vector2(1, 1);

    public bool IsGetProductSize;

    void Awake()
    {
        for (int i = 0; i < transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials.Length; i++)
        {
            transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials[i].shader = Shader.Find(transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials[i].shader.name);
        }

        if (IsGetProductSize)
        {
            // Texture size times Scale, divided by ImageTool.IrregularScale(), rounded down: a
            // 1001x500 texture with Scale (1,1) and a result of 2 gives width 500 (500.5 floored)
            // and height 250.
            width = Mathf.FloorToInt(transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials[0].mainTexture.width * Scale.x / ImageTool.IrregularScale());
            height = Mathf.FloorToInt(transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials[0].mainTexture.height * Scale.y / ImageTool.IrregularScale());
            IrregularController.UserIrregular.SizeScaleValue = ImageTool.IrregularScale();
        }

        // Without IsGetProductSize, the inspector values of width and height are pushed unchanged;
        // the size must be set before UpdateRenderTexture is called.
        IrregularController.UserIrregular.Width = width;
        IrregularController.UserIrregular.Height = height;
        IrregularController.UserIrregular.UpdateRenderTexture();
    }

    /// <summary>
    ///     设置异形产品对象的贴图
    /// </summary>
    /// <param name="tex">贴图文件</param>
    /// <param name="index">位置</param>
    public void SetTexture(Texture tex, int index)
    {
        transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials[index].mainTexture = tex;
        // Only slot 0 drives the product size; a texture put into any other index just replaces
        // that material's texture.
        if (IsGetProductSize && index == 0)
        {
            width = Mathf.FloorToInt(tex.width * Scale.x / ImageTool.IrregularScale());
            height = Mathf.FloorToInt(tex.height * Scale.y / ImageTool.IrregularScale());
            IrregularController.UserIrregular.Width = width;
            IrregularController.UserIrregular.Height = height;
            IrregularController.UserIrregular.SizeScaleValue = ImageTool.IrregularScale();
            IrregularController.UserIrregular.UpdateRenderTexture();
        }
    }

    /// <summary>
    ///     设置转风颜色
    /// </summary>
    /// <param name="clr"></param>
    public void SetZhuanFengColor(Color clr)
    {
        for (int i = 0; i < transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials.Length; i++)
        {
            if (transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials[i].shader.name == "Unlit/Color")
            {
                transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials[i].color = clr;
                // The break means only the first Unlit/Color material is tinted, unlike
                // ConventionMode, which tints all of them.
                break;
            }
        }
    }

    /// <summary>
    ///     取得图片信息
    /// </summary>
    /// <returns></returns>
    public List<Texture2D> GetTextures(out List<int> indexs)
    {
        // For a texture that is not a Texture2D, "as" yields null, and that null is still added,
        // so textures and indexs stay aligned entry for entry.
        List<Texture2D> textures = new List<Texture2D>();
        indexs = new List<int>();
        for (int i = 0; i < transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials.Length; i++)
        {
            if (transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials[i].shader.name == "Unlit/Texture")
            {
                textures.Add(transform.FindChild("Zhuan").GetComponent<MeshRenderer>().materials[i].mainTexture as Texture2D);
                // indexs holds the material slot of each texture at the same position, so a slot
                // can be passed back to SetTexture.
                indexs.Add(i);
            }
        }
        return textures;
    }
}
