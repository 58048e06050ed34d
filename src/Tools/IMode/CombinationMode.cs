using UnityEngine;

public class CombinationMode : MonoBehaviour
{

    /// <summary> 贴图宽度  </summary>
    public int Width = 800;

    /// <summary> 贴图高度  </summary>
    public int Height = 800;


    // Use this for initialization
    void Awake()
    {
        // Reading materials gives this renderer its own instances; each one's shader is
        // re-resolved by its own name through Shader.Find.
        for (int i = 0; i < transform.GetComponent<MeshRenderer>().materials.Length; i++)
        {
            transform.GetComponent<MeshRenderer>().materials[i].shader = Shader.Find(transform.GetComponent<MeshRenderer>().materials[i].shader.name);
        }
    }
}
