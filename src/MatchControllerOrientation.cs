/*
 * Each LateUpdate, while a controller is connected, controller 0 aligns this object against a
 * target, defaulting to the main camera.
 */
using UnityEngine;

public class MatchControllerOrientation : MonoBehaviour {

	public Transform targetTransform;

	void Start () 
	{
		if(targetTransform == null)
		{
			targetTransform = Camera.main.transform;
		}
	}

	void LateUpdate () 
	{
		if(Merge.MSDK.Instance.IsControllerConnected())
		{
			Merge.MSDK.Instance.GetController(0).MatchControllerOrientation(gameObject,targetTransform);
		}
	}
}
