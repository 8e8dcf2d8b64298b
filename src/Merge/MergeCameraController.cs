/*
 * Drives the camera's rotation from the device's orientation sensor, read each frame through a
 * Java bridge and combined with a calibration captured whenever tracking is attached. Awake
 * records the starting rotation, sets up the fade and sensors, and may start a compass wait.
 * Initialization finishes in OnCameraInitialized, which resets the forward direction, fades in and
 * raises Event_CameraInitialized. Static fields carry the starting yaw and its drift across scene
 * loads, so a later scene resumes the earlier heading offset.
 */
using UnityEngine;
using System.Collections;

namespace Merge
{

public class MergeCameraController : MonoBehaviour {
	
	// Flag for enabling gyroscope input
#pragma warning disable 414
	private bool gyroEnabled;
	private bool compassEnabled;
	private bool compassInitialized = false;
#pragma warning restore 414

	/// <summary>
	/// A 90 degree pitch about X whose inverse is folded into referenceRotation, so the sensor's
	/// frame lines up with the camera's.
	/// </summary>
	private Quaternion baseIdentity = Quaternion.Euler(90, 0, 0);

	/// <summary>
	/// Horizontal heading taken from the camera's forward at calibration time. Update applies it
	/// last, on the left, so it sets the yaw that tracked rotation starts from.
	/// </summary>
	public static Quaternion cameraBase;
	private Quaternion referenceRotation;
	private Quaternion calibration;
	private Quaternion initialRotation = Quaternion.identity;
	public static float initialYaw = -1;
	/// <summary>
	/// Yaw drift from initialYaw, refreshed in LateUpdate while the compass is ready. For example,
	/// initialYaw 30 and a current yaw of 10 store 20.
	/// </summary>
	public static float offsetFromInitial = -1;
	
	private static float defaultYaw = -1;
	/// <summary>
	/// Static, so only the first camera to wake captures its own rotation; later ones take the
	/// branch that reapplies the stored offset.
	/// </summary>
	private static bool rotationSet;
	
	public bool fadeInWhenInitialized = true;
	public delegate void CameraDelegate();
	public event CameraDelegate Event_CameraInitialized;
	
	private DeviceOrientation currentOrientation;
	private DeviceOrientation originalOrientation;
	private bool originalOrientationSet = false;
	
	void Awake()
	{
		MergeScreenManager.Initialize();

		SetInitialRotation();

		compassInitialized = false;
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		Application.targetFrameRate = 300;
		
		if(fadeInWhenInitialized)
		{
			MergeFade camerafade = gameObject.GetComponent<MergeFade>();
			
			if(camerafade == null)
			{
				camerafade = gameObject.AddComponent<MergeFade>();
			}
		}
		
		// On devices with location service support, initialization waits for InitializeCompass
		// instead of finishing in Awake.
		if(SystemInfo.supportsLocationService)
		{
			compassEnabled = true;
			StartCoroutine(InitializeCompass());
		}
		else
		{
			compassEnabled = false;
		}
		
		gyroEnabled = SystemInfo.supportsGyroscope;
		if(gyroEnabled)
		{ 
			Input.gyro.enabled = true;
			
			if(compassEnabled)
				Input.compass.enabled = true;
			
			AttachGyro();
			
		}
		else
		{ 
			gyroEnabled = false;
		}
		
		if(!compassEnabled)
		{
			OnCameraInitialized();
		}
	}
	
	
	private void SetInitialRotation ()
	{
		if(!rotationSet)
		{
			initialRotation = transform.localRotation;
			initialYaw = initialRotation.eulerAngles.y;
			
			rotationSet = true;
		}
		else
		{
			// subsequent scene loads will use the initial yaw
			 
			initialYaw = transform.localRotation.eulerAngles.y;

			Vector3 compassRotation = transform.localEulerAngles;
			
			compassRotation.y = offsetFromInitial;
		
			transform.localEulerAngles = compassRotation;
			
			// apply the last offset from the initial
			initialRotation = Quaternion.Euler(0,(initialYaw-offsetFromInitial),0);
		}
	}
	
