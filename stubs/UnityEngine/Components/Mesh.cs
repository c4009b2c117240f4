// Stand-in for UnityEngine.Mesh: the arrays are kept, bounds are computed from the vertices.
namespace UnityEngine
{
	/// <summary>
	/// Mesh keeps copies of the vertex and triangle arrays, and its bounds are recalculated when
	/// triangles are set or on request.
	/// </summary>
	public sealed class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		int[] _triangles = new int[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])_vertices.Clone(); }
			set { _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}

		public int[] triangles
		{
			get { return (int[])_triangles.Clone(); }
			set { _triangles = value != null ? (int[])value.Clone() : new int[0]; RecalculateBounds(); }
		}

		/// <summary>
		/// These give back the stored array itself, while Unity returns a copy.
		/// </summary>
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Bounds bounds { get; set; }
		public int vertexCount { get { return _vertices.Length; } }
		public int subMeshCount { get { return 1; } }
		public bool isReadable { get { return true; } }

		/// <summary>
		/// The submesh index is ignored and the whole triangle list is returned, since subMeshCount
		/// is fixed at 1.
		/// </summary>
		public int[] GetIndices(int submesh) { return triangles; }

		public void Clear()
		{
			_vertices = new Vector3[0];
			_triangles = new int[0];
			normals = new Vector3[0];
			uv = new Vector2[0];
			colors = new Color[0];
			bounds = new Bounds(Vector3.zero, Vector3.zero);
		}

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Vector3 min = _vertices[0], max = _vertices[0];
			foreach (Vector3 v in _vertices)
			{
				min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
				max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		internal void CopyFrom(Mesh source)
		{
			_vertices = source._vertices;
			_triangles = source._triangles;
			normals = source.normals;
			uv = source.uv;
			colors = source.colors;
			bounds = source.bounds;
		}

		internal Mesh Copy()
		{
			var m = new Mesh { name = name };
			m.CopyFrom(this);
			return m;
		}

		// world-space ray against the triangles under the given matrix; uv of the nearest hit
		internal bool Raycast(Matrix4x4 toWorld, Ray ray, float maxDistance, out float distance, out Vector2 uvHit)
		{
			distance = maxDistance;
			uvHit = Vector2.zero;
			bool hit = false;
			Vector3 o = ray.origin, d = ray.direction;
			for (int i = 0; i + 2 < _triangles.Length; i += 3)
			{
				Vector3 a = toWorld.MultiplyPoint(_vertices[_triangles[i]]);
				Vector3 e1 = toWorld.MultiplyPoint(_vertices[_triangles[i + 1]]) - a;
				Vector3 e2 = toWorld.MultiplyPoint(_vertices[_triangles[i + 2]]) - a;
				Vector3 p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				if (Mathf.Abs(det) < 1e-8f) continue;
				Vector3 s = o - a;
				float u = Vector3.Dot(s, p) / det;
				if (u < 0f || u > 1f) continue;
				Vector3 q = Vector3.Cross(s, e1);
				float v = Vector3.Dot(d, q) / det;
				if (v < 0f || u + v > 1f) continue;
				float t = Vector3.Dot(e2, q) / det;
				if (t < 0f || t > distance) continue;
				distance = t;
				hit = true;
				if (uv.Length == _vertices.Length)
					uvHit = uv[_triangles[i]] * (1f - u - v) + uv[_triangles[i + 1]] * u + uv[_triangles[i + 2]] * v;
			}
			return hit;
		}
	}
}
