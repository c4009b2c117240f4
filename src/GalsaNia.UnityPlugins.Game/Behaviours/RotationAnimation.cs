/*
 * Spins its object every frame by fixed angles about local X, Y and Z.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public class RotationAnimation : MonoBehaviour
	{
		public float rotationSpeedX = 0f;
		public float rotationSpeedY = 0f;
		public float rotationSpeedZ = 0f;

		// Update is called once per frame
		void Update ()
		{
			// Angles are degrees per frame, not per second.
			transform.Rotate(rotationSpeedX, rotationSpeedY, rotationSpeedZ);
		}
	}
}
