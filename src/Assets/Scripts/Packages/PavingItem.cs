/*
 * Watches the height of the ProductList child every frame. When the height changes, it numbers the
 * rows from 1, hides the Line divider on the last row only, and copies the height into this
 * object's LayoutElement.minHeight, so the surrounding layout makes room as rows are added.
 */
using UnityEngine;
using UnityEngine.UI;

public class PavingItem : MonoBehaviour
{
    //上一次健度
    private float Height;
    void Update()
    {
        //当铺贴产品列表现在的健度值和上一次不同时
        float currentHeight = transform.FindChild("ProductList").GetComponent<RectTransform>().sizeDelta.y;
        // Height starts at 0, so the first frame with a non-empty list triggers an update; while
        // the height stays the same, the frame does no work.
        if (currentHeight != Height)
        {
            //铺贴编号赋值
            for (int i = 0; i < transform.FindChild("ProductList").childCount; i++)
            {
                transform.FindChild("ProductList").GetChild(i).FindChild("Num/Text").GetComponent<Text>().text = (i + 1).ToString();
                if (i == transform.FindChild("ProductList").childCount - 1)
                {
                    transform.FindChild("ProductList").GetChild(i).transform.FindChild("Line").gameObject.SetActive(false);
                }
                else
                {
                    transform.FindChild("ProductList").GetChild(i).transform.FindChild("Line").gameObject.SetActive(true);
                }
            }

            //铺贴高度改变
            GetComponent<LayoutElement>().minHeight = currentHeight;
            Height = currentHeight;
        }
    }
}
