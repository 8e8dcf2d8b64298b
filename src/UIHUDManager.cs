/*
 * Keeps a HUD parented 2.7 units below attachToObject. While that object's x Euler angle is
 * between 270 and 330, the HUD is detached so it stays put in the world, and its HUD Panel child
 * eases 0.3 lower. Otherwise it is reattached, and its rotation and both positions ease back to
 * their starting values.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIHUDManager : MonoBehaviour 
{
	[SerializeField] private GameObject attachToObject;

	private Transform HUDPanel;
	private Vector3 startTransformLocalPosition;
	private Vector3 startHUDPanelLocalPosition;
	private float horizontalOffset = - 2.7f;

	
	void Start()
	{
		transform.parent = attachToObject.transform;
		transform.localPosition = new Vector3(0, horizontalOffset, 0);
		transform.localRotation = Quaternion.identity;
		startTransformLocalPosition = transform.localPosition;
		
		HUDPanel = transform.FindChild ("HUD Panel");	
		startHUDPanelLocalPosition = HUDPanel.localPosition;		
	}
	
	void Update () 
	{			
		HUDPanel.LookAt(attachToObject.transform);
			
		if(attachToObject.transform.eulerAngles.x < 330 && attachToObject.transform.eulerAngles.x > 270)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}
	
	private void Show()
	{				
		if(transform.parent != null)
		{
			// Setting parent keeps the world position, so the HUD stays where it was when it was
			// shown.
			transform.parent = null;
		}
			
		HUDPanel.localPosition = Vector3.Lerp(HUDPanel.localPosition, new Vector3(startHUDPanelLocalPosition.x, startHUDPanelLocalPosition.y - 0.3f, startHUDPanelLocalPosition.z), Time.deltaTime * 5);			
	}
	
	private void Hide()
	{
		if(transform.parent == null)
		{
			transform.parent = attachToObject.transform;
		}
		
		if(transform.localRotation != Quaternion.identity)
		{
			// Each frame, Time.deltaTime * 5 closes about a twelfth of the remaining gap at 60
			// frames per second. Unity's Vector3 and Quaternion equality allow tiny differences,
			// so these checks stop once the values are close.
			transform.localRotation = Quaternion.Slerp(transform.localRotation, Quaternion.identity, Time.deltaTime * 5);
		}
		
		if(transform.localPosition != startTransformLocalPosition)
		{
			transform.localPosition = Vector3.Lerp(transform.localPosition, startTransformLocalPosition, Time.deltaTime * 5);
		}		
		
		if(HUDPanel.localPosition != startHUDPanelLocalPosition)
		{
			HUDPanel.localPosition = Vector3.Lerp(HUDPanel.localPosition, startHUDPanelLocalPosition, Time.deltaTime * 5);			
		}		
	}
}
