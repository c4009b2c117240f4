/*
 * Copies the target's world position each frame, and its rotation when followRotation is set; with
 * no target it does nothing.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public class FollowGameobject : MonoBehaviour
	{
		public Transform	target;
		public bool			followRotation					= false;

		public void Update()
		{
			if (target == null)
				return ;

			transform.position = target.position;

			if (followRotation)
				transform.rotation						= target.rotation;
		}
	}
}
