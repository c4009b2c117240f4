/*
 * Episode availability states with explicit, non-consecutive values; Unknown is 100.
 */
namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
	public enum EpisodeStatus
	{
		Installed = 0,
		Installing = 10,
		Downloadable = 20,
		Unavailable = 30,
        Unknown = 100
	}
}
