/*
 * Sets this object's layout element height to the linked text's preferred height plus ten, one
 * frame after start.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TypeSize : MonoBehaviour {

    public Text SizeRect;

    void Start()
    {
        StartCoroutine(IStart());
    }

    IEnumerator IStart()
    {        
        // Waits one frame so the height is read after the first update.
        yield return null;
        GetComponent<LayoutElement>().preferredHeight = SizeRect.preferredHeight + 10;
    }
}
