// Stand-in for the Unity engine (not the engine): Input. A host sets which keys, buttons, axes and
// touches are held; the frame loop turns that into the Down/Up edges that Unity reports.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public class Compass
    {
        public bool enabled { get; set; }
        public float magneticHeading { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        /// <summary>The phone's orientation as its motion sensors report it; a host sets it.</summary>
        public Quaternion attitude { get; set; } = Quaternion.identity;
    }

    public static class Input
    {
        static readonly HashSet<string> s_held = new HashSet<string>(), s_prev = new HashSet<string>(), s_now = new HashSet<string>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static List<Touch> s_touches = new List<Touch>();

        // ----- host side -----
        public static void SetKey(KeyCode key, bool held) { Set("key:" + key, held); }
        public static void SetButton(string name, bool held) { Set("button:" + name, held); }
        public static void SetAxis(string name, float value) { s_axes[name] = value; }
        public static void SetTouches(params Touch[] touches) { s_touches = touches.ToList(); }
        public static string[] JoystickNames = new string[0];
        static void Set(string id, bool held) { if (held) s_held.Add(id); else s_held.Remove(id); }

        internal static void BeginFrame()
        {
            s_prev.Clear(); s_prev.UnionWith(s_now);
            s_now.Clear(); s_now.UnionWith(s_held);
        }
        internal static void Reset()
        {
            s_held.Clear(); s_axes.Clear(); s_touches.Clear(); s_prev.Clear(); s_now.Clear(); JoystickNames = new string[0];
            deviceOrientation = DeviceOrientation.Unknown; acceleration = Vector3.zero;
            compass = new Compass(); gyro = new Gyroscope();
            SystemInfo.supportsLocationService = SystemInfo.supportsGyroscope = false;
        }

        // ----- game side -----
        static bool Held(string id) { return s_now.Contains(id); }
        static bool Down(string id) { return s_now.Contains(id) && !s_prev.Contains(id); }
        static bool Up(string id) { return !s_now.Contains(id) && s_prev.Contains(id); }

        public static bool GetKey(KeyCode key) { return Held("key:" + key); }
        public static bool GetKeyDown(KeyCode key) { return Down("key:" + key); }
        /// <summary>
        /// The name is parsed as a KeyCode member name with case ignored, so "space" or "a" works.
        /// Unity's own key names, such as "up" or "left shift", make Enum.Parse throw here, while
        /// Unity accepts them.
        /// </summary>
        public static bool GetKeyDown(string name) { return GetKeyDown((KeyCode)Enum.Parse(typeof(KeyCode), name, true)); }
        /// <summary>
        /// A button name the host never set reads as not held, unlike Unity, which throws for a
        /// button not set up in its input settings.
        /// </summary>
        public static bool GetButton(string name) { return Held("button:" + name); }
        public static bool GetButtonDown(string name) { return Down("button:" + name); }
        public static bool GetButtonUp(string name) { return Up("button:" + name); }
        /// <summary>
        /// An axis the host never set reads 0, unlike Unity, which throws for an axis not set up in
        /// its input settings. This stub also does no smoothing, so GetAxisRaw returns the same
        /// value as GetAxis.
        /// </summary>
        public static float GetAxis(string name) { float v; return s_axes.TryGetValue(name, out v) ? v : 0f; }
        public static float GetAxisRaw(string name) { return GetAxis(name); }
        public static string[] GetJoystickNames() { return JoystickNames; }

        public static int touchCount { get { return s_touches.Count; } }
        public static Touch GetTouch(int index) { return s_touches[index]; }
        public static Touch[] touches { get { return s_touches.ToArray(); } }
        public static DeviceOrientation deviceOrientation { get; set; }
        public static Vector3 acceleration { get; set; }
        public static Compass compass { get; private set; } = new Compass();
        public static Gyroscope gyro { get; private set; } = new Gyroscope();
    }
}
