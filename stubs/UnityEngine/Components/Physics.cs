// Stand-in for UnityEngine's colliders and Physics queries: shapes are kept, rays are cast against their world bounds.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Colliders are tested against their world bounding box, except mesh colliders, which are
	/// tested triangle by triangle. RaycastAll gathers the hits on enabled, active colliders whose
	/// layer is in the mask, and Raycast keeps the nearest.
	/// </summary>
	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Vector2 textureCoord { get; internal set; }
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
		internal virtual Vector3 LocalSize { get { return Vector3.zero; } }

		// world-space box around the local shape, as Unity reports it
		public Bounds bounds
		{
			get
			{
				Matrix4x4 m = transform.localToWorldMatrix;
				Vector3 c = LocalCenter, h = LocalSize * 0.5f, min = Vector3.zero, max = Vector3.zero;
				for (int i = 0; i < 8; i++)
				{
					Vector3 p = m.MultiplyPoint(c + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
					if (i == 0) { min = max = p; continue; }
					min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
					max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			float t;
			Vector2 uv = Vector2.zero;
			if (!Hit(ray, distance, out t, out uv)) return false;
			Vector3 p = ray.origin + ray.direction * t;
			// The normal is the reversed ray direction, not the surface normal Unity reports.
			hitInfo = new RaycastHit { point = p, distance = t, textureCoord = uv, collider = this, normal = -ray.direction };
			return true;
		}

		internal virtual bool Hit(Ray ray, float maxDistance, out float distance, out Vector2 uv)
		{
			uv = Vector2.zero;
			Bounds b = bounds;
			Vector3 min = b.center - b.size * 0.5f, max = b.center + b.size * 0.5f, o = ray.origin, d = ray.direction;
			float near = 0f, far = maxDistance;
			distance = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-8f)
				{
					if (o[i] < min[i] || o[i] > max[i]) return false;
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				near = Mathf.Max(near, t1);
				far = Mathf.Min(far, t2);
				if (near > far) return false;
			}
			// A ray starting inside the box hits at distance 0, while Unity skips a collider that
			// contains the ray's origin.
			distance = near;
			return true;
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public Vector3 extents { get { return size * 0.5f; } set { size = value * 2f; } }

		internal override Vector3 LocalCenter { get { return center; } }
		internal override Vector3 LocalSize { get { return size; } }
	}

	public sealed class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Vector3 LocalCenter { get { return center; } }
		/// <summary>
		/// Spheres and capsules are tested as the box around them, so rays passing near the box
		/// corners hit here but would miss in Unity.
		/// </summary>
		internal override Vector3 LocalSize { get { return Vector3.one * (2f * radius); } }
	}

	public sealed class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;

		internal override Vector3 LocalCenter { get { return center; } }

		internal override Vector3 LocalSize
		{
			get
			{
				Vector3 s = Vector3.one * (2f * radius);
				s[direction] = Mathf.Max(height, 2f * radius);
				return s;
			}
		}
	}

	public sealed class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }
		public bool smoothSphereCollisions { get; set; }

		internal override Vector3 LocalCenter { get { return sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero; } }
		internal override Vector3 LocalSize { get { return sharedMesh != null ? sharedMesh.bounds.size : Vector3.zero; } }

		internal override bool Hit(Ray ray, float maxDistance, out float distance, out Vector2 uv)
		{
			distance = 0f;
			uv = Vector2.zero;
			return sharedMesh != null && sharedMesh.Raycast(transform.localToWorldMatrix, ray, maxDistance, out distance, out uv);
		}
	}

	public sealed class CharacterController : Collider { }

	public sealed class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			RaycastHit[] hits = RaycastAll(ray, distance, layerMask);
			hitInfo = new RaycastHit();
			if (hits.Length == 0) return false;
			hitInfo = hits[0];
			foreach (RaycastHit h in hits) if (h.distance < hitInfo.distance) hitInfo = h;
			return true;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				RaycastHit hit;
				if (c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out hit, distance))
					hits.Add(hit);
			}
			return hits.ToArray();
		}
	}
}
