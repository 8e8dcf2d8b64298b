// Stand-in for the headset's Android plug-in bridge (a device, not rebuilt). It reports no
// controller until a run connects one with Connect, then gives back the buttons and joystick the
// run sets with SetButton and SetJoystick, as the device would.
using System.Collections.Generic;
using UnityEngine;

namespace Merge
{
	/// <summary>
	/// What the plug-in reports for one controller besides its buttons.
	/// </summary>
	public struct ControllerData
	{
		public float JoystickX;
		public float JoystickY;
		public bool Calibrated;
		public Vector3 LinearAcceleration;
		public Quaternion Orientation;
		public int BatteryLevel;
	}

	public static class MergeCom
	{
		class Device
		{
			public ControllerData data;
			public HashSet<string> heldButtons = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
		}

		static Dictionary<int, Device> m_devices = new Dictionary<int, Device>();

		public static void Init()
		{
			Debug.Log("MergeCom Init (stand-in)");
		}

		public static void Update()
		{
		}

		public static void OnApplicationQuit()
		{
			Debug.Log("MergeCom OnApplicationQuit (stand-in)");
		}

		public static void PerformMergeVRControllerInit()
		{
			Debug.Log("MergeCom PerformMergeVRControllerInit (stand-in): " + m_devices.Count + " controller(s)");
		}

		public static bool IsControllerConnected()
		{
			return m_devices.Count > 0;
		}

		public static int QueryNumControllersConnected()
		{
			return m_devices.Count;
		}

		/// <summary>
		/// All zero for a controller that is not connected.
		/// </summary>
		public static ControllerData GetControllerData(int index)
		{
			Device device;
			if(m_devices.TryGetValue(index, out device))
			{
				return device.data;
			}
			return new ControllerData();
		}

		public static bool GetButton(int index, string buttonName)
		{
			Device device;
			return m_devices.TryGetValue(index, out device) && device.heldButtons.Contains(buttonName);
		}

		//-------------------------------------------------------
		// Called by the run, in the device's place
		//-------------------------------------------------------

		/// <summary>
		/// The headset's orientation tracker as its Java bridge reports it (x, y, z, w).
		/// </summary>
		public static Quaternion HeadOrientation = Quaternion.identity;

		/// <summary>
		/// Unplugs every controller and sets the headset level again.
		/// </summary>
		public static void Reset()
		{
			m_devices.Clear();
			HeadOrientation = Quaternion.identity;
		}

		/// <summary>
		/// Plugs the headset in: its Java bridge answers the orientation tracker from HeadOrientation.
		/// </summary>
		public static void AttachHeadset()
		{
			AndroidJavaObject.Register("com.jalbevik.MergeVR.MergeVRBridge", "mergeVRGetOrientationTracker",
				args => new float[] { HeadOrientation.x, HeadOrientation.y, HeadOrientation.z, HeadOrientation.w });
		}

		/// <summary>
		/// A connected controller is calibrated, held level, at full battery, with nothing pressed.
		/// </summary>
		public static void Connect(int index)
		{
			Device device = new Device();
			device.data.Calibrated = true;
			device.data.Orientation = Quaternion.identity;
			device.data.BatteryLevel = 100;
			m_devices[index] = device;
			Debug.Log("MergeCom controller " + index + " connected (stand-in)");
		}

		/// <summary>
		/// A controller that is not plugged in has nothing to press or push: the call changes nothing.
		/// </summary>
		public static void SetButton(int index, string buttonName, bool down)
		{
			if(!Plugged(index))
			{
				return;
			}
			if(down)
			{
				m_devices[index].heldButtons.Add(buttonName);
			}
			else
			{
				m_devices[index].heldButtons.Remove(buttonName);
			}
		}

		public static void SetJoystick(int index, float x, float y)
		{
			if(!Plugged(index))
			{
				return;
			}
			m_devices[index].data.JoystickX = x;
			m_devices[index].data.JoystickY = y;
		}

		static bool Plugged(int index)
		{
			if(!m_devices.ContainsKey(index))
			{
				Debug.Log("MergeCom controller " + index + " is not plugged in (stand-in)");
				return false;
			}
			return true;
		}
	}
}
