/*
 * Runs in edit mode too; on Start it widens this rect to the child Label's preferred text width
 * plus 20, keeping its height.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class TextBGSize : MonoBehaviour {
    void Start()
    {
        this.GetComponent<RectTransform>().sizeDelta = new Vector2(this.transform.FindChild("Label").GetComponent<Text>().preferredWidth + 20, this.GetComponent<RectTransform>().sizeDelta.y);
    }
}
