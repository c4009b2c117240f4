/*
 * Kinds of change that an external cloud document change can report.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public enum CloudDocumentChangeType
	{
		Added,
		Changed,
		Removed
	}
}
