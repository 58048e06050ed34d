/*
 * Forwards scrollbar drags to a ScrollViewGrid. IsUpdate is false while dragging; on release it
 * turns true again and a load pass starts via ScrollBarSetItem.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class ScrollViewGridScrollBar : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public Direction MoveDirection;
    float distance;
    public ScrollViewGrid SVG;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (MoveDirection == Direction.横向)
        {
            distance = eventData.position.x;
        }
        else
        {
            distance = eventData.position.y;
        }
    }
    public void OnDrag(PointerEventData eventData)
    {
        SVG.IsUpdate = false;
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        
        SVG.IsUpdate = true;
        if (MoveDirection == Direction.横向)
        {
            // Negated, so dragging the bar right by 200 passes -200.
            SVG.ScrollBarSetItem((-(eventData.position.x - distance)));
        }
        else
        {
            SVG.ScrollBarSetItem(-(eventData.position.y - distance));
        }
    }
}
