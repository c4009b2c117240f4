// Stand-in for UnityEngine.QualitySettings (Unity engine)
namespace UnityEngine
{
	public sealed class QualitySettings
	{
		static int s_Level = 3;

		public static int vSyncCount { get; set; } = 1;

		public static int GetQualityLevel() { return s_Level; }

		/// <summary>
		/// applyExpensiveChanges is ignored here.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = index; }
	}
}
