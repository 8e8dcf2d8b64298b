using UnityEngine;

namespace Merge
{
	/// <summary>
	/// One headset controller, read from MergeCom at most once per frame, on first use in that frame.
	/// Index -1 is the placeholder: it never reads MergeCom, so it answers no button and zero axes.
	/// </summary>
	public class MergeController
	{
		/// <summary>
		/// The controller's buttons. Names are matched case-insensitively, as callers ask for both
		/// "circle" and "Circle", "square" and "Square".
		/// </summary>
		static readonly string[] ButtonNames = { "trigger1", "trigger2", "circle", "square", "up", "down", "z", "home" };

		int m_index;
		MergeButton[] m_buttons = new MergeButton[ButtonNames.Length];
		ControllerData m_data;
		int m_lastReadFrame = -1;

		public MergeController(int index)
		{
			m_index = index;
		}

		/// <summary>
		/// Motion, battery and orientation as last read from the device.
		/// </summary>
		public ControllerData cData
		{
			get
			{
				ReadState();
				return m_data;
			}
		}

		public float controllerJoystickX
		{
			get
			{
				ReadState();
				return m_data.JoystickX;
			}
		}

		public float controllerJoystickY
		{
			get
			{
				ReadState();
				return m_data.JoystickY;
			}
		}

		public bool calibrated
		{
			get
			{
				ReadState();
				return m_data.Calibrated;
			}
		}

		public bool GetButton(string buttonName)
		{
			int i = FindButton(buttonName);
			return i >= 0 && m_buttons[i].KeyDown;
		}

		public bool GetButtonDown(string buttonName)
		{
			int i = FindButton(buttonName);
			return i >= 0 && m_buttons[i].OnKeyDown;
		}

		public bool GetButtonUp(string buttonName)
		{
			int i = FindButton(buttonName);
			return i >= 0 && m_buttons[i].OnKeyUp;
		}

		/// <summary>
		/// "Horizontal" and "Vertical" are the joystick's x and y; any other name reads zero.
		/// </summary>
		public float GetAxis(string axisName)
		{
			switch(axisName.ToLower())
			{
			case "horizontal":
				return controllerJoystickX;
			case "vertical":
				return controllerJoystickY;
			default:
				return 0f;
			}
		}

		/// <summary>
		/// Turns the object to the controller's orientation, taken relative to the given transform.
		/// </summary>
		public void MatchControllerOrientation(GameObject target, Transform relativeTo)
		{
			target.transform.rotation = relativeTo.rotation * cData.Orientation;
		}

		/// <summary>
		/// Returns the button's slot, or -1 for a name the controller does not have.
		/// </summary>
		int FindButton(string buttonName)
		{
			ReadState();
			return System.Array.IndexOf(ButtonNames, buttonName.ToLower());
		}

		/// <summary>
		/// Each button is set once per frame, as MergeButton's edge rules need.
		/// </summary>
		void ReadState()
		{
			if(m_index < 0 || m_lastReadFrame == Time.frameCount)
			{
				return;
			}

			m_lastReadFrame = Time.frameCount;
			m_data = MergeCom.GetControllerData(m_index);

			for(int i = 0; i < ButtonNames.Length; ++i)
			{
				m_buttons[i].key = MergeCom.GetButton(m_index, ButtonNames[i]);
			}
		}
	}
}
