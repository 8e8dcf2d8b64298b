/*
 * Passes a click on this key to the UIWidgetKeyBoard on the hierarchy root, found once and cached,
 * along with this GameObject's name.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIWidgetKey : MonoBehaviour, IPointerClickHandler
{			
	private UIWidgetKeyBoard keyboardMrg;
	
	public void OnPointerClick(PointerEventData eventData)
	{			
		if(keyboardMrg == null)
		{
			keyboardMrg = transform.root.GetComponent<UIWidgetKeyBoard>();
		}
		
		if(keyboardMrg != null)
		{
			keyboardMrg.KeyPressed(gameObject.name);	
		}		
	}
}
