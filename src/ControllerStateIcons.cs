/*
 * Drives a controller status display: an Animator plays connected, connecting or not-connected
 * states, a sprite turns green or red by the first controller's calibration flag, and a container
 * rolls each frame to follow the yaw of the MatchControllerOrientation object. Start gathers the
 * references, and the two timed checks are scheduled only when the orientation object, the
 * container and the sprite were all found.
 */
using UnityEngine;

public class ControllerStateIcons : MonoBehaviour {
	private MatchControllerOrientation controllerOrientationManager = null;
	private Transform calibrationContainerTransform;
	private SpriteRenderer calibrationIndicatorSpriteRender;
	
	/// <summary>
	/// Counts failed connection checks; at one check per second the connecting state lasts about 15
	/// seconds. It is never reset, so once 15 failures are reached any later disconnect shows
	/// not-connected at once.
	/// </summary>
	private int connectionCheckCount = 0;
	
	private Animator animator;

	// Use this for initialization
	void Start () {
		controllerOrientationManager = FindObjectOfType<MatchControllerOrientation>();
		// Finds the positioner object for the calibration icon.
		calibrationContainerTransform = this.transform.FindChild("Calibration-container");
		// Finds the sprite renderer of the calibration icon.
		if (calibrationContainerTransform != null) {
			calibrationIndicatorSpriteRender = calibrationContainerTransform.FindChild("Calibration-indicator").GetComponent<SpriteRenderer>();
		}

		animator = gameObject.GetComponent<Animator>();

		// Invoke repeating methods once all references are set.
		if (controllerOrientationManager != null &&
		    calibrationContainerTransform && 
		    calibrationIndicatorSpriteRender) 
		{
			// Connection is checked at once and then every second; calibration starts after one
			// second and repeats every two.
			InvokeRepeating("CheckControllerConnection", 0f, 1f);
			InvokeRepeating("CheckCalibration", 1f, 2f);
		}
	}


	void Update () {
		if (calibrationContainerTransform == null || controllerOrientationManager == null) return;
		
		// Rolls the calibration icon by the controller's yaw.
		calibrationContainerTransform.rotation = Quaternion.Euler(calibrationContainerTransform.rotation.eulerAngles.x,
		                                                          calibrationContainerTransform.rotation.eulerAngles.y,
		                                                          controllerOrientationManager.transform.rotation.eulerAngles.y);
	}

	void CheckControllerConnection () {

		if (Merge.Singleton<Merge.MSDK>.Instance.IsControllerConnected()) {
			animator.Play("Controller-Connected");
		} else {
			if (connectionCheckCount < 15) {
				animator.Play("Controller-Connecting");
				connectionCheckCount++;
			} else {
				animator.Play("Controller-Not-Connected");
			}
		}
	}

	void CheckCalibration() {
    if (Merge.Singleton<Merge.MSDK>.Instance.GetController(0).calibrated) {
			calibrationIndicatorSpriteRender.color = Color.green;
		}else {
			calibrationIndicatorSpriteRender.color = Color.red;
		}
	}
	
}
