// Stand-in for UnityEngine.StackTraceUtility (Unity engine)
namespace UnityEngine
{
	public class StackTraceUtility
	{
		/// <summary>
		/// Returns .NET's own trace text, skipping this frame, not Unity's formatted stack trace.
		/// </summary>
		public static string ExtractStackTrace() { return new System.Diagnostics.StackTrace(1, true).ToString(); }
	}
}
