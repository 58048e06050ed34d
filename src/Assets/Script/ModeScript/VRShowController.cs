/*
 * Toggles a side-by-side stereo view. The UI and MainCamera setters must be called before ShowVR.
 * Whether RightEye exists is the only record of the current mode. Entering VR adds a second camera
 * and hides the UI's other children; leaving VR destroys that camera and shows those same children
 * again.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     VR分屏: 点VR按钮后全景摄像机分成左右两眼, 界面只留VR按钮; 再点一次恢复
/// </summary>
public class VRShowController : MonoBehaviour
{
    /// <summary>
    ///     两眼的间距(米)
    /// </summary>
    public float EyeDistance = 0.064f;

    private GameObject UIObject;
    private GameObject CameraObject;
    private GameObject RightEye;
    private System.Collections.Generic.List<GameObject> HideList = new System.Collections.Generic.List<GameObject>();

    public GameObject UI
    {
        set { UIObject = value; }
    }

    public GameObject MainCamera
    {
        set { CameraObject = value; }
    }

    public void ShowVR(Button Btn)
    {
        // No right eye means the view is currently normal, so this click enters VR.
        bool IsVR = RightEye == null;
        Camera LeftCamera = CameraObject.GetComponent<Camera>();
        if (IsVR)
        {
            RightEye = new GameObject("RightEye");
            RightEye.transform.SetParent(CameraObject.transform, false);
            // The right eye is a child of the main camera, offset by EyeDistance along its local
            // x, so it follows the camera's movement.
            RightEye.transform.localPosition = new Vector3(EyeDistance, 0, 0);
            Camera RightCamera = RightEye.AddComponent<Camera>();
            RightCamera.fieldOfView = LeftCamera.fieldOfView;
            // Each camera renders one half of the screen, with the right eye on the right.
            RightCamera.rect = new Rect(0.5f, 0, 0.5f, 1);
            LeftCamera.rect = new Rect(0, 0, 0.5f, 1);
        }
        else
        {
            Destroy(RightEye);
            RightEye = null;
            LeftCamera.rect = new Rect(0, 0, 1, 1);
        }

        //界面只留VR按钮，退出时还原隐藏的界面
        if (IsVR)
        {
            foreach (Transform Child in UIObject.transform)
            {
                // A child that is the button or contains it stays visible. Only children that were
                // active are hidden and recorded, so anything already hidden stays hidden when VR
                // exits.
                if (Child.gameObject.activeSelf && !Btn.transform.IsChildOf(Child))
                {
                    Child.gameObject.SetActive(false);
                    HideList.Add(Child.gameObject);
                }
            }
        }
        else
        {
            foreach (GameObject Hide in HideList)
            {
                Hide.SetActive(true);
            }
            // The list is cleared so that the next VR entry records a fresh set.
            HideList.Clear();
        }
    }
}
