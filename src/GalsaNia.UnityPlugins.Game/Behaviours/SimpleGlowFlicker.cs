/*
 * Each frame sets the alpha of the renderer's _ColorA to Perlin noise scaled into the min–max
 * range, seeded by the object's x+z so objects at different positions flicker differently.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours {
	[RequireComponent(typeof(Renderer))]
	public class SimpleGlowFlicker: MonoBehaviour {

		public float minIntensity = 0.9f; 
		public float maxIntensity = 1.1f;
		public float flickerSpeed = 1f;

		public void Update() {
			var origColor = renderer.material.GetColor("_ColorA");
			var intensity = Mathf.PerlinNoise(transform.position.x + transform.position.z, Time.time*flickerSpeed)*(maxIntensity - minIntensity) + minIntensity;
			renderer.material.SetColor("_ColorA", new Color(origColor.r, origColor.g, origColor.b, intensity));
		}
	}
}
