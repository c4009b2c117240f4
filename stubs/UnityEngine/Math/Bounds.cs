// Stand-in for UnityEngine.Bounds (Unity engine)
using System.Globalization;

namespace UnityEngine
{
	public struct Bounds
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }

		public bool Contains(Vector3 point)
		{
			Vector3 d = point - m_Center;
			return System.Math.Abs(d.x) <= m_Extents.x && System.Math.Abs(d.y) <= m_Extents.y && System.Math.Abs(d.z) <= m_Extents.z;
		}

		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", m_Center, m_Extents); }
	}
}
