/*
 * Holds the scene's wave-line controller in the static Init. BodaxianData parents every strip it
 * builds to Init, so this object must have woken before any line is made. CreatLine records each
 * new strip, and ChangeTexture finds a strip by its scene object to retile it. A null texture or
 * an unknown object changes nothing.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 波打线控制：打开绘制界面，保存已画的波打线（方案保存和恢复用），给波打线换砖
/// </summary>
public class BodaxianController : MonoBehaviour
{
    public static BodaxianController Init;
    //已画的波打线
    public List<BodaxianData> BodaxianList = new List<BodaxianData>();

    void Awake()
    {
        Init = this;
    }

    /// <summary>
    /// 打开波打线绘制界面（用当前选中的产品）
    /// </summary>
    public void Show()
    {
        // The canvas is instantiated only while DrawWaveLineController.Init is null; otherwise
        // Show does nothing.
        if (DrawWaveLineController.Init == null)
        {
            GameObject ob = (GameObject)Instantiate(Resources.Load("BodaxianCanvas"));
            ob.name = "BodaxianCanvas";
        }
    }

    /// <summary>
    /// 新建一条波打线（起点终点在地面上，宽度单位米）
    /// </summary>
    public BodaxianData CreatLine(Vector3 start, Vector3 end, float width, Texture2D tex)
    {
        BodaxianData data = new BodaxianData("Bodaxian" + BodaxianList.Count, start, end, width, tex);
        BodaxianList.Add(data);
        return data;
    }

    /// <summary>
    /// 铺贴到波打线上：替换这条波打线的砖
    /// </summary>
    public void ChangeTexture(GameObject target, Texture2D tex)
    {
        if (tex == null) return;
        BodaxianData data = BodaxianList.Find(b => b.LineObject == target);
        if (data != null)
        {
            data.SetTexture(tex);
        }
    }
}
