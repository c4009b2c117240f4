// Stand-in for UnityEngine.GUI (Unity engine); immediate-mode GUI keeps its state, nothing is drawn
namespace UnityEngine
{
	public class GUI
	{
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;

		public static void Label(Rect position, string text) { }
		public static bool Button(Rect position, string text) { return false; }
		public static string TextField(Rect position, string text) { return text; }
		public static void SetNextControlName(string name) { }
		public static void FocusControl(string name) { }
	}
}
