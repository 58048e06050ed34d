/*
 * Builds one wave-line strip as a thin cube lying between two floor points and tiles its texture
 * at one pixel per millimetre. The constructor parents the cube under BodaxianController.Init, so
 * that controller must exist first. SetEndPoint re-places the cube and calls SetTexture to
 * recompute the tiling. GetXMLString and GetBodaxianData write and read the same attribute names
 * to save and restore a plan.
 */
using System.Xml;
using UnityEngine;

/// <summary>
/// 一条波打线：地面上从起点到终点、一定宽度的砖条，贴图按 1像素=1毫米 平铺
/// </summary>
public class BodaxianData
{
    public string Name;             //物体名
    public Texture2D LineTexture;   //波打线的砖（名字为产品名）
    public Vector3 StartPoint;      //起点
    public Vector3 EndPoint;        //终点
    public float Width;             //宽度（米）
    public GameObject LineObject;   //场景中的砖条

    public BodaxianData(string name, Vector3 start, Vector3 end, float width, Texture2D tex)
    {
        Name = name;
        StartPoint = start;
        Width = width;
        LineObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
        LineObject.name = name;
        LineObject.tag = "bodaxian";
        LineObject.layer = LayerMask.NameToLayer("House");
        LineObject.transform.SetParent(BodaxianController.Init.transform);
        LineObject.GetComponent<MeshRenderer>().material.shader = Shader.Find("MyShader/Zhuan");
        LineTexture = tex;
        SetEndPoint(end);
    }

    /// <summary>
    /// 设置终点：摆放砖条并重算平铺
    /// </summary>
    public void SetEndPoint(Vector3 end)
    {
        EndPoint = end;
        Vector3 dir = EndPoint - StartPoint;
        // The centre is 1 mm up and the height is 2 mm, so the cube's bottom face sits exactly on
        // the floor plane.
        LineObject.transform.position = (StartPoint + EndPoint) / 2f + Vector3.up * 0.001f;
        // Unity's Y rotation turns clockwise seen from above, so the yaw is the negated atan2. For
        // a line along +z this gives -90°, which turns the cube's local x (its length) onto +z.
        LineObject.transform.rotation = Quaternion.Euler(0, -Mathf.Atan2(dir.z, dir.x) * Mathf.Rad2Deg, 0);
        LineObject.transform.localScale = new Vector3(dir.magnitude, 0.002f, Width);
        SetTexture(LineTexture);
    }

    /// <summary>
    /// 换砖：沿长度按实际尺寸平铺，宽度方向切砖
    /// </summary>
    public void SetTexture(Texture2D tex)
    {
        LineTexture = tex;
        LineTexture.wrapMode = TextureWrapMode.Repeat;
        Material mat = LineObject.GetComponent<MeshRenderer>().material;
        mat.mainTexture = LineTexture;
        // Example: a 3 m line with a 600 px wide texture repeats 3000/600 = 5 times along its
        // length. A 0.15 m width on a 600 px tall texture gives 0.25, showing a quarter of a tile
        // across.
        mat.mainTextureScale = new Vector2(Vector3.Distance(StartPoint, EndPoint) * 1000f / LineTexture.width, Width * 1000f / LineTexture.height);
    }

    /// <summary>
    /// 方案中的一条记录，贴图另存为 bodaxian{index}.jpg
    /// </summary>
    public string GetXMLString(int index)
    {
        return "<xml type='bodaxian' texturename='bodaxian" + index.ToString() + ".jpg' productname='" + LineTexture.name + "' name='" + Name + "' start='" + StartPoint.ToString("0.000") + "' end='" + EndPoint.ToString("0.000") + "' width='" + Width.ToString("0.000") + "'/>";
    }

    /// <summary>
    /// 从方案记录恢复一条波打线（贴图已按产品名命名）
    /// </summary>
    public static BodaxianData GetBodaxianData(XmlNode node, Texture2D texture)
    {
        return new BodaxianData(node.Attributes["name"].Value, GlobalClass.StringToVector3(node.Attributes["start"].Value), GlobalClass.StringToVector3(node.Attributes["end"].Value), float.Parse(node.Attributes["width"].Value), texture);
    }
}
