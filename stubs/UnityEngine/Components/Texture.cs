// Stand-in for UnityEngine's textures: sizes, settings and a pixel buffer in memory; nothing reaches a GPU.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12 }

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7 }

	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

	public class Texture : Object
	{
		protected int _width, _height;

		protected Texture() { }

		public int width { get { return _width; } }
		public int height { get { return _height; } }
		public int anisoLevel { get; set; } = 1;
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

		/// <summary>
		/// The instance id is returned as the pointer, where Unity returns the graphics API's
		/// native texture handle.
		/// </summary>
		public IntPtr GetNativeTexturePtr() { return new IntPtr(GetInstanceID()); } // a live texture has a handle
	}

	public sealed class Texture2D : Texture
	{
		Color[] _pixels;
		readonly bool _mipmap;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }

		/// <summary>
		/// The linear argument is ignored here, while in Unity it marks the texture as holding
		/// linear rather than sRGB data.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			_width = width;
			_height = height;
			this.format = format;
			_mipmap = mipmap;
		}

		public TextureFormat format { get; private set; }

		public int mipmapCount
		{
			get
			{
				if (!_mipmap) return 1;
				int n = 1;
				for (int s = Math.Max(_width, _height); s > 1; s >>= 1) n++;
				return n;
			}
		}

		// the buffer is made on first use: most textures only ever report their size
		Color[] Pixels { get { return _pixels ?? (_pixels = new Color[_width * _height]); } }

		public Color GetPixel(int x, int y)
		{
			x = Wrap(x, _width); y = Wrap(y, _height);
			return Pixels[y * _width + x];
		}

		int Wrap(int v, int size)
		{
			if (wrapMode == TextureWrapMode.Clamp) return Math.Max(0, Math.Min(size - 1, v));
			v %= size;
			return v < 0 ? v + size : v;
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= _width || y >= _height) return;
			Pixels[y * _width + x] = color;
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			var result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				Array.Copy(Pixels, (y + j) * _width + x, result, j * blockWidth, blockWidth);
			return result;
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
				Array.Copy(colors, j * blockWidth, Pixels, (y + j) * _width + x, blockWidth);
		}

		public Color32[] GetPixels32()
		{
			var result = new Color32[_width * _height];
			Color[] p = Pixels;
			for (int i = 0; i < result.Length; i++) result[i] = p[i];
			return result;
		}

		public void SetPixels32(Color32[] colors)
		{
			Color[] p = Pixels;
			for (int i = 0; i < p.Length; i++) p[i] = colors[i];
		}

		/// <summary>
		/// Apply does nothing here because SetPixel writes straight into the buffer GetPixel reads,
		/// while Unity needs Apply to upload changes to the GPU.
		/// </summary>
		public void Apply() { }
	}

	public sealed class RenderTexture : Texture
	{
		static readonly List<RenderTexture> _pool = new List<RenderTexture>();
		bool _created, _pooled;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			_width = width;
			_height = height;
			this.depth = depth;
			this.format = format;
		}

		public static RenderTexture active { get; set; }

		public new int width { get { return _width; } set { _width = value; } }
		public new int height { get { return _height; } set { _height = value; } }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool useMipMap { get; set; }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default); }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			for (int i = 0; i < _pool.Count; i++)
			{
				RenderTexture rt = _pool[i];
				if (rt == null) { _pool.RemoveAt(i--); continue; }
				if (rt.width != width || rt.height != height || rt.depth != depthBuffer || rt.format != format) continue;
				_pool.RemoveAt(i);
				return rt;
			}
			return new RenderTexture(width, height, depthBuffer, format) { _pooled = true };
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && temp._pooled && !_pool.Contains(temp)) _pool.Add(temp);
		}

		/// <summary>
		/// Create only sets a flag, while Unity allocates the texture on the GPU.
		/// </summary>
		public bool Create() { return _created = true; }
		public bool IsCreated() { return _created; }
		public void Release() { _created = false; }
	}
}
