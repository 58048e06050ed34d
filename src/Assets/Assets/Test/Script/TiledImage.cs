using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;

[AddComponentMenu("UI/TiledImage")]
public class TiledImage : RawImage
{
    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        Vector2 sizeDetail = rectTransform.sizeDelta;
        if (texture != null) uvRect = new Rect(0, 0, sizeDetail.x / texture.width, sizeDetail.y / texture.height);
    }
}
