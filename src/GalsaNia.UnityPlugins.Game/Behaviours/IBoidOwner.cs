/*
 * Returns a target position for a boid, given its current position.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public interface IBoidOwner
    {
		Vector3 RequestTarget(Vector3 currentPos);
	}
}
