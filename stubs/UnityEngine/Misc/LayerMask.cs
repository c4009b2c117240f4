// Stand-in for UnityEngine.LayerMask (Unity engine); the layer names are Unity's built-ins and the project's own
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] s_LayerNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "", "Gui", "Asset Picking", "Movement Picking", "Groundtype" };

		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

		/// <summary>
		/// Names come from the fixed list above, not from the project's layer settings as in Unity.
		/// </summary>
		public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_LayerNames, layerName); }
	}
}
