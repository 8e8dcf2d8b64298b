/*
 * Logs Unity EventSystem callbacks received by this UI object, one Debug.Log per event, to show
 * which pointer, drag, selection and navigation events reach it. RequireComponent adds an Image, a
 * graphic that the UI raycaster can hit. OnDrag and OnScroll are handled but log nothing, which
 * keeps the log from flooding while dragging or scrolling.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;

// Legacy: http://wiki.unity3d.com/index.php/EventSystem_(class_5.5)

[RequireComponent(typeof(Image))]
public class TestInputClass : MonoBehaviour, ISelectHandler, IBeginDragHandler, IPointerUpHandler, IDragHandler, IPointerClickHandler, IDropHandler, IEndDragHandler, IPointerDownHandler, ISubmitHandler, IScrollHandler, ICancelHandler, IMoveHandler, IEventSystemHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Logs the move direction held in axisData through its string form; move events come from
    /// navigation input while this object is selected.
    /// </summary>
    public void OnMove(AxisEventData axisData)
    {
        Debug.Log("OnMove axisData: " + axisData);
    }

    /// <summary>
    /// Select and deselect fire when the EventSystem's current selection moves to or away from this
    /// object.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        Debug.Log("OnSelect");
    }


    public void OnDeselect(BaseEventData eventData)
    {
        Debug.Log("OnDeselect");
    }


    public void OnBeginDrag(PointerEventData eventData)
    {
        Debug.Log("OnBeginDrag");
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Debug.Log("OnEndDrag");
    }

    public void OnDrag(PointerEventData eventData)
    {
    }


    public void OnDrop(PointerEventData eventData)
    {
        Debug.Log("OnDrop");
    }

    public void OnSubmit(BaseEventData eventData)
    {
        Debug.Log("OnSubmit");
    }

    public void OnCancel(BaseEventData eventData)
    {
        Debug.Log("OnCancel");
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Debug.Log("OnPointerEnter");
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Debug.Log("OnPointerExit");
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Debug.Log("OnPointerDown");
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Debug.Log("OnPointerUp");
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("OnPointerClick");
    }

    public void OnScroll(PointerEventData eventData)
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
}
