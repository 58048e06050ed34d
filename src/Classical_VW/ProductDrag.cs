/*
 * Lets a product item in a scrolling list be dragged out as a floating icon, or scroll the list
 * instead. The first drag event decides which. A mostly horizontal move, when EnableDrag allows
 * it, creates an icon on the nearest Canvas that follows the pointer. Any other move is passed to
 * ParentScrollRect and to an enabled ScrollViewGrid on it. Whether m_DraggingIcon exists then
 * routes every later OnDrag and OnEndDrag of that gesture. The static IsDrag flag is set while a
 * product drag runs, and OnEndDrag reports the finish to
 * TextureController.UserTexture.EndProductDrag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ProductDrag : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler, IPointerUpHandler
{
    public Image ProductImage;

    private GameObject m_DraggingIcon;
    private RectTransform m_DraggingPlane;
    public ScrollRect ParentScrollRect;

    private Vector2 PointPosition;
    public static bool IsDrag = false;
    public static int gi;
    public bool dragOnSurfaces = true;

    public void OnBeginDrag(PointerEventData eventData)
    {
        // The Canvas is searched from this object upward; without one the drag is ignored
        // entirely, including any scrolling.
        var canvas = FindInParents<Canvas>(gameObject);

        if (canvas == null)
            return;

        // A delta of (5,2) starts a product drag; (2,5) or a tie such as (3,3) scrolls the list,
        // and EnableDrag is only consulted for horizontal moves.
        if ((Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y)) && EnableDrag())
        {
            if (GetComponent<Toggle>() != null)
            {
                // Switching the item's toggle on selects the product being dragged.
                GetComponent<Toggle>().isOn = true;
            }
            IsDrag = true;
            // The loaded prefab needs an Image on its root, which receives this item's sprite
            // below.
            m_DraggingIcon = Instantiate(Resources.Load("CreatModeUI")) as GameObject;
            m_DraggingIcon.name = "icon";
            m_DraggingIcon.transform.SetParent(canvas.transform, false);
            // Being last sibling makes the icon draw above the canvas's other children.
            m_DraggingIcon.transform.SetAsLastSibling();
            m_DraggingIcon.transform.GetComponent<Image>().sprite = ProductImage.sprite;
            if (dragOnSurfaces)
                m_DraggingPlane = transform as RectTransform;
            else
                m_DraggingPlane = canvas.transform as RectTransform;

            SetDraggedPosition(eventData);
        }
        else
        {
            // Clearing eligibleForClick stops the release at the end of a scroll from also
            // counting as a click on this item.
            eventData.eligibleForClick = false;
            ParentScrollRect.OnBeginDrag(eventData);
            if (ParentScrollRect.GetComponent<ScrollViewGrid>() != null && ParentScrollRect.GetComponent<ScrollViewGrid>().enabled)
            {
                ParentScrollRect.GetComponent<ScrollViewGrid>().OnBeginDrag(eventData);
            }

        }
    }

    /// <summary>
    /// Static so other code can ask it too; any one of the four controller states (irregular
    /// paving, combination or Pinhua texture change, cutting) blocks dragging.
    /// </summary>
    public static bool EnableDrag()
    {
        if (TextureController.UserTexture.PavingType == PavingMethod.Irregular || CombinationClass.CmbObject.IsChangeTexture || CutController.UserCut.IsCut || PinhuaController.UserController.IsChangeTexture)
            return false;
        return true;
    }

    public void OnDrag(PointerEventData data)
    {
        if (m_DraggingIcon != null)
            SetDraggedPosition(data);
        else
        {
            ParentScrollRect.OnDrag(data);
            if (ParentScrollRect.GetComponent<ScrollViewGrid>() != null && ParentScrollRect.GetComponent<ScrollViewGrid>().enabled)
            {
                ParentScrollRect.GetComponent<ScrollViewGrid>().OnDrag(data);
            }
        }
    }

    private void SetDraggedPosition(PointerEventData data)
    {
        // With dragOnSurfaces the plane follows whichever RectTransform the pointer is over;
        // otherwise the plane from OnBeginDrag is kept.
        if (dragOnSurfaces && data.pointerEnter != null && data.pointerEnter.transform as RectTransform != null)
            m_DraggingPlane = data.pointerEnter.transform as RectTransform;

        var rt = m_DraggingIcon.GetComponent<RectTransform>();
        Vector3 globalMousePos;
        // If the pointer cannot be projected onto the plane, the icon stays where it was this
        // frame.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(m_DraggingPlane, data.position, data.pressEventCamera, out globalMousePos))
        {
            rt.position = globalMousePos;
            rt.rotation = m_DraggingPlane.rotation;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (m_DraggingIcon != null)
        {            
            Destroy(m_DraggingIcon);
            IsDrag = false;
            // Called only for product drags, after IsDrag has been cleared.
            TextureController.UserTexture.EndProductDrag();
        }
        else
        {
            ParentScrollRect.OnEndDrag(eventData);
            if (ParentScrollRect.GetComponent<ScrollViewGrid>() != null && ParentScrollRect.GetComponent<ScrollViewGrid>().enabled)
            {
                ParentScrollRect.GetComponent<ScrollViewGrid>().OnEndDrag(eventData);
            }

        }
    }


    public void OnPointerUp(PointerEventData eventData)
    {
        // Only the icon is removed here; clearing IsDrag and calling EndProductDrag are left to
        // OnEndDrag.
        if (m_DraggingIcon != null)
            Destroy(m_DraggingIcon);
    }

    /// <summary>
    /// Returns T on go itself or on the nearest ancestor that has it, and null for a null go or
    /// when no object in the chain has one.
    /// </summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        var comp = go.GetComponent<T>();

        if (comp != null)
            return comp;

        Transform t = go.transform.parent;
        while (t != null && comp == null)
        {
            comp = t.gameObject.GetComponent<T>();
            t = t.parent;
        }
        return comp;
    }
}