	private void OnCameraInitialized()
	{
		// defaultYaw is static and starts at -1, so the compass heading is captured once per run;
		// without a compass it is forced to 0.
		if( defaultYaw == -1 && compassEnabled)
		{
			// set the default yaw to the compass value. The developer needs to calibrate the compass with the VR device
			defaultYaw = Input.compass.magneticHeading;
		}
		else if(!compassEnabled)
		{
			defaultYaw = 0;
		}

		ResetForwardDirectionInternal();
		
		if(fadeInWhenInitialized)
		{
			MergeFade camerafade = gameObject.GetComponent<MergeFade>();
			
			if(camerafade != null)
			{
				camerafade.FadeIn();
			}
		}
		
		if(Event_CameraInitialized != null)
		{
			Event_CameraInitialized();
		}
	}
	
	private IEnumerator InitializeCompass()
	{
		compassInitialized = false;
		
		float dir = Input.compass.magneticHeading;
		
		int numIters=0;
		
		// A heading of exactly 0 counts as not ready. Polling every 0.05 s, the loop gives up
		// after 101 waits, about 5 s, and initializes with the compass off.
		while(dir == 0)
		{
			if(numIters > 100)
			{
				compassEnabled = false;
				OnCameraInitialized();
				yield break;
			}
			yield return new WaitForSeconds(0.05f);
			
			dir = Input.compass.magneticHeading;
			
			numIters++;
		}
		
		compassInitialized = true;

		OnCameraInitialized();
	}

	private int NormalizeAngle(int angle,int start = 0 , int end = 359)
	{
		int width = end - start;   
     		int offsetValue = angle - start;  
     
     	return offsetValue - ( offsetValue / width ) * width + start;
	} 

	private void LateUpdate()
	{
		
		if(compassEnabled && compassInitialized)
		{
			offsetFromInitial = initialYaw-transform.localEulerAngles.y;
		}
	}
	
