// Stand-in for UnityEngine.Behaviour: enabled, and the lifecycle state the player loop keeps for its messages.
using UnityEngine.Hosting;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_Enabled = true, m_Awoken, m_Started, m_OnEnableSent;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				PlayerLoop.Refresh(this);
			}
		}
	}
}
