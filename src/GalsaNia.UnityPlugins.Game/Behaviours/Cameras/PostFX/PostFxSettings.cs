/*
 * ScriptableObject asset that holds post-processing parameters as public fields with defaults,
 * grouped by effect. Each group begins with a bool toggle, followed by fields that share a prefix;
 * this class only stores the values.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.PostFX {
	/// <summary>
	/// Container class for all post fx settings.
	/// </summary>
	public class PostFxSettings : ScriptableObject
	{
		/// <summary>
		/// Indicator if post fx are outdated.
		/// </summary>
		public bool UpdateRequired = true;

		/// <summary>
		/// Indicator if lightbeam effect is activated.
		/// </summary>
		public bool SmoothLightbeams = false;

		/// <summary>
		/// Group toggle, followed by the fog fields prefixed GF_ and GFH_.
		/// </summary>
		public bool GlobalFog = true;
		public Color GF_Color = Color.white;
		public float GF_StartDistance = 50.0f;
		public float GF_Falloff = 1.0f;
		public float GF_Density = 0.01f;
		public bool GF_FogHeight = false;
		public float GFH_Scale = 100.0f;
		public float GFH_Height = 0.0f;
		public Color GFH_ColorFloor = Color.black;

		public bool ColorCurves = true;
		/// <summary>
		/// Each default curve has keys (0,0) and (1,1) with tangents of 1, a straight identity line
		/// that maps every input to itself, so all four channels start neutral.
		/// </summary>
		public AnimationCurve CC_luminanceChannel = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		public AnimationCurve CC_redChannel = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		public AnimationCurve CC_greenChannel = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		public AnimationCurve CC_blueChannel = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		public float CC_saturation = 1.0f;
		public float CC_exposure = 1.0f;

		public bool Bloom = true;
		public Color BLM_Filter = new Color( 0.6f, 0.6f, 0.6f, 0.2f );
		public float BLM_KernelSize = 1.0f;
		public float BLM_Intensity = 5.0f;
		public bool BLM_Debug = false;

		public bool AmbientOcclusion = true;
		public int AO_Downsampling = 2;
		public float AO_Radius = 0.4f;
		public float AO_MinZ = 0.01f;
		public float AO_OcclusionIntensity = 1.5f;
		public float AO_OcclusionAttenuation = 1.0f;
		/// <summary>
		/// Null unless set in the asset.
		/// </summary>
		public Texture2D AO_RandomTexture = null;
		public Color AO_Color = Color.black;

		public float DefaultShadowDistance = 0.0f;
	}
}
