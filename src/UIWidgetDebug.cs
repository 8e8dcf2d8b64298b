/*
 * World-space debug panel that writes into the DebugTxt text either the captured log messages or a
 * short system summary. HandleLog is registered as Unity's log callback while the component is
 * enabled, and it appends messages only in Log mode. ShowLog switches between the modes, and Show
 * toggles the canvas and places it in front of the CameraRaycast camera. Update toggles visibility
 * on the d key or on controller 0's Square button.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWidgetDebug : MonoBehaviour
{		
	public enum DebugState { Log, System }
	public DebugState debugState;
	
	[SerializeField]
	struct Log
	{
		public string logString;
		public string stackTrace;
		public LogType type;
	}
	
	private Text debugTxt;
	private string systemLogString;	
	private string logString;	
	
	private Canvas canvas;
	private Camera camRaycast;
	
	private bool visible = true;
	
	private void Awake()
	{
		debugTxt = GameObject.Find("DebugTxt").GetComponent<Text>();
		debugTxt.text = string.Empty;
		
		canvas = this.gameObject.GetComponent<Canvas>();
		
		camRaycast = GameObject.Find("CameraRaycast").GetComponent<Camera>();
		systemLogString = GetSystemLog();
		// This runs before OnEnable registers HandleLog, so the summary reaches the console but
		// not logString.
		Debug.Log(systemLogString);
	}

	private void OnEnable() 
	{		
		Application.RegisterLogCallback(HandleLog);
	}
	
	private void OnDisable() 
	{
		Application.RegisterLogCallback(null);
	}	
	
	private void HandleLog(string logMsg, string stackTrace, LogType type)
	{
		// In System mode, messages are dropped rather than queued, so they never appear after
		// switching back.
		if(debugState != DebugState.Log)
			return;
		
		logString += logMsg;			
		logString += "\n";
		debugTxt.text = logString;						
	}
	
	private void Update()
	{
		if(Input.GetKeyDown("d") || Merge.MSDK.Instance.GetController(0).GetButtonDown("Square"))
		{
			Show(!visible);			
		}	
	}
	
	private string GetSystemLog()
	{
		string systemLogString = string.Empty;
		systemLogString += "<b><color=silver>\n****** Merge System Log ******\n\n</color></b>";
		systemLogString += "Controller Count: " + Merge.MSDK.Instance.ControllerCount;
		
		return systemLogString;
	}
	
	public void ShowLog(bool state)
	{
		if(state)
		{
			debugState = DebugState.Log;
			debugTxt.text = logString;
		}			
		else
		{
			debugState = DebugState.System;
			debugTxt.text = GetSystemLog();
		}							
	}
	
	public void Show(bool show)
	{
		canvas.enabled = show;			
		
		if(show)
		{
			PositionInScene();	
		}		
		
		visible = show;
	}
	
	private void PositionInScene()
	{		
		transform.position = camRaycast.transform.position + (camRaycast.transform.forward * 3);
		
		// The widget faces along the line from the main camera to itself.
		transform.rotation = Quaternion.LookRotation(transform.position - Camera.main.transform.position);	
	}
}
