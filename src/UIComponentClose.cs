/*
 * Hides a panel when this object is pressed or gets a cancel event; without an assigned target, it
 * hides the nearest Canvas on or above itself.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIComponentClose : MonoBehaviour, IPointerDownHandler, ICancelHandler {
 
  [SerializeField]
  private GameObject closePanelTarget;

	public void OnPointerDown (PointerEventData data) {
		ClosePanel();
	}

	public void OnCancel (BaseEventData data) {
		ClosePanel();
	}

	public void ClosePanel (){
		if (closePanelTarget == null) {
      closePanelTarget = FindInParents<Canvas>(gameObject).gameObject;
    }
		closePanelTarget.SetActive(false);
	}

  /// <summary>
  /// Walks from go up through its parents and returns the first T found, or null.
  /// </summary>
  public static T FindInParents<T>(GameObject go) where T : Component
  {
    if (go == null) return null;
    T comp = go.GetComponent<T>();
    
    if (comp != null)
      return comp;
    
    Transform t = go.transform.parent;
    while (t != null && comp == null)
    {
      comp = t.gameObject.GetComponent<T>();
      t = t.parent;
    }
    return comp;
  }
}
