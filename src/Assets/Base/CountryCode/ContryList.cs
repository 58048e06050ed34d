using UnityEngine;

public class ContryList : MonoBehaviour
{
    public RectTransform Mask;
    public RectTransform GridList;

    /// <summary>
    /// Each frame, deactivates rows more than one row height above or below the visible mask. Rows
    /// are assumed 25 units tall, with y decreasing downward from the grid's top.
    /// </summary>
    void LateUpdate()
    {
        //Height of one item
        float BoxHeight = 25;
        //Upper visible bound (top of the mask + one item)
        float SelectH = -GridList.anchoredPosition.y + BoxHeight;
        //Lower visible bound (bottom of the mask - one item)
        float DeaultH = -(GridList.anchoredPosition.y + Mask.rect.height + BoxHeight);

        for (int i = 0; i < GridList.childCount; i++)
        {
            if (GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.y+ BoxHeight/2 < DeaultH || GridList.GetChild(i).GetComponent<RectTransform>().anchoredPosition.y- BoxHeight/2 > SelectH)
            {
                GridList.GetChild(i).gameObject.SetActive(false);
            }
            else
            {
                GridList.GetChild(i).gameObject.SetActive(true);

            }
        }
    }



}
