/*
 * Drives a flicker in which layered Perlin noise over time sets the _Blend of child materials that
 * use the two listed shaders, and the intensity of every light under LightSource.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Scene {
	[AddComponentMenu("GalsaNia/Scene/Bilit")]
	class BilitController : MonoBehaviour
	{
		public float Speed = 1f;
		public float Intensity = 1f;
		public float Socket = 0f;

		public float LightIntensity = 1f;
		public float LightSocket = 0f;

		public GameObject LightSource = null;

		private List<string> ShaderNames = new List<string>{
			"KA/Bilit Cutout Shadows",
			"KA/Bilit Additive Cutout Shadows",
		};

		public void Update() {
			float t = Time.time * Speed;
			float n = 0f; 

			// Three octaves at doubling frequency, each offset by half its weight, keep n roughly
			// within 0..1 and centered near 0.5.
			n += 0.5f * Mathf.PerlinNoise(t, 0f) + 0.25f;
			n += 0.3f * Mathf.PerlinNoise(t*2, 0f) - 0.15f;
			n += 0.2f * Mathf.PerlinNoise(t*4, 0f) - 0.1f;

			float blend = Mathf.Clamp01(Socket + Intensity * n);

			foreach (MeshRenderer renderer in GetComponentsInChildren(typeof(MeshRenderer)).Cast<MeshRenderer>()) {
				// sharedMaterial is edited, so every renderer sharing that material sees the
				// change.
				Material material = renderer.sharedMaterial;
				if (material != null && ShaderNames.Contains(material.shader.name))
					material.SetFloat("_Blend", Mathf.Clamp01(blend));
			}

			if (LightSource != null) {
				foreach (Light light in LightSource.GetComponentsInChildren(typeof(Light)).Cast<Light>())
					light.intensity = LightSocket + LightIntensity * n;
			}
		}
	}
}
