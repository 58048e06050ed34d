/*
 * Rocks a UI element about its Z axis between roughly -10 and 10 degrees, keeping its starting X
 * and Y angles.
 */
using UnityEngine;

public class FocusAnimation : MonoBehaviour
{
    float maxZ;
    float minZ;
    float tempZ;
    Vector3 BaseAngle ;
    int Direction = 1;

    void Start()
    {
       maxZ=10;
        minZ = -10;
        BaseAngle = GetComponent<RectTransform>().localEulerAngles;
    }

    // Update is called once per frame
    void Update()
    {
        
        // 10 × 3 gives 30 degrees per second, reversed at each limit.
        tempZ += Direction * 10f * Time.deltaTime * 3f;
        if (tempZ >= maxZ)
        {
            Direction = -1;
        }
        else if (tempZ < minZ)
        {
            Direction = 1;
        }

        GetComponent<RectTransform>().localRotation =Quaternion.Euler(BaseAngle.x, BaseAngle.y, tempZ);
    }
}
