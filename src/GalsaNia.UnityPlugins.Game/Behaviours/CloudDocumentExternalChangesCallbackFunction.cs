/*
 * Callback type that receives a batch of external cloud document changes at once.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public delegate void CloudDocumentExternalChangesCallbackFunction(CloudDocumentExternalChange[] changes);
}
