/*
 * Shows the Scrollbar on the same object as a whole percentage in a child named "Text", refreshed
 * every frame.
 */
using UnityEngine;
using UnityEngine.UI;
public class ScrollbarText : MonoBehaviour
{
    private Text ScrollbarTextO;
    private Scrollbar Scroll;
    private void Start()
    {
        Scroll = GetComponent<Scrollbar>();
        ScrollbarTextO = GetComponent<RectTransform>().FindChild("Text").GetComponent<Text>();
    }
    private void Update()
    {
        // A value of 0.456 displays as "46%".
        ScrollbarTextO.text = (Scroll.value * 100).ToString("0") + "%";
    }
}
