// Stand-in for UnityEngine.GUILayoutOption (Unity engine)
namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}
}
