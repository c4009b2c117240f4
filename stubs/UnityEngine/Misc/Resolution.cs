// Stand-in for UnityEngine.Resolution (Unity engine)
namespace UnityEngine
{
	public struct Resolution
	{
		int m_Width;
		int m_Height;
		int m_RefreshRate;

		public int width { get { return m_Width; } set { m_Width = value; } }
		public int height { get { return m_Height; } set { m_Height = value; } }
		public int refreshRate { get { return m_RefreshRate; } set { m_RefreshRate = value; } }

		public override string ToString() { return string.Format("{0} x {1} @ {2}Hz", m_Width, m_Height, m_RefreshRate); }
	}
}
