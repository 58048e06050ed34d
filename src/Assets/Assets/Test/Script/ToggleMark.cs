using UnityEngine;
using UnityEngine.UI;

public class ToggleMark : MonoBehaviour {
    public GameObject Mark;
	// Update is called once per frame
    void Update()
    {
        // Polled every frame so Mark mirrors the Toggle on this object; a Toggle component is
        // required.
        Mark.SetActive(this.GetComponent<Toggle>().isOn);
    }
}
