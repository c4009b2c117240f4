// Stand-in for UnityEngine.Event (Unity engine): the key event of the current frame, from Input
namespace UnityEngine
{
	public sealed class Event
	{
		public KeyCode keyCode { get; private set; }

		public static Event current
		{
			get
			{
				Event e = new Event();
				foreach (KeyCode key in Input.s_Down)
					if (key < KeyCode.Mouse0)
						e.keyCode = key;
				return e;
			}
		}
	}
}
