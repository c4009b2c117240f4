// Stand-in for UnityEngine.Touch (Unity engine)
namespace UnityEngine
{
	public struct Touch
	{
		int m_FingerId;
		Vector2 m_Position;
		TouchPhase m_Phase;

		internal Touch(int fingerId, Vector2 position, TouchPhase phase) { m_FingerId = fingerId; m_Position = position; m_Phase = phase; }

		public int fingerId { get { return m_FingerId; } }
		public Vector2 position { get { return m_Position; } }
		public TouchPhase phase { get { return m_Phase; } }
	}
}
