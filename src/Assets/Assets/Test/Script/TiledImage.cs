/*
 * Tiles a RawImage's texture at pixel scale: each resize sets uvRect to rect size over texture
 * size, so a 300-wide rect on a 100-wide texture repeats it three times.
 */
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;

[AddComponentMenu("UI/TiledImage")]
public class TiledImage : RawImage
{
    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        Vector2 size = rectTransform.sizeDelta;
        if (texture != null) uvRect = new Rect(0, 0, size.x / texture.width, size.y / texture.height);
    }
}
