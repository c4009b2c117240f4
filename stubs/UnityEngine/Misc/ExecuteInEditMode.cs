// Stand-in for UnityEngine.ExecuteInEditMode (Unity engine)
namespace UnityEngine
{
	public sealed class ExecuteInEditMode : System.Attribute
	{
	}
}
