/*
 * Answers whether a screen point lies over UI by raycasting a synthetic pointer event. It returns
 * true when at least one hit comes back. The shared Instance offers two forms: one tests a single
 * canvas through its GraphicRaycaster, the other tests the current mouse position against every
 * raycaster of EventSystem.current.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class IPointerOverUI  
{
    private static IPointerOverUI instance = new IPointerOverUI();

    public static IPointerOverUI Instance
    {
        get
        {
            return instance;
        }
    }
    /// <summary>  
    /// 检查是否点击了Canvas 
    /// </summary>  
    public bool IsPointerOverUIObject(Canvas canvas, Vector2 screenPosition)
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = screenPosition;
        // The canvas must carry a GraphicRaycaster, and only its graphics are tested.
        GraphicRaycaster uiRaycaster = canvas.gameObject.GetComponent<GraphicRaycaster>();
        List<RaycastResult> results = new List<RaycastResult>();
        uiRaycaster.Raycast(eventDataCurrentPosition, results);
        return results.Count > 0;
    }

    public bool IsPointerOverUIObject()
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        Vector2 touchPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        eventDataCurrentPosition.position = touchPos;
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        return results.Count > 0;
    }
 }
