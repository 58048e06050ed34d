/*
 * Lays a wave line by dragging on the floor. On begin-drag, a ray is cast against the House layer.
 * If it hits a floor or an existing wave line, a zero-length line is created at the hit point.
 * Each drag event moves the line's end, and end-drag lets go of it. The static Init is set while
 * this component exists and cleared when it is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// 画波打线：界面打开时在地面（或已画的波打线）上拖动，从按下处到松开处铺一条波打线。
/// 界面打开期间 Init 不为空，铺贴点击不响应。
/// </summary>
public class DrawWaveLineController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public static DrawWaveLineController Init;
    //波打线宽度（米）
    public float Width = 0.15f;

    //正在画的波打线
    private BodaxianData Line;
    //地面高度
    private float FloorY;

    void Awake()
    {
        Init = this;
    }

    void OnDestroy()
    {
        Init = null;
    }

    //宽度改变，开关名即宽度
    public void ChangeWidth(Toggle Tog)
    {
        if (Tog.isOn)
        {
            // The toggle's name is parsed with the invariant culture, so a toggle named 0.2 sets a
            // width of 0.2 m.
            Width = float.Parse(Tog.name, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    #region 拖动画线
    public void OnBeginDrag(PointerEventData eventData)
    {
        Ray ray = Camera.main.ScreenPointToRay(eventData.position);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 100f, 1 << LayerMask.NameToLayer("House")) && (hit.collider.tag == "floor" || hit.collider.tag == "bodaxian"))
        {
            // The hit height fixes the horizontal plane that FloorPoint intersects for the rest of
            // this drag.
            FloorY = hit.point.y;
            Vector3 start = FloorPoint(eventData.position);
            Line = BodaxianController.Init.CreatLine(start, start, Width, TextureController.UserTexture.SelectTexture);
        }
        else
        {
            UguiNoticeBox.Show("请在地面上绘制波打线");
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (Line != null)
        {
            Line.SetEndPoint(FloorPoint(eventData.position));
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // With Line cleared, later OnDrag calls do nothing until a new drag starts on the floor.
        Line = null;
    }

    //屏幕点射线与地面的交点
    Vector3 FloorPoint(Vector2 screen)
    {
        Ray ray = Camera.main.ScreenPointToRay(screen);
        // The ray parameter is t = (FloorY - origin.y) / direction.y. For example, a camera at y 3
        // looking down with direction.y -0.5 and FloorY 0 gives t = 6.
        return ray.GetPoint((FloorY - ray.origin.y) / ray.direction.y);
    }
    #endregion

    //完成，关闭界面
    public void Close()
    {
        Destroy(transform.root.gameObject);
    }
}