	void Update()
	{
		
		// this code could be wrong because the device orientation can differ from the Unity settings for
		// default orientation in the Player Settings
		// Assumptions can be made in the scene properties that are not accurate
		
		if(Input.deviceOrientation == DeviceOrientation.LandscapeRight || Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
		{
			if(!originalOrientationSet)
			{
				originalOrientation = Input.deviceOrientation;
				originalOrientationSet = true;
			}
		}
		
		if(gyroEnabled)
		{
			Quaternion gyroTracking = GetGyroTracking();
			// The sensor rotation is re-referenced by the stored calibration, converted to Unity's
			// handedness, then placed under the horizontal base heading.
			transform.localRotation = cameraBase * (ConvertRotation(referenceRotation * gyroTracking) * Quaternion.identity);
		}
	}
	
	
	void OnGUI(){
	}
	
	
	public void ResetForwardDirection()
	{
		if(transform.parent != null)
		{
			initialRotation = Quaternion.identity;
			Debug.Log("MergeVRBridge ResetForwardDirection with Parent " + initialRotation);
		}
		// Tracking is detached so Update cannot overwrite the rotation before AttachGyro
		// recalibrates against it.
		DetachGyro();

		transform.localRotation = initialRotation;
		initialYaw = initialRotation.eulerAngles.y;

		AttachGyro();

		DetachGyro();

		transform.localRotation = initialRotation;
		initialYaw = initialRotation.eulerAngles.y;
		AttachGyro();
	}
	
	private void ResetForwardDirectionInternal()
	{
		DetachGyro();
		transform.localRotation = initialRotation;
		AttachGyro();
	}

	public void RotateCamera(Vector3 rotationAmount)
	{
		// Detaching and reattaching makes the manual rotation the new base; without AttachGyro the
		// next Update would undo it.
		DetachGyro();
		transform.Rotate(rotationAmount);
		AttachGyro();

	}
	
	private void EditorMouseLook()
	{
		float h = Input.GetAxis("Mouse Y"); 
		float v = Input.GetAxis("Mouse X");
		
		transform.Rotate(-h, v, 0f);
		
		Vector3 rotation = transform.rotation.eulerAngles;
		transform.rotation = Quaternion.Euler(rotation.x,rotation.y,0f);
	}
	
	void AttachGyro()
	{
		gyroEnabled = true;
		
		UpdateCalibration();
	}
	
	void DetachGyro()
	{
		gyroEnabled = false;
	}
	
	public float Norm(Quaternion working)
	{
		return Mathf.Sqrt(working.w * working.w + working.x * working.x + working.y * working.y + working.z * working.z);
	}
	
	public Quaternion Normalize(Quaternion working)
	{
		float norm = Norm(working);
		Quaternion normalized = new Quaternion(working.x/norm,working.y/norm,working.z/norm,working.w/norm);
		
		return normalized;
	}
	
	/* Returns Gyroscope Tracking data */
	public Quaternion GetGyroTracking()
	{
		
		return AndroidGyroTracking();
	}
	
	
	private Quaternion AndroidGyroTracking()
	{
		Quaternion gyroTrackingQuat = new Quaternion();
		
		using (AndroidJavaClass mmp = new AndroidJavaClass("com.jalbevik.MergeVR.MergeVRBridge"))
		{
			
			using (AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				
				using AndroidJavaObject jo = up.GetStatic<AndroidJavaObject>("currentActivity");
				
				object[] parms = new object[1];
				parms[0] = jo;
				
				float[] results = mmp.CallStatic<float[]>("mergeVRGetOrientationTracker",parms);
				
				float x = results[0];
				float y = results[1];
				float z = results[2];
				float w = results[3];
				
				// Only landscape readings update currentOrientation, so face-up or portrait
				// readings keep the last landscape value.
				if(Input.deviceOrientation == DeviceOrientation.LandscapeRight || Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
				{
					currentOrientation = Input.deviceOrientation;
				}
				
				// After the device turns to the opposite landscape side from the first one latched
				// in Update, the axes are swapped differently and an extra 180 degree roll is
				// applied.
				if(currentOrientation != originalOrientation && originalOrientationSet)
				{
					gyroTrackingQuat  = new Quaternion(-x, z, y, w);
					gyroTrackingQuat *= Quaternion.Euler(-90, 0, 0);
					gyroTrackingQuat *= Quaternion.Euler(0, 0, -180);
					
				}
				else
				{
					gyroTrackingQuat  = new Quaternion(x, -z, y, w);
					gyroTrackingQuat *= Quaternion.Euler(90, 0, 0);
				}
			}
		}
		
		return gyroTrackingQuat;
	}

	// this is a normalized quaternion
	private static Quaternion ConvertRotation(Quaternion q)
	{ return new Quaternion(q.x, q.y, -q.z, -q.w); } // Switch z- with RHS coordinate system.

	private void UpdateCalibration()
	{
		// The sensor's back vector with z cleared gives the tilt reference; if it points purely
		// along Z, calibration falls back to identity.
		Vector3 w = GetGyroTracking() * -Vector3.forward;
		w.z = 0;

		if (w == Vector3.zero)
		{
			calibration = Quaternion.identity;
		}
		else
		{
			calibration = Quaternion.FromToRotation((Quaternion.identity * Vector3.up), w);
		}

		Vector3 x;

		// A parented camera uses Vector3.forward, so cameraBase stays identity; an unparented one
		// uses its world forward flattened onto the horizontal plane.
		if(transform.parent != null)
		{
			x = Vector3.forward;
		}
		else
		{
			x = transform.forward;
		}

		x.y = 0;

		if (x == Vector3.zero)
		{
			cameraBase = Quaternion.identity;
		}
		else
		{
			cameraBase = Quaternion.FromToRotation(Vector3.forward, x);
		}

		// Both inverses sit on the left of every sensor reading in Update, removing the fixed
		// pitch and the tilt captured here.
		referenceRotation = Quaternion.Inverse(baseIdentity) * Quaternion.Inverse(calibration);
		
		Debug.Log ("MergeVRBridge referenceRotation " + referenceRotation + " cameraBase = " + cameraBase);

	}
}

}
