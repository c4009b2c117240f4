// Stand-in for UnityEngine.Camera (bookkeeping and a simple projection; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Camera derives its screen rect, projection and point mapping from its own fields and
	/// transform, and draws nothing.
	/// </summary>
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	[System.Flags]
	public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }

	public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

	public sealed class Camera : Behaviour
	{
		Matrix4x4? _projection, _worldToCamera;

		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public int cullingMask { get; set; } = -1;
		public float depth { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public static Camera main
		{
			get
			{
				foreach (Camera c in Object.FindObjectsOfType<Camera>())
					if (c.IsLive && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		public static Camera[] allCameras
		{
			get
			{
				var list = new List<Camera>();
				foreach (Camera c in Object.FindObjectsOfType<Camera>())
					if (c.IsLive) list.Add(c);
				list.Sort((a, b) => a.depth.CompareTo(b.depth));
				return list.ToArray();
			}
		}

		bool IsLive { get { return enabled && gameObject.activeInHierarchy; } }

		float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		public Rect pixelRect
		{
			get { return new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight); }
		}

		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		float aspect { get { Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; } }

		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				if (_worldToCamera.HasValue) return _worldToCamera.Value;
				return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix;
			}
			set { _worldToCamera = value; }
		}

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (_projection.HasValue) return _projection.Value;
				Matrix4x4 m = new Matrix4x4();
				float n = nearClipPlane, f = farClipPlane;
				if (orthographic)
				{
					m.m00 = 1f / (orthographicSize * aspect);
					m.m11 = 1f / orthographicSize;
					m.m22 = -2f / (f - n);
					m.m23 = -(f + n) / (f - n);
					m.m33 = 1f;
				}
				else
				{
					float t = 1f / (float)System.Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
					m.m00 = t / aspect;
					m.m11 = t;
					m.m22 = -(f + n) / (f - n);
					m.m23 = -2f * f * n / (f - n);
					m.m32 = -1f;
				}
				return m;
			}
			set { _projection = value; }
		}

		// half extents of the view at distance 1 (perspective) or absolute (orthographic)
		Vector2 ViewExtents
		{
			get
			{
				float h = orthographic ? orthographicSize : (float)System.Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
				return new Vector2(h * aspect, h);
			}
		}

		/// <summary>
		/// This maps the point from the transform and view extents, not from projectionMatrix, so a
		/// projection set by hand changes nothing here, while in Unity it does.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 v = position - t.position;
			float x = Vector3.Dot(v, t.right), y = Vector3.Dot(v, t.up), z = Vector3.Dot(v, t.forward);
			Vector2 e = ViewExtents;
			float d = orthographic ? 1f : z;
			Rect r = pixelRect;
			return new Vector3(r.x + (x / (e.x * d) + 1f) * 0.5f * r.width, r.y + (y / (e.y * d) + 1f) * 0.5f * r.height, z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Transform t = transform;
			Rect r = pixelRect;
			Vector2 e = ViewExtents;
			float d = orthographic ? 1f : position.z;
			float x = ((position.x - r.x) / r.width * 2f - 1f) * e.x * d;
			float y = ((position.y - r.y) / r.height * 2f - 1f) * e.y * d;
			return t.position + t.right * x + t.up * y + t.forward * position.z;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			if (orthographic) return new Ray(origin, transform.forward);
			Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
			return new Ray(origin, (far - origin).normalized);
		}

		/// <summary>
		/// Render draws nothing and SetReplacementShader ignores its arguments, while Unity renders
		/// the view with the replacement shader.
		/// </summary>
		public void Render() { }

		public void SetReplacementShader(Shader shader, string replacementTag) { }
	}
}
