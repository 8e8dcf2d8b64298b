/*
 * Resizes a UI panel when this element is dragged. OnBeginDrag records the panel's size and the
 * pointer's start point in panel-local coordinates, projected through the camera named
 * CameraRaycast. OnDrag adds the pointer's offset to that size and clamps the result, and
 * OnEndDrag clears the start point.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIComponentResizer : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public RectTransform resizePanelRectTransform;
	public Vector2 minSize = new Vector2(100, 100);
	public Vector2 maxSize = new Vector2(400, 400);		
	private Vector2 startLocalPointerPosition;
	private Vector2 localPointerPosition;	
	private Vector2 originalSizeDelta;
	private Vector3 dragDelta = Vector3.zero;
	
	private Camera camRaycast;

	void Awake()
	{
		// Without an assigned panel, the nearest Canvas on this object or its ancestors is
		// resized.
		if(resizePanelRectTransform == null)
			resizePanelRectTransform = FindInParents<Canvas>(this.gameObject).GetComponent<RectTransform>();	
		
		camRaycast = GameObject.Find("CameraRaycast").GetComponent<Camera>();
	}

    public void OnBeginDrag(PointerEventData data)
    {	
        originalSizeDelta = resizePanelRectTransform.sizeDelta;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(resizePanelRectTransform, data.position, camRaycast, out startLocalPointerPosition);
    }

	public void OnDrag(PointerEventData data)
	{			
		if(resizePanelRectTransform == null)
			return;
			
		RectTransformUtility.ScreenPointToLocalPointInRectangle(resizePanelRectTransform, data.position, camRaycast, out localPointerPosition);
		
		// A zero start point means no drag is in progress, and dragDelta then keeps its previous
		// value.
		if(startLocalPointerPosition != Vector2.zero)
		{
			dragDelta = localPointerPosition - startLocalPointerPosition;				
		}		
		 
		// Y is negated because local y grows upward, so dragging down makes the panel taller: from
		// (200,200), a move of (+50,-30) gives (250,230), within the 100 to 400 clamp.
		Vector2 sizeDelta = originalSizeDelta + new Vector2(dragDelta.x, -dragDelta.y);	
		
		sizeDelta = new Vector2(
			Mathf.Clamp(sizeDelta.x, minSize.x, maxSize.x),
			Mathf.Clamp(sizeDelta.y, minSize.y, maxSize.y)
			);

		resizePanelRectTransform.sizeDelta = sizeDelta;				
    }

	public void OnEndDrag(PointerEventData eventData)
    {
        startLocalPointerPosition = Vector2.zero;
    }
	
	public static T FindInParents<T>(GameObject go) where T : Component
    {
        // Checks the object itself, then each ancestor in turn, and returns the first T found or
        // null.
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
