using System;
using UnityEngine;
using System.Collections.Generic;

namespace Merge
{
	/// <summary>
	/// Singleton bridge to the launcher: parses launch-link settings, relays controller events and
	/// sends the home button back to the launcher.
	/// </summary>
	public class MSDK : Singleton<MSDK>
	{
        /// <summary>
        /// Set in the constructor so the flags are already in place when Awake runs and logs them.
        /// </summary>
        public MSDK()
        {
            singletonAutoCreateInstance = true;
            singletonEnforceSingleInstance = true;
            singletonPersistInstance = true;
        }

		//-------------------------------------------------------
		// Private members
		//-------------------------------------------------------
		MergeController placeholderController; // Misleading name. It means the component wasn't initialized
		public List<MergeController> controllerList = new List<MergeController>();
		
		/// <summary>
		/// Pixel margin left of screen centre. A touch inside it counts as right; e.g. at width
		/// 1920 the pivot is 960, so only x &lt; 955 counts as left.
		/// </summary>
		float leftrightInputBuffer = 5f;

		/// <summary>
		/// Static, so controller init runs at most once per process, even if the instance is
		/// recreated.
		/// </summary>
		static bool ControllersInitialized = false;
		//------------------------------
		
		//-------------------------------------------------------
		// Public members
		//-------------------------------------------------------

		public static event URLParametersReceivedDelegate URLParametersReceived;

		// this will be called when the app loads to know what controllers are connected
		public event ControllerDelegate OnControllerConnected;
		public event ControllerDelegate OnControllerDisconnected;

		public event ControllerDelegate OnControllerCalibrated;

		public delegate void ControllerDelegate(int controllerNum);
		public delegate void URLParametersReceivedDelegate(List<KeyValuePair<string,string>> urlList);
		public delegate void VoidDelegate();

		public static event VoidDelegate TriggerLeftTouchDown;

		public static event VoidDelegate TriggerRightTouchDown;
		
		
		//------------------------------
		//-------------------------------------------------------
		// Properties
		//-------------------------------------------------------

		// returns true when viewing in fullscreen VR mode with stereo rendering, which is the default when 
		// opening the app in Merge Start or any VR ecosystem
		// if false, the user will need to exit VR mode and fly back to their origin app
		public static bool VRMode { get; private set; }

		// returns true when the Universal Menu returns to the home scene when the Home button
		// is pressed. When false, use the homeButtonCallback to handle the home button event.
		public static bool UniversalMenu { get; private set; }

		// returns the value of the URLParameter "originatingappuri" that was passed in when the
		// app was launched.
		public static string OriginatingAppURI { get; private set; }

		// the forward direction stored when the app is launched
		public static Quaternion UserBaseOrientation { get; private set; }

		// the forward direction stored when the app is launched
		public static float UserBaseHeading { get; private set; }

		// left eye interpupillary distance in meters
		public static float IPDLeft { get; private set; }

		// right eye interpupillary distance in meters
		public static float IPDRight { get; private set; }

		// returns true when the Merge Health And Safety warning has been displayed
		public static bool HasSeenHealthAndSafety { get; private set; }

		public static System.DateTime StartTime { get; private set; }
		//------------------------------
		// 'Scheme'://'Hostname'/'Path'?'Query'#'Fragment'


		public static string CurrentAppURI{ get; set; }
		public static string MergeStartURI{ get; private set; }
		
		public bool paused{ get; private set; }
		//------------------------------
		


		public void InitControllers()
		{
			if(!ControllersInitialized)
			{
				MergeCom.PerformMergeVRControllerInit();
				ControllersInitialized = true;
			}
		}

		public bool IsControllerConnected()
		{
			// Before InitControllers, MergeCom is never queried and no controller is reported.
			if(ControllersInitialized)
				return MergeCom.IsControllerConnected();
			
			return false;
		}

		public int ControllerCount
		{
			get
			{
				if(ControllersInitialized)
					return MergeCom.QueryNumControllersConnected();

				return 0;
			}
		}

