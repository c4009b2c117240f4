// Stand-in for UnityEngine.WWW (local files only): the file is read at once; a folder is an asset bundle.
using System;
using System.IO;
using System.IO.Compression;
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
			m_Path = url.StartsWith("jar:file://") ? JarPath(url.Substring(11)) : url.StartsWith("file://") ? url.Substring(7) : url;
			// The file is read at once, so isDone is always true. A web URL is taken as a local
			// path and sets error, where Unity downloads it over later frames.
			if (File.Exists(m_Path)) m_Bytes = File.ReadAllBytes(m_Path);
			else if (!Directory.Exists(m_Path)) m_Error = "Couldn't open file " + m_Path;
		}

		// Unity's Android form <obb>!/assets/<path>: a folder <obb> holds the assets' content; a zip's entry assets/<path> is taken out to a file
		static string JarPath(string jar)
		{
			int bang = jar.IndexOf("!/assets");
			if (bang < 0) return jar;
			string obb = jar.Substring(0, bang), path = jar.Substring(bang + 8).TrimStart('/');
			if (!File.Exists(obb)) return Path.Combine(obb, path);
			using (ZipArchive zip = new ZipArchive(File.OpenRead(obb)))
			{
				ZipArchiveEntry entry = zip.GetEntry("assets/" + path);
				if (entry == null) return jar;
				string file = Path.Combine(Path.Combine(Path.GetTempPath(), "UnityEngineObb"), ((uint)Path.GetFullPath(obb).GetHashCode()).ToString("x8") + "/" + path);
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				using (Stream input = entry.Open())
				using (FileStream output = File.Create(file))
					input.CopyTo(output);
				return file;
			}
		}

		/// <summary>
		/// The version is ignored, and nothing is cached.
		/// </summary>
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
