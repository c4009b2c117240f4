// Stand-in for UnityEngine.Material and UnityEngine.Shader: named property bags, nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Material stores set values in per-type dictionaries keyed by property name, and a copy
	/// constructor copies them; no shader ever reads them.
	/// </summary>
	public class Material : Object
	{
		readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
		readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();
		readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> _scales = new Dictionary<string, Vector2>();

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			Copy(source._floats, _floats); Copy(source._colors, _colors); Copy(source._vectors, _vectors);
			Copy(source._textures, _textures); Copy(source._offsets, _offsets); Copy(source._scales, _scales);
		}

		public Shader shader { get; set; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		static void Copy<T>(Dictionary<string, T> from, Dictionary<string, T> to)
		{
			foreach (var kv in from) to[kv.Key] = kv.Value;
		}

		public void SetFloat(string propertyName, float value) { _floats[propertyName] = value; }
		public void SetColor(string propertyName, Color color) { _colors[propertyName] = color; }
		public Color GetColor(string propertyName) { Color c; return _colors.TryGetValue(propertyName, out c) ? c : Color.white; }
		public void SetVector(string propertyName, Vector4 vector) { _vectors[propertyName] = vector; }
		public void SetTexture(string propertyName, Texture texture) { _textures[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { Texture t; return _textures.TryGetValue(propertyName, out t) ? t : null; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { _offsets[propertyName] = offset; }
		public Vector2 GetTextureOffset(string propertyName) { Vector2 v; return _offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero; }
		public void SetTextureScale(string propertyName, Vector2 scale) { _scales[propertyName] = scale; }
		public Vector2 GetTextureScale(string propertyName) { Vector2 v; return _scales.TryGetValue(propertyName, out v) ? v : Vector2.one; }

		/// <summary>
		/// This always reports success and binds nothing, while Unity returns false for a pass the
		/// shader lacks.
		/// </summary>
		public bool SetPass(int pass) { return true; }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, object> _globals = new Dictionary<string, object>();

		public static int globalMaximumLOD { get; set; } = int.MaxValue;
		public bool isSupported { get { return true; } }

		// no shader assets exist here: every name finds one shader object, kept per name
		public static Shader Find(string name)
		{
			Shader s;
			// Unity's Shader.Find returns null for an unknown name; here no name fails.
			if (!_shaders.TryGetValue(name, out s) || s == null) _shaders[name] = s = new Shader { name = name };
			return s;
		}

		public static void SetGlobalFloat(string propertyName, float value) { _globals[propertyName] = value; }
		public static void SetGlobalVector(string propertyName, Vector4 vec) { _globals[propertyName] = vec; }
	}
}
