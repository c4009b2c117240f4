// Stand-in for UnityEngine.Time: the clocks the stand-in's player loop advances.
namespace UnityEngine
{
	public sealed class Time
	{
		/// <summary>
		/// Unity lets scripts set this value, but here it stays fixed.
		/// </summary>
		internal const float maximumDeltaTime = 1f / 3f;
		internal static float s_LevelLoadTime;

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }
	}
}
