/*
 * Pollable handle for an asynchronous cloud document operation: check Finished, then read Result.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public interface ICloudDocumentOperation
	{
		bool Finished { get; }
		object Result { get; }
	}
}
