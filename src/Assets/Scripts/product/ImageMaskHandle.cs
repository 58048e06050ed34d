/*
 * Turns pointer drags on a handle into events that carry the handle itself, so one listener can
 * serve several handles. Each drag event passes the pointer's screen-space movement since the
 * previous event. Nothing is raised while no handler is attached.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
///     图片遮罩上可以拖动的框或点: 把拖动传给遮罩(CutImageMask, TransformImageMask)
/// </summary>
public class ImageMaskHandle : MonoBehaviour, IDragHandler, IEndDragHandler
{
    public delegate void HandleDragEventHandler(ImageMaskHandle Handle, Vector2 Delta);
    public delegate void HandleEndDragEventHandler(ImageMaskHandle Handle);

    public event HandleDragEventHandler HandleDrag;
    public event HandleEndDragEventHandler HandleEndDrag;

    public void OnDrag(PointerEventData eventData)
    {
        if (HandleDrag != null)
        {
            HandleDrag(this, eventData.delta);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (HandleEndDrag != null)
        {
            HandleEndDrag(this);
        }
    }
}
