/*
 * Base for character behaviours, holding the scene character they belong to; the reference is
 * dropped on destroy.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.SceneObjects;


namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public class CharacterBehaviour : MonoBehaviour 
	{
		private SceneCharacter _owner = null;
		public SceneCharacter Owner
		{
			set { _owner = value; }
			get { return _owner; }
		}

		void OnDestroy()
		{
			_owner = null;
		}
	}
}
