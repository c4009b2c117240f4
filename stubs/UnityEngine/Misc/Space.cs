// Stand-in for UnityEngine.Space (Unity engine)
namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}
}
