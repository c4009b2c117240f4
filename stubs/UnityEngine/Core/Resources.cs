// Stand-in for UnityEngine.Resources: assets are files under Engine.ResourcesPath (formats in AssetFiles).
using System;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public sealed class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance) { return AssetFiles.Load(Engine.ResourcesPath, path, systemTypeInstance); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object[] FindObjectsOfTypeAll(Type type) { return PlayerLoop.FindObjects(type, true); }

		public static void UnloadAsset(Object assetToUnload) { AssetFiles.Forget(assetToUnload, null, false); }
	}
}
