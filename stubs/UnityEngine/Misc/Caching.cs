// Stand-in for UnityEngine.Caching (Unity engine)
namespace UnityEngine
{
	public sealed class Caching
	{
		/// <summary>
		/// Only a stored value, starting at 4 GiB (4,294,967,296 bytes); unlike Unity's engine
		/// setting, it limits no cache.
		/// </summary>
		public static long maximumAvailableDiskSpace { get; set; } = 4L * 1024 * 1024 * 1024;
	}
}
