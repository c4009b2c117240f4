// Stand-in for UnityEngine.Input (Unity engine); the host feeds it through UnityEngine.Hosting.InputFeed
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Input
	{
		internal static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		internal static readonly List<Touch> s_Touches = new List<Touch>();
		internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		internal static Vector3 s_MousePosition;
		internal static string s_InputString = "";

		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		public static Vector3 mousePosition { get { return s_MousePosition; } }
		public static string inputString { get { return s_InputString; } }
		public static bool multiTouchEnabled { get; set; }

		public static int touchCount { get { return s_Touches.Count; } }
		public static Touch[] touches { get { return s_Touches.ToArray(); } }

		public static float GetAxis(string axisName)
		{
			float value;
			// An axis name that is not in the table gives 0 in this stub, unlike Unity, which
			// throws an ArgumentException.
			return s_Axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		/// <summary>
		/// Always empty here, whereas Unity lists the connected joysticks.
		/// </summary>
		public static string[] GetJoystickNames() { return new string[0]; }
	}
}
