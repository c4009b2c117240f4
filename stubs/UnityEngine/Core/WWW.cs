// Stand-in for UnityEngine.WWW (local files only): the file is read at once; a folder is an asset bundle.
using System;
using System.IO;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		readonly string m_Path;
		readonly byte[] m_Bytes;
		readonly string m_Error;
		AssetBundle m_AssetBundle;

		public WWW(string url)
		{
			this.url = url;
			m_Path = url.StartsWith("file://") ? url.Substring(7) : url;
			if (File.Exists(m_Path)) m_Bytes = File.ReadAllBytes(m_Path);
			else if (!Directory.Exists(m_Path)) m_Error = "Couldn't open file " + m_Path;
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

		public string url { get; private set; }
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public string error { get { return m_Error; } }
		public byte[] bytes { get { return m_Bytes ?? new byte[0]; } }
		public string text { get { return m_Bytes == null ? "" : AssetFiles.Decode(m_Bytes); } }
		public AssetBundle assetBundle { get { return m_AssetBundle ?? (m_AssetBundle = AssetBundle.CreateFromFile(m_Path)); } }

		public void Dispose() { }
	}
}
