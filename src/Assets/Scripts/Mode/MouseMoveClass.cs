/*
 * Reports pointer movement since the previous read, tracking each axis separately. Initialize must
 * run at the start of a gesture, or the first read measures from a stale position.
 */
using UnityEngine;

/// <summary>
///     鼠标(触摸)移动量: Initialize 后每次取上次取值以来的移动
/// </summary>
public static class MouseMoveClass
{
    private static Vector3 LastPosition;

    public static void Initialize()
    {
        LastPosition = Input.mousePosition;
    }

    public static float MoveX()
    {
        float Move = Input.mousePosition.x - LastPosition.x;
        // Only x is advanced, so MoveY is unaffected. For example, moving from x=100 to 130
        // returns 30, and the next call returns 0.
        LastPosition.x = Input.mousePosition.x;
        return Move;
    }

    public static float MoveY()
    {
        float Move = Input.mousePosition.y - LastPosition.y;
        LastPosition.y = Input.mousePosition.y;
        return Move;
    }
}
