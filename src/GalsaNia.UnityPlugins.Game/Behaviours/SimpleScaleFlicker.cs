/*
 * Scales the object uniformly each frame by Perlin noise over time, offset by its x + z position.
 * With the defaults, a noise value of 0.5 gives 0.8 + 0.5 × 0.8 = 1.2.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public class SimpleScaleFlicker : MonoBehaviour 
	{
		public float minScale = .8f;
		public float maxScale = 1.6f;
		public float flickerSpeed = 1f;

		public void Update()
		{
			float ns = Mathf.PerlinNoise(transform.position.x + transform.position.z, Time.time * flickerSpeed) * (maxScale - minScale) + minScale;
			transform.localScale = new Vector3 (ns, ns, ns);
		}
	}
}
