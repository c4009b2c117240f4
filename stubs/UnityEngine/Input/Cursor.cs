// Stand-in for UnityEngine.Cursor (Unity engine); nothing is drawn
namespace UnityEngine
{
	public class Cursor
	{
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
		}
	}
}
