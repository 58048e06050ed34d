/*
 * A plain record of one paved surface's state: mesh name, scale, texture, paving property and
 * visibility, plus two sets of tiling and offset values.
 */
using UnityEngine;

/// <summary>
///     一个铺贴面的记录, 用于撤销和还原
/// </summary>
public class ModePaving
{
    public string ModeName;
    public Vector3 ModeLocalScale;
    public Texture ModeTexture;
    public string PavingPropertie;
    public bool Meshenable;
    public Vector2 Tiling;
    public Vector2 Offset;
    public Vector2 ZFTiling;
    public Vector2 ZFOffset;
}
