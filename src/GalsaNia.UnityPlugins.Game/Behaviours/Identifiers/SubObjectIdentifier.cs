/*
 * Holds an identifier string and a default-enabled flag on a GameObject, with no behaviour of its
 * own.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Identifiers
{
	public class SubObjectIdentifier : MonoBehaviour
	{
		public string identifier;
		public bool defaultEnabled;
	}
}
