/*
 * Turns the camera with the left mouse button while IsMove is on. Inside the room, dragging
 * changes pitch and yaw in place. Outside, dragging orbits the camera horizontally around the
 * world origin.
 */
using UnityEngine;

/// <summary>
///     场景摄像机控制: 打开转动(IsMove)后按住拖动, 在房间里转动视角, 或在房间外绕房间中心旋转
/// </summary>
public class CameraOrbit : MonoBehaviour
{
    public CameraRotationType RotationType;

    /// <summary>
    ///     每移动一个像素转动的角度
    /// </summary>
    public float Speed = 0.2f;

    private bool Move;
    private Vector3 LastPosition;

    /// <summary>
    ///     是否可以转动
    /// </summary>
    public bool IsMove
    {
        set { Move = value; }
    }

    void Update()
    {
        if (!Move)
            return;

        // The press frame only records the position, so the first drag frame measures from where
        // the press began.
        if (Input.GetMouseButtonDown(0))
        {
            LastPosition = Input.mousePosition;
        }
        else if (Input.GetMouseButton(0))
        {
            Vector3 Delta = Input.mousePosition - LastPosition;
            LastPosition = Input.mousePosition;
            if (RotationType == CameraRotationType.Inside)
            {
                // With Speed 0.2, dragging 10 px right adds 2° of yaw, and dragging up lowers
                // pitch. Roll is forced to 0.
                transform.eulerAngles = new Vector3(transform.eulerAngles.x - Delta.y * Speed, transform.eulerAngles.y + Delta.x * Speed, 0);
            }
            else
            {
                // Only the horizontal drag is used, and the camera turns around the world origin's
                // vertical axis.
                transform.RotateAround(Vector3.zero, Vector3.up, Delta.x * Speed);
            }
        }
    }
}