		/// <summary>
		/// One entry point for both connect and disconnect; each event fires only when it has
		/// subscribers.
		/// </summary>
		public void TriggerControllerEvent(bool isConnected, int controllerNum)
		{
			if(OnControllerConnected != null && isConnected)
			{
				OnControllerConnected(controllerNum);
			}
			
			if(OnControllerDisconnected != null && !isConnected)
			{
				OnControllerDisconnected(controllerNum);
			}
		}

		public void TriggerCalibratedEvent(bool isCalibrated, int controllerNum)
		{
			if(OnControllerCalibrated != null && isCalibrated)
			{
				OnControllerCalibrated(controllerNum);
			}
		}

		// like Input.GetAxis this should return a valid object even if no controllers are connected
		// this lets designers connect GUI xml callbacks at edit time without Controller Connected
		public MergeController GetController(int index = 0)
		{
			// A cached controller is reused; otherwise a new one is made only if enough
			// controllers are connected, else the shared placeholder is returned.
			if(controllerList.Count > index)
			{
				if(controllerList[index] != null)
				{
					return controllerList[index];
				}
			}

			int numControllers = ControllerCount;
			// Index n needs at least n+1 connected controllers; e.g. index 1 needs a count of 2 or
			// more.
			if(numControllers >= (index+1))
			{
				MergeController temp = new MergeController(index);
				// Kept at its own index; lower slots not yet asked for stay null.
				while(controllerList.Count <= index)
				{
					controllerList.Add(null);
				}
				controllerList[index] = temp;
				return temp;
			}

			// Created lazily with index -1 and shared by every out-of-range request, so callers
			// never get null.
			if(placeholderController == null)
			{
				placeholderController = new MergeController(-1);
			}

			return placeholderController;
		}

		/// <summary>
		/// Only the text between the first and second '?' is read. Pairs without '=' are skipped,
		/// and only the first two parts of a pair are kept. Keys and values compare
		/// case-insensitively, and values other than true or false leave a flag unchanged.
		/// </summary>
		public void OpenedWithURL(string message)
		{
			Debug.Log(message);

			string[] slitIPAddress = message.Split('?');
			
			if(slitIPAddress.Length > 1)
			{
				string query = slitIPAddress[1];
				
				Debug.Log(query);
				
				string[] queryParameters = query.Split ('&'); // get all key/value pairs
				
				List<KeyValuePair <string, string>> parameterList = new List<KeyValuePair<string, string>>();
				
				foreach(string param in queryParameters)
				{
					string[] splitParam = param.Split('=');
					
					if(splitParam.Length > 1)
					{
						string key 		= splitParam[0];
						string value 	= splitParam[1];
						
						KeyValuePair<string,string> keyValue = new KeyValuePair<string, string>(key,value);
						
						parameterList.Add(keyValue);
						
						if(key.ToLower().Equals("vrmode") && value.ToLower().Equals("true"))
						{
							Debug.Log ("vrmode = true");
							VRMode = true;
						}

						if(key.ToLower().Equals("vrmode") && value.ToLower().Equals("false"))
						{
							Debug.Log ("vrmode = false");
							VRMode = false;
						}

						if(key.ToLower().Equals("universalmenu") && value.ToLower().Equals("true"))
						{
							Debug.Log ("universalmenu = true");
							UniversalMenu = true;
						}

						if(key.ToLower().Equals("universalmenu") && value.ToLower().Equals("false"))
						{
							Debug.Log ("universalmenu = false");
							UniversalMenu = false;
						}

						if(key.ToLower().Equals("hasseenhealthandsafety") && value.ToLower().Equals("true"))
						{
							Debug.Log ("hasseenhealthandsafety = true");
							HasSeenHealthAndSafety = true;
						}
						
						if(key.ToLower().Equals("hasseenhealthandsafety") && value.ToLower().Equals("false"))
						{
							Debug.Log ("hasseenhealthandsafety = false");
							HasSeenHealthAndSafety = false;
						}

                        // The stored value is lowercased, unlike the raw value passed to
                        // URLParametersReceived.
                        if (key.ToLower().Equals("originatingappuri"))
                        {
							OriginatingAppURI = value.ToLower();
							Debug.Log ("originatingappuri = " + OriginatingAppURI);
						}
						
					}
				}
				
				if(URLParametersReceived != null)
				{
					URLParametersReceived(parameterList);
				}
			}
		}
		
