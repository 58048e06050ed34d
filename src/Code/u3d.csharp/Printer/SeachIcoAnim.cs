/*
 * Spins a UI icon half a turn per second while it is enabled, and resets it to upright each time
 * it is enabled again.
 */
using UnityEngine;

public class SeachIcoAnim : MonoBehaviour
{
    private RectTransform rt;

    void Awake()
    {
        rt = GetComponent<RectTransform>();
    }


    // Update is called once per frame
    void Update()
    {
        rt.Rotate(Vector3.back, Time.deltaTime * 180);
    }

    void OnEnable()
    {
        if (rt != null)
        {
            rt.rotation = Quaternion.Euler(0, 0, 0);
        }
    }
}
