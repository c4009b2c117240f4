// Stand-in for UnityEngine's Light, Projector, TextMesh and RenderSettings: values are kept, nothing is lit or drawn.
namespace UnityEngine
{
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

	public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

	public sealed class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public LightShadows shadows { get; set; }
	}

	public sealed class Projector : Behaviour
	{
		public float farClipPlane { get; set; } = 100f;
		public int ignoreLayers { get; set; }
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; }
		public FontStyle fontStyle { get; set; }
	}

	public sealed class RenderSettings : Object
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static bool fog { get; set; }
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogDensity { get; set; } = 0.01f;
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
	}
}
