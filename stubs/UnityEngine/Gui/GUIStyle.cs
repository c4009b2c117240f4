// Stand-in for UnityEngine.GUIStyle (Unity engine)
namespace UnityEngine
{
	public sealed class GUIStyle
	{
		GUIStyleState m_Normal = new GUIStyleState();

		public GUIStyleState normal { get { return m_Normal; } set { m_Normal = value; } }
		public TextAnchor alignment { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
	}
}
