// Stand-in for UnityEngine.TextAsset: the bytes of a text file under Resources or in an asset bundle.
using UnityEngine.Hosting;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] m_Bytes;

		public string text { get { return AssetFiles.Decode(m_Bytes); } }
		public byte[] bytes { get { return m_Bytes; } }

		public override string ToString() { return text; }
	}
}
