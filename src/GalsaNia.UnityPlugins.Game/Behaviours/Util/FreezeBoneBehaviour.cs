using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Util
{
    /*
     * Apply this script to any two bones in a hierarchy to freeze the relative position between them.
     */
    public class FreezeBoneBehaviour : MonoBehaviour
    {
		private Vector3 freezePosition;

		private void Awake ()
		{
			//Save off the current relative position of this bone with respect to its parent. 
			freezePosition = transform.localPosition;
		}

		/// <summary>
		/// LateUpdate runs after animation is applied, so the animated position is overwritten
		/// every frame.
		/// </summary>
		private void LateUpdate ()
		{
			//enduring parenting, reset to the origional relative position by overriding the position set in the animation. 
			transform.localPosition = freezePosition;
		}
    }
}