		//-------------------------------------------------------
		// Unity
		//-------------------------------------------------------

		void Start()
		{

		}

		void OnApplicationFocus(bool focusStatus)
		{
			Debug.Log ("MergeVRBridge OnApplicationFocus " + focusStatus);
		}

		void Awake()
		{
			Debug.Log ("MergeVRBridge Start");

			Debug.Log("BUNDLE IDENTIFIER: " + BundleIdentifier.id);
			Debug.Log("BUNDLE VERSION: " + BundleIdentifier.version);

			Debug.Log("Singleton Parameters: AUTO = " + singletonAutoCreateInstance + "  ENFORCE = " + singletonEnforceSingleInstance + "  PERSIST= " + singletonPersistInstance);

			Debug.Log ("MergeVRBridge Merge.MergeCom.Init");



			// call the com class that sends a URL to ourself
			// and brings back a string message
			MergeCom.Init();

			MergeStartURI = "mergevrcommergestart";
			
		}

		void Update()
		{
			// Checked only while a controller is connected, so index 0 resolves to a real
			// controller rather than the placeholder.
			if(ControllerCount > 0)
			{
				if (Instance.GetController(0).GetButtonUp("Home"))
				{
					TryOpenMergeStartURL();
				}
			}
			
			// Runs every frame whether or not any controller is connected.
			MergeCom.Update();
		}
		
		void FixedUpdate()
		{

		}


		/// <summary>
		/// Only touches in the Began phase fire, and each fires exactly one of left or right.
		/// </summary>
		void ProcessTouch()
		{
			foreach(Touch touch in Input.touches)
			{
				if(touch.phase == TouchPhase.Began)
				{
					Vector2 position = touch.position;
					
					// HACK: we don't have a active touch layers, just left and right
					float pivot = Screen.width/2f;
					
					if(position.x < (pivot - leftrightInputBuffer))
					{
						TouchLeftBegin();
					}
					else
					{
						TouchRightBegin();
					}
				}
			}
		}

		void TouchLeftBegin()
		{
			if(TriggerLeftTouchDown != null)
			{
				TriggerLeftTouchDown();
			}
		}

		void TouchRightBegin()
		{
			if(TriggerRightTouchDown != null)
			{
				TriggerRightTouchDown();
			}
		}

		private void OnApplicationQuit()
		{
			// tell the com class that the bundle is closing
			MergeCom.OnApplicationQuit();
		}

		/// <summary>
		/// Returns to the launcher with the menu and VR mode on, passing CurrentAppURI. Exceptions
		/// are logged so the Update loop keeps running.
		/// </summary>
		void TryOpenMergeStartURL()
		{
			Debug.Log("home pressed");
			try
			{
				Debug.Log ("Open URL mergevrcommergestart://home?universalmenu=true&vrmode=true&originatingapp=" + CurrentAppURI);
				Application.OpenURL("mergevrcommergestart://home?universalmenu=true&vrmode=true&originatingapp=" + CurrentAppURI);
			}
			catch (Exception ex)
			{
				Debug.Log(ex.Message);
				Debug.Log("OPEN APPLICATION FAILED");
			}
		}




		//------------------------------



		public void SetUserBaseHeading(float yaw)
		{
			UserBaseHeading = yaw;
			// Stored as a string under "userbaseheading", so readers must parse it back to a
			// float.
			PlayerPrefs.SetString("userbaseheading",yaw.ToString());
		}
	}
}
