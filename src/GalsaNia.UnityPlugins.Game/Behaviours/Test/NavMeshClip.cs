using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Test
{
    /// <summary>
    /// Projects the Transform's position onto nearest NavMesh surface.
    /// Behaves like an 'anchor' and sticks Transform to surface. 
    /// </summary>
	public class NavMeshClip : MonoBehaviour 
	{
        
        /// <summary>
        /// Constrains the associated Transform onto nearest NavMesh surface.
        /// </summary>
        /// 
        /// Makes the game object appear to stay on the ground.
        /// 
        /// Samples the underlying navigational mesh within 100 world units around the position
        /// and projects the game object onto the y position of the hit.
        /// 
		void LateUpdate () 
		{
		    NavMeshHit navHit;

			// If no NavMesh point lies within 100 units, the position is left unchanged for this
			// frame.
			if (NavMesh.SamplePosition (transform.position, out navHit, 100.0f, NavMesh.AllAreas))
			{
			    // Only the height snaps to the hit. x and z keep their values even when the hit
			    // lies to the side.
			    transform.position = new Vector3(transform.position.x, navHit.position.y, transform.position.z);
			}
		}
	}
}
