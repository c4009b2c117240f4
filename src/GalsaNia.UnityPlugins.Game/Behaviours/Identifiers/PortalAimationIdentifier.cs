/*
 * Attaches two editable animation names, from and to, to a game object.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours.Identifiers
{
	public class PortalAimationIdentifier : UnityEngine.MonoBehaviour
	{
		public string FromAnimation;
		public string ToAnimation;
	}
}
