// Stand-in for UnityEngine.AssetBundle (Unity 4 API): a bundle is a zip file (or a folder) of files named as under Resources.
using System;
using System.IO;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		string m_Folder;

		public static AssetBundle CreateFromFile(string path)
		{
			string folder = Directory.Exists(path) ? path : File.Exists(path) ? AssetFiles.Unzip(path) : null;
			return folder == null ? null : new AssetBundle { m_Folder = Path.GetFullPath(folder) };
		}

		public Object mainAsset { get { return Load("main"); } }

		public bool Contains(string name) { return AssetFiles.Find(m_Folder, name).Length > 0; }

		public Object Load(string name) { return Load(name, typeof(Object)); }

		public Object Load(string name, Type type) { return AssetFiles.Load(m_Folder, name, type); }

		/// <summary>
		/// Loads at once and returns a request that is already done, while in Unity the load runs
		/// over later frames.
		/// </summary>
		public AssetBundleRequest LoadAsync(string name, Type type)
		{
			return new AssetBundleRequest { m_Asset = Load(name, type), m_IsDone = true, m_Progress = 1f };
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			AssetFiles.Forget(null, m_Folder, unloadAllLoadedObjects);
			PlayerLoop.DestroyNow(this);
		}
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset { get { return m_Asset; } }
	}
}
