/*
 * Culls and lazily loads the cells of a GridLayoutGroup scrolled by a ScrollRect. The live window
 * is the Mask viewport widened by FrontCell cells before it and BackCell cells after it.
 * LateUpdate shows each cell's MainPanel only inside that window. Coroutines walk the same window
 * and set each cell's ImageItem.IsLoadImage: they clear it at once outside the window and set it
 * inside, one cell per frame. A pass runs on enable, after a grid drag ends, and from
 * ScrollViewGridScrollBar. IsUpdate is false while a drag is under way and gates SetItemLoadImage.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using DG.Tweening;



public class ScrollViewGrid : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{

    public RectTransform Mask;
    public RectTransform GridList;
    public ScrollRect SR;
    /// <summary>
    /// Pointer coordinate on the scroll axis at drag start; OnEndDrag subtracts it to get the
    /// drag's signed length.
    /// </summary>
    float distance;
    /// <summary>
    /// Direction.横向 uses x, cell width and mask width; the other value uses y and heights.
    /// </summary>
    public Direction MoveDirection;
    public bool IsUpdate = true;
    /// <summary>
    /// Extra cells kept live before the viewport (FrontCell) and after it (BackCell), counted in
    /// cell sizes.
    /// </summary>
    public int FrontCell = 1;
    public int BackCell = 2;
    /// <summary>
    /// Speed along the drag direction above which SetItemLoadImage keeps waiting before it assigns
    /// loads.
    /// </summary>
    public float MoveVelocity = 100;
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
    void OnEnable()
    {
        // Stopped first so re-enabling never runs two start passes at once; stopping by name works
        // because the coroutine is also started by name.
        StopCoroutine("SetItemLoadImageByStart");
        StartCoroutine("SetItemLoadImageByStart");
    }
    void OnDisable()
    {
        // Only the drag-end pass is stopped here; a start pass still running is stopped on the
        // next OnEnable.
        StopCoroutine("SetItemLoadImage");
    }
    public void OnDrag(PointerEventData eventData)
    {
        // Set on every drag frame, so a SetItemLoadImage started now, for example from the
        // scrollbar, exits at once.
        IsUpdate = false;
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        IsUpdate = true;
        // The previous pass is stopped so only one walks the cells. The signed drag length picks
        // the walk order: dragging right from x 300 to 500 passes 200.
        StopCoroutine("SetItemLoadImage");
        if (MoveDirection == Direction.横向)
        {
            StartCoroutine("SetItemLoadImage", eventData.position.x - distance);
        }
        else
        {
            StartCoroutine("SetItemLoadImage", eventData.position.y - distance);
        }
    }
    void LateUpdate()
    {

        if (MoveDirection == Direction.横向)
        {
            float CellWidth = GridList.GetComponent<GridLayoutGroup>().cellSize.x;
            // Example: content at x -500, cells 100 wide, mask 400 wide, FrontCell 1, BackCell 2
            // give StartX 400 and EndX 1100. A cell centred at 450 is shown; one centred at 1100
            // is hidden because its right edge reaches 1150.
            float StartX = -GridList.anchoredPosition.x - CellWidth * FrontCell;
            float EndX = -GridList.anchoredPosition.x + Mask.rect.width + CellWidth * BackCell;
            for (int i = 0; i < GridList.childCount; i++)
            {
                if (GridList.GetChild(i).GetComponent<Toggle>() != null)
                {
                    if (GridList.GetChild(i).GetComponent<Toggle>().isOn == false)
                    {
                        GridList.GetChild(i).GetComponent<Toggle>().isOn = false;
                    }
                }
                // anchoredPosition is treated as the cell centre, plus or minus half a cell. Each
                // child must have a MainPanel child.
                if (GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.x + CellWidth / 2 > EndX || GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.x - CellWidth / 2 < StartX)
                {
                    GridList.GetChild(i).transform.FindChild("MainPanel").gameObject.SetActive(false);
                }
                else
                {
                    GridList.GetChild(i).transform.FindChild("MainPanel").gameObject.SetActive(true);
                }
            }
        }
        else
        {
            float CellHeight = GridList.GetComponent<GridLayoutGroup>().cellSize.y;
            // Example: content at y 300, cells 100 high, mask 400 high, FrontCell 1, BackCell 2
            // give StartY -200 and EndY -900. A cell centred at -450 is shown; one centred at
            // -1000 is hidden because its top, -950, is below EndY.
            float StartY = -GridList.anchoredPosition.y + CellHeight * FrontCell;
            float EndY = -(GridList.anchoredPosition.y + Mask.rect.height + CellHeight * BackCell);
            for (int i = 0; i < GridList.childCount; i++)
            {
                if (GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.y + CellHeight / 2 < EndY || GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.y - CellHeight / 2 > StartY)
                {
                    GridList.GetChild(i).transform.FindChild("MainPanel").gameObject.SetActive(false);
                }
                else
                {
                    GridList.GetChild(i).transform.FindChild("MainPanel").gameObject.SetActive(true);
                }
            }
        }

    }
    /// <summary>
    /// Start pass, walking children first to last: cells outside the window are cleared without
    /// waiting, and each cell inside waits one frame, so a screenful loads over several frames.
    /// </summary>
    IEnumerator SetItemLoadImageByStart()
    {

        if (MoveDirection == Direction.横向)
        {
            float CellWidth = GridList.GetComponent<GridLayoutGroup>().cellSize.x;
            float StartX = -GridList.anchoredPosition.x - CellWidth * FrontCell;
            float EndX = -GridList.anchoredPosition.x + Mask.rect.width + CellWidth * BackCell;
            for (int i = 0; i < GridList.childCount; i++)
            {
                if (GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.x + CellWidth / 2 > EndX || GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.x - CellWidth / 2 < StartX)
                {
                    GridList.GetChild(i).GetComponent<ImageItem>().IsLoadImage = false;
                }
                else
                {
                    yield return null;
                    // Children can be removed during the one-frame wait, so the index is checked
                    // again before use.
                    if (i > GridList.childCount - 1)
                    {
                        break;
                    }
                    GridList.GetChild(i).GetComponent<ImageItem>().IsLoadImage = true;
                }
            }
        }
        else
        {
            float CellHeight = GridList.GetComponent<GridLayoutGroup>().cellSize.y;
            float StartY = -GridList.anchoredPosition.y + CellHeight * FrontCell;
            float EndY = -(GridList.anchoredPosition.y + Mask.rect.height + CellHeight * BackCell);
            for (int i = 0; i < GridList.childCount; i++)
            {
                if (GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.y + CellHeight / 2 < EndY || GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.y - CellHeight / 2 > StartY)
                {
                    GridList.GetChild(i).GetComponent<ImageItem>().IsLoadImage = false;
                }
                else
                {
                    yield return null;
                    if (i > GridList.childCount - 1)
                    {
                        break;
                    }
                    GridList.GetChild(i).GetComponent<ImageItem>().IsLoadImage = true;
                }
            }
        }
        // Runs only after the whole pass has set every flag.
        Resources.UnloadUnusedAssets();
    }
    /// <summary>
    /// Starts a pass with the given signed length and does not stop one already running; both
    /// branches pass the value through unchanged.
    /// </summary>
    public void ScrollBarSetItem(float dic)
    {
        if (MoveDirection == Direction.横向)
        {
            StartCoroutine("SetItemLoadImage", dic);
        }
        else
        {
            StartCoroutine("SetItemLoadImage", dic);
        }
    }
    /// <summary>
    /// Drag-end pass; it does nothing if started while IsUpdate is false. Otherwise it waits until
    /// speed along the drag direction falls to MoveVelocity, then walks the window like the start
    /// pass.
    /// </summary>
    IEnumerator SetItemLoadImage(float dic)
    {
        if (IsUpdate)
        {
            if (MoveDirection == Direction.横向)
            {

                if (dic > 0)
                {
                    // A positive dic waits on positive velocity and a negative one on negative
                    // velocity; with MoveVelocity 100, a fling at 250 keeps yielding frames until
                    // it decays to 100.
                    while (SR.velocity.x > MoveVelocity)
                    {
                        yield return null;
                    }
                    float CellWidth = GridList.GetComponent<GridLayoutGroup>().cellSize.x;
                    float StartX = -GridList.anchoredPosition.x - CellWidth * FrontCell;
                    float EndX = -GridList.anchoredPosition.x + Mask.rect.width + CellWidth * BackCell;
                    // Horizontal positive drags walk from the last child to the first, and
                    // negative ones from first to last; the vertical branch pairs these the other
                    // way round.
                    for (int i = GridList.childCount - 1; i >= 0; i--)
                    {
                        if (GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.x + CellWidth / 2 > EndX || GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.x - CellWidth / 2 < StartX)
                        {
                            GridList.GetChild(i).GetComponent<ImageItem>().IsLoadImage = false;
                        }
                        else
                        {
                            yield return null;
                            GridList.GetChild(i).GetComponent<ImageItem>().IsLoadImage = true;
                        }
                    }
                }
                else
                {
                    while (SR.velocity.x < -MoveVelocity)
                    {
                        yield return null;
                    }
                    float CellWidth = GridList.GetComponent<GridLayoutGroup>().cellSize.x;
                    float StartX = -GridList.anchoredPosition.x - CellWidth * FrontCell;
                    float EndX = -GridList.anchoredPosition.x + Mask.rect.width + CellWidth * BackCell;
                    for (int i = 0; i < GridList.childCount; i++)
                    {
                        if (GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.x + CellWidth / 2 > EndX || GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.x - CellWidth / 2 < StartX)
                        {
                            GridList.GetChild(i).GetComponent<ImageItem>().IsLoadImage = false;
                        }
                        else
                        {
                            yield return null;
                            GridList.GetChild(i).GetComponent<ImageItem>().IsLoadImage = true;
                        }

                    }
                }
            }
            else
            {

                if (dic > 0)
                {
                    while (SR.velocity.y > MoveVelocity)
                    {
                        yield return null;
                    }
                    float CellHeight = GridList.GetComponent<GridLayoutGroup>().cellSize.y;
                    float StartY = -GridList.anchoredPosition.y + CellHeight * FrontCell;
                    float EndY = -(GridList.anchoredPosition.y + Mask.rect.height + CellHeight * BackCell);
                    for (int i = 0; i < GridList.childCount; i++)
                    {
                        if (GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.y + CellHeight / 2 < EndY || GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.y - CellHeight / 2 > StartY)
                        {
                            GridList.GetChild(i).GetComponent<ImageItem>().IsLoadImage = false;
                        }
                        else
                        {

                            yield return null;
                            GridList.GetChild(i).GetComponent<ImageItem>().IsLoadImage = true;
                        }
                    }
                }
                else
                {
                    while (SR.velocity.y < -MoveVelocity)
                    {
                        yield return null;
                    }
                    float CellHeight = GridList.GetComponent<GridLayoutGroup>().cellSize.y;
                    float StartY = -GridList.anchoredPosition.y + CellHeight * FrontCell;
                    float EndY = -(GridList.anchoredPosition.y + Mask.rect.height + CellHeight * BackCell);
                    for (int i = GridList.childCount - 1; i >= 0; i--)
                    {
                        if (GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.y + CellHeight / 2 < EndY || GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.y - CellHeight / 2 > StartY)
                        {
                            GridList.GetChild(i).GetComponent<ImageItem>().IsLoadImage = false;
                        }
                        else
                        {
                            yield return null;
                            GridList.GetChild(i).GetComponent<ImageItem>().IsLoadImage = true;
                        }
                    }
                }
            }
            // Unload runs only for a pass that got past the IsUpdate check.
            Resources.UnloadUnusedAssets();
        }
    }


}
public enum Direction
{
    横向,
    纵向
}
