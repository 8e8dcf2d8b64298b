using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
 
[RequireComponent(typeof(Image))]
public class UIDraggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{	    
	Canvas canvas;
    RectTransform rectTransform;	  

	private Vector3 lastDragPosition = Vector3.zero;
	private Vector3 currentDragPosition = Vector3.zero;
	private Vector3 dragDelta = Vector3.zero;

	public void OnBeginDrag(PointerEventData eventData)
    {
		canvas = FindInParents<Canvas>(this.gameObject);

		if(canvas == null) 
			return;
				
		rectTransform = GetComponent<RectTransform>();  

		SetDraggedPosition(eventData); 
    }

	public void OnDrag(PointerEventData data)
    {
        SetDraggedPosition(data);	 
    }

    /// <summary>
    /// Moves the panel by how far the raycast hit point moved in world space since the last event.
    /// </summary>
    private void SetDraggedPosition(PointerEventData data)
    {
		currentDragPosition = data.pointerCurrentRaycast.worldPosition;
		dragDelta = Vector3.zero;
		
		// Vector3.zero means no hit: none stored yet (OnEndDrag resets it to that value), or the
		// pointer is off every target; either way the panel stays put.
		if(lastDragPosition != Vector3.zero && currentDragPosition != Vector3.zero)
		{
			dragDelta = currentDragPosition - lastDragPosition;		
		}		
		
		rectTransform.position = rectTransform.position + new Vector3(dragDelta.x, dragDelta.y, dragDelta.z);
		// Stored after moving, so the next event measures only its own step.
		lastDragPosition = currentDragPosition;
    }

	private void SetDragRotation()
	{
		
	}
	
    public void OnEndDrag(PointerEventData eventData)
    {
       lastDragPosition = Vector3.zero;
    }
	
	// Walks up the hierarchy to find the nearest component of type T
	public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        var comp = go.GetComponent<T>();
        if (comp != null)
            return comp;
        var t = go.transform.parent;
        while (t != null && comp == null)
        {
            comp = t.gameObject.GetComponent<T>();
            t = t.parent;
        }
        return comp;
    }
}
