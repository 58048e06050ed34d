/*
 * Tints a UI Graphic, plus any graphics in TargetGraphicList, with normal, highlighted or disabled
 * colors. The colors follow the pointer and the interactable state of the object's Selectable.
 * Start and Update copy the Selectable's flag into Interactable, whose setter picks the color from
 * that flag and isPointInside. The pointer handlers keep isPointInside current and recolor only
 * while interactable, and OnDisable drops any highlight.
 */
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;
using DG.Tweening;

public class ColorAnim : MonoBehaviour, IPointerExitHandler, IEventSystemHandler, IPointerEnterHandler
{
    //鼠标按下颜色
    public Color HighlightedColor = Color.white;
    //鼠标离开颜色
    public Color NormalColor = Color.white;
    //禁止状态颜色
    public Color DisabledColor = Color.white;
    //是否启用状态
    [NonSerialized]
    public bool interactable;
    //目标图像
    public Graphic TargetGraphic;
    //特殊的其他目标图像
    public Graphic[] TargetGraphicList;

    //鼠标接近状态
    private bool isPointInside;
 
 

    //设置或获取是否启用状态
    public bool Interactable
    {
        get
        {
            return this.interactable;
        }
        set
        {
            // Recolors on every assignment, and disabled takes precedence over hover. If
            // TargetGraphic is null, the flag is still stored but no color changes.
            this.interactable = value;
            if (this.TargetGraphic != null)
            {
                if (!value)
                {
                    this.TargetGraphic.color = this.DisabledColor;
                    this.SetTargetGraphicListColor(this.DisabledColor); 
                }
                else if (this.isPointInside)
                {
                    this.TargetGraphic.color = this.HighlightedColor;
                    this.SetTargetGraphicListColor(this.HighlightedColor); 
                }
                else
                {
                    this.TargetGraphic.color = this.NormalColor;
                    this.SetTargetGraphicListColor(this.NormalColor);
                }
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        // Needs a Selectable on the same object; its current state sets the first colors.
        this.Interactable = base.GetComponent<Selectable>().interactable; 
    }

    /// <summary>
    /// 设置特殊图像的颜色
    /// </summary>
    /// <param name="TempColor"></param>
    void SetTargetGraphicListColor(Color TempColor)
    {
        if(TargetGraphicList != null)
        {
            for (int i = 0; i < TargetGraphicList.Length; i++)
            {
                // Each entry must be non-null; a null or empty array changes nothing.
                TargetGraphicList[i].color = TempColor;
            }
        }
    }
 
    void OnDisable()
    {
        // Resets to the resting color so a highlight does not remain when the object is shown
        // again.
        if (this.interactable)
        {
            this.TargetGraphic.color = this.NormalColor;
            this.SetTargetGraphicListColor(this.NormalColor); 
        }
        else
        {
            this.TargetGraphic.color = this.DisabledColor;
            this.SetTargetGraphicListColor(this.DisabledColor);
        }
    }

    /// <summary>
    /// 鼠标进入
    /// </summary>
    /// <param name="EventData"></param>
    public void OnPointerEnter(PointerEventData EventData)
    {
        // While a press is in progress, entering counts only if the press began on this object, so
        // dragging in from elsewhere does not highlight it. With no press, entering always counts.
        if (EventData.eligibleForClick)
        {
            if (EventData.pointerPress == base.gameObject)
            {
                this.isPointInside = true;
            }
        }
        else
        {
            this.isPointInside = true;
        }
        if (this.interactable && this.isPointInside)
        {
            this.TargetGraphic.color = this.HighlightedColor;
            this.SetTargetGraphicListColor(this.HighlightedColor);  
        }
    }

    /// <summary>
    /// 鼠标退出
    /// </summary>
    /// <param name="EventData"></param>
    public void OnPointerExit(PointerEventData EventData)
    {
        this.isPointInside = false;
        if (this.interactable)
        {
            this.TargetGraphic.color = this.NormalColor; 
            this.SetTargetGraphicListColor(this.NormalColor);
        }
    } 

    /// <summary>
    /// Unity update方法
    /// </summary>
    void Update()
    {
        // Polls the Selectable every frame and routes changes through the setter so the colors
        // follow it.
        if (base.GetComponent<Selectable>() != null && base.GetComponent<Selectable>().interactable != this.Interactable)
        {
            this.Interactable = base.GetComponent<Selectable>().interactable;
        } 
    }
}
