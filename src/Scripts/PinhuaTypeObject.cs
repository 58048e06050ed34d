/*
 * Opens the Pinhua window for this object when it is clicked twice within 0.18 seconds. Each frame
 * with the pointer off the UI, a left-button release is raycast up to 100 units against the Pinhua
 * layer. Only a hit on a collider with this object's name counts.
 */
using UnityEngine;

public class PinhuaTypeObject : MonoBehaviour {
    public PinhuaType Type;
    public float PinhuaCameraSize;
    bool IsDown = false; //接收到鼠标弹起消息
    float TempTime = 0; //记录时间用于按下弹起与双击的区分

    Ray ray;
    RaycastHit hit;
    void Double_Click()
    {
        UIController.UIObject.ShowPinhuaWidows(gameObject.name);
    }

    void Update()
    {
        if (!IPointerOverUI.Instance.IsPointerOverUIObject())
        {
            //判断弹起响应
            if (Input.GetMouseButtonUp(0))
            {
                ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                // A hit here sets IsDown, which lets the block below act on this same release.
                if (Physics.Raycast(ray, out hit, 100, 1 << LayerMask.NameToLayer("Pinhua")))
                {
                    if (hit.collider.name == this.name)
                    {
                        IsDown = true;
                    }
                }
            }

            //判断点击响应
            if (Input.GetMouseButtonUp(0) && IsDown)
            {
                ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit, 100, 1 << LayerMask.NameToLayer("Pinhua")))
                {
                    if (hit.collider.name == this.name)
                    {
                        //判断是否是安卓或iOS平台
                        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                        {
                            //Input.touchCount为当前屏幕上手指的个数              
                            if (Input.touchCount == 1)
                            {
                                //时间差小于0.18f且小于上次执行的时间，则判断发生双击事件  
                                if (Time.time - TempTime <= 0.18f)
                                {
                                    // On mobile, only a release with exactly one touch counts.
                                    // Every counted release restamps TempTime, so releases at 0.0
                                    // s and 0.15 s open the window, and a third at 0.3 s opens it
                                    // again.
                                    Double_Click();
                                }
                                TempTime = Time.time;
                            }
                        }
                        else
                        {
                            //时间差小于0.18f且小于上次执行的时间，双击事件  
                            if (Time.time - TempTime <= 0.18f)
                            {
                                Double_Click();
                            }
                            TempTime = Time.time;
                        }
                    }
                }
            }
        }
    }
}
