/*
 * Drives a panel of floor reflection, wall reflection and shadow settings for the scene objects
 * exposed by ModeStaticClass.ModeClass. The scrollbars and the toggle preview changes live, while
 * FloorReflectionDepth, WallReflectionDepth and IsEnableShadow hold the committed values.
 * RejectApply copies the controls into those values and RejectCanel copies them back into the
 * controls. InitializeReject loads both sides from the current mode, and SetReflectionAndShadow
 * sets both at once for cloud schemes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class RejectController : MonoBehaviour 
{
    public Scrollbar FloorReflectionScrollbar;
    public Scrollbar WallReflectionScrollbar;
    [System.NonSerialized]
    public float FloorReflectionDepth = 0;
    [System.NonSerialized]
    public float WallReflectionDepth = 0;
    public Toggle ShadowToggle;
    [System.NonSerialized]
    public bool IsEnableShadow = false;
    public RectTransform RejectWindows;
    public RectTransform RejectBtn;
    /// <summary>
    /// Holds the first instance to wake; later instances leave it untouched.
    /// </summary>
    public static RejectController Init;
    private void Awake()
    {
        if (Init == null)
        {
            Init = this;
        }
    }
    /// <summary>
    /// 设置倒影和阴影，这是给云端方案的接口
    /// </summary>
    /// <param name="floorReflection">地面倒影</param>
    /// <param name="wallReflection">墙面倒影</param>
    /// <param name="isEnableShadow">开启阴影</param>
    public void SetReflectionAndShadow(float floorReflection,float wallReflection,bool isEnableShadow)
    {
        FloorReflectionScrollbar.value = floorReflection;
        WallReflectionScrollbar.value = wallReflection;
        ShadowToggle.isOn = isEnableShadow;
        FloorReflectionDepth = floorReflection; WallReflectionDepth = wallReflection; IsEnableShadow = isEnableShadow;
    }
    public void InitializeReject()
    {
        // A control is made interactable only when the scene has a matching reflection sprite or
        // object.
        if (ModeStaticClass.ModeClass.Reflection != null || ModeStaticClass.ModeClass.FloorReflectionGO != null)
        {
            FloorReflectionScrollbar.interactable = true;
        }
        if (ModeStaticClass.ModeClass.WallReflection != null || ModeStaticClass.ModeClass.WallReflectionGO != null)
        {
            WallReflectionScrollbar.interactable = true;
        }
        FloorReflectionScrollbar.value = ModeStaticClass.ModeClass.ReflectionDepth;
        WallReflectionScrollbar.value = ModeStaticClass.ModeClass.WallReflectionDepth;
        // Calls the handlers directly so the loaded alphas reach the scene objects at once.
        FloorReflectionScrollbar_ValueChange();
        WallReflectionScrollbar_ValueChange();
        FloorReflectionDepth = ModeStaticClass.ModeClass.ReflectionDepth;
        WallReflectionDepth = ModeStaticClass.ModeClass.WallReflectionDepth;

        // Shadow state is read from the mode only when a shadow object exists; otherwise
        // IsEnableShadow keeps its earlier value.
        if (ModeStaticClass.ModeClass.Shadow != null || ModeStaticClass.ModeClass.ShadowGO != null)
        {
            ShadowToggle.interactable = true;
            IsEnableShadow = ModeStaticClass.ModeClass.IsEnableShadow;
            ShadowToggle.isOn = IsEnableShadow;
        }
    }
    public RectTransform ShowWindow()
    {
        RejectWindows.gameObject.SetActive(true);
        // Slides the panel to the height given by UIController.GetPanelPosY over
        // GlobalClass.AnimSpeed.
        RejectWindows.DOAnchorPos(new Vector2(0, UIController.GetPanelPosY()), GlobalClass.AnimSpeed);
        return RejectWindows;
    }
	public void RejectCanel()
	{
        // The panel is activated before sliding out so the tween runs, then deactivated once it
        // reaches y 700.
        RejectWindows.gameObject.SetActive(true);
        RejectWindows.DOAnchorPos(new Vector2(0, 700), GlobalClass.AnimSpeed).OnComplete(() => RejectWindows.gameObject.SetActive(false));
        // Reverts only interactable controls, matching the checks in RejectApply.
        if (FloorReflectionScrollbar.interactable) FloorReflectionScrollbar.value = FloorReflectionDepth;
        if (WallReflectionScrollbar.interactable) WallReflectionScrollbar.value = WallReflectionDepth;
        if (ShadowToggle.interactable) ShadowToggle.isOn = IsEnableShadow;
        // Both closing paths turn the RejectBtn toggle off.
        RejectBtn.GetComponent<Toggle>().isOn = false;
	}
    public void ShadowToggle_ValueChange()
    {
        // Either kind of shadow object, or both, follows the toggle.
        if (ModeStaticClass.ModeClass.Shadow != null)
        {
            ModeStaticClass.ModeClass.Shadow.gameObject.SetActive(ShadowToggle.isOn);
        }
        if (ModeStaticClass.ModeClass.ShadowGO != null)
        {
            ModeStaticClass.ModeClass.ShadowGO.SetActive(ShadowToggle.isOn);
        }
    }
    public void RejectApply()
    {
        // Commits read only interactable controls, so settings absent from the scene keep their
        // stored values.
        if (FloorReflectionScrollbar.interactable) FloorReflectionDepth = FloorReflectionScrollbar.value;
        if (WallReflectionScrollbar.interactable) WallReflectionDepth = WallReflectionScrollbar.value;
        if (ShadowToggle.interactable) IsEnableShadow = ShadowToggle.isOn;
        RejectWindows.DOAnchorPos(new Vector2(0, 700), GlobalClass.AnimSpeed).OnComplete(() =>
        {
            RejectWindows.gameObject.SetActive(false);
        });
        RejectBtn.GetComponent<Toggle>().isOn = false;
    }
    public void FloorReflectionScrollbar_ValueChange()
    {
        if (ModeStaticClass.ModeClass.Reflection != null)
        {
            Color color = ModeStaticClass.ModeClass.Reflection.color;
            // The scrollbar value, 0 to 1, becomes the reflection's alpha while its RGB stays
            // unchanged, so 0.5 gives half transparency.
            ModeStaticClass.ModeClass.Reflection.color = new Color(color.r, color.g, color.b, FloorReflectionScrollbar.value);
        }
        if (ModeStaticClass.ModeClass.FloorReflectionGO != null)
        {
            Color color = ModeStaticClass.ModeClass.FloorReflectionGO.GetComponent<MeshRenderer>().material.color;
            ModeStaticClass.ModeClass.FloorReflectionGO.GetComponent<MeshRenderer>().material.color = new Color(color.r, color.g, color.b, FloorReflectionScrollbar.value);
        }
    }
    public void WallReflectionScrollbar_ValueChange()
    {
        if (ModeStaticClass.ModeClass.WallReflection != null)
        {
            Color color = ModeStaticClass.ModeClass.WallReflection.color;
            // Uses the same alpha mapping as the floor reflection, driven by the wall scrollbar.
            ModeStaticClass.ModeClass.WallReflection.color = new Color(color.r, color.g, color.b, WallReflectionScrollbar.value);
        }
        if (ModeStaticClass.ModeClass.WallReflectionGO != null)
        {
            Color color = ModeStaticClass.ModeClass.WallReflectionGO.GetComponent<MeshRenderer>().material.color;
            ModeStaticClass.ModeClass.WallReflectionGO.GetComponent<MeshRenderer>().material.color = new Color(color.r, color.g, color.b, WallReflectionScrollbar.value);
        }
    }
}
