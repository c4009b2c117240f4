// Host side of the UnityEngine stand-in's Input: what a user does on the device, fed frame by frame
namespace UnityEngine.Hosting
{
	/// <summary>
	/// A fed key is down and held for only one frame and is reported released in the next. Touches
	/// other than TouchDown's turn Ended one frame later and vanish the frame after.
	/// </summary>
	public static class InputFeed
	{
		public static void KeyDown(KeyCode key)
		{
			Input.s_Down.Add(key);
			Input.s_Held.Add(key);
			if (key == KeyCode.Return || key == KeyCode.KeypadEnter)
				Text("\n");
			else if (key == KeyCode.Backspace)
				Text("\b");
		}

		public static void Click(float x, float y)
		{
			Input.s_MousePosition = new Vector3(x, y, 0f);
			KeyDown(KeyCode.Mouse0);
			Touch(x, y);
		}

		public static void Touch(float x, float y)
		{
			int id = 0;
			while (Input.s_Touches.Exists(t => t.fingerId == id))
				id++;
			Input.s_Touches.Add(new UnityEngine.Touch(id, new Vector2(x, y), TouchPhase.Began));
		}

		// a finger held on the screen until lifted: put down, moved (a drag), lifted
		static int s_Held = -1;

		public static void TouchDown(float x, float y)
		{
			Touch(x, y);
			s_Held = Input.s_Touches[Input.s_Touches.Count - 1].fingerId;
		}

		public static void TouchMove(float x, float y)
		{
			int i = Input.s_Touches.FindIndex(t => t.fingerId == s_Held);
			if (i >= 0) Input.s_Touches[i] = new UnityEngine.Touch(s_Held, new Vector2(x, y), TouchPhase.Moved);
		}

		public static void TouchUp()
		{
			int i = Input.s_Touches.FindIndex(t => t.fingerId == s_Held);
			if (i >= 0) Input.s_Touches[i] = new UnityEngine.Touch(s_Held, Input.s_Touches[i].position, TouchPhase.Ended);
			s_Held = -1;
		}

		public static void Axis(string name, float value) { Input.s_Axes[name] = value; }

		public static void Text(string text)
		{
			Input.s_InputString += text;
			if (TouchScreenKeyboard.s_Open != null)
				TouchScreenKeyboard.s_Open.Type(text);
		}

		public static void EndFrame()
		{
			Input.s_Up.Clear();
			Input.s_Up.UnionWith(Input.s_Held);
			Input.s_Held.Clear();
			Input.s_Down.Clear();
			Input.s_Touches.RemoveAll(t => t.phase == TouchPhase.Ended);
			for (int i = 0; i < Input.s_Touches.Count; i++)
				Input.s_Touches[i] = new UnityEngine.Touch(Input.s_Touches[i].fingerId, Input.s_Touches[i].position, Input.s_Touches[i].fingerId == s_Held ? TouchPhase.Stationary : TouchPhase.Ended);
			Input.s_InputString = "";
		}
	}
}
