// Stand-in for UnityEngine.GUIStyleState (Unity engine)
namespace UnityEngine
{
	public sealed class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; }
	}
}
