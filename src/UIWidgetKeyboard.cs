/*
 * Builds text in a child InputField from the key names passed to KeyPressed, and logs and then
 * clears that text on SubmitInput.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class UIWidgetKeyBoard : MonoBehaviour, IPointerClickHandler
{	
	private Camera camRaycast;
	private InputField inpuField;


	void Start() 
	{
		camRaycast = GameObject.Find("CameraRaycast").GetComponent<Camera>();
		inpuField = GetComponentInChildren<InputField>();
	}	
	
	public void OnPointerClick(PointerEventData eventData)
	{	
		if(eventData.selectedObject != null)
			Debug.Log("current letter ******* " + eventData.selectedObject.name);

	}
	
	private void PositionInScene()
	{		
		transform.position = camRaycast.transform.position + (camRaycast.transform.forward * 10);
		
		transform.rotation = Quaternion.LookRotation(transform.position - Camera.main.transform.position);	
	}
	
	public void KeyPressed(string keyName)
	{
		// Key names must contain '-', and the text between the first and second dash is the key:
		// "Key-A" appends A, while a name with no dash makes keyStr[1] throw.
		string[] keyStr = keyName.Split('-');
		string letter = keyStr[1];		
		
		if(letter == "Delete")
		{
			// Delete on an empty field does nothing.
			if(inpuField.text.Length > 0)
				inpuField.text = inpuField.text.Substring(0, inpuField.text.Length - 1);
		}
		else if(letter == "Space")
		{
			inpuField.text += " ";
		}
		else
		{
			inpuField.text += letter;
		}			
	}
	
	public void SubmitInput()
	{
		Debug.Log("Keyboard test submitted: " + inpuField.text);
		inpuField.text = string.Empty;
	}
	
	private void Setup()
	{
		EventSystem.current.SetSelectedGameObject(inpuField.gameObject, null);
		// A synthetic click after selecting the field lets it take focus as if it had been tapped.
		inpuField.OnPointerClick(new PointerEventData(EventSystem.current));		
	}
	
	
}
