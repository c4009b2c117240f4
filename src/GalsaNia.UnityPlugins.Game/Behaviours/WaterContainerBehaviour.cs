/*
 * Each frame passes an up direction to the material's _Up property. A water surface turns to face
 * down and sends its parent's up, while other objects send their own up; a surface without a
 * parent does nothing.
 */
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public class WaterContainerBehaviour: MonoBehaviour
	{
		public bool isWaterSurface = false;

		public void Update()
		{
			if (isWaterSurface && transform.parent == null)
				return;

			if (isWaterSurface)
				transform.forward = Vector3.down;
			renderer.material.SetVector("_Up", isWaterSurface ? transform.parent.up : transform.up);
		}
	}
}
