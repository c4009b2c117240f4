/*
 * Debug tool that loads every *.scene asset bundle in the StreamingAssets folder on demand,
 * unloads them again, and jumps to a fixed scene, driven by on-screen buttons or joystick buttons.
 * Loaded bundles go into a static list that all instances share. Separately, static helpers load a
 * bundle through the WWW cache: LoadAssetBundleAsync must run as a coroutine to completion first,
 * then FetchAssetBundle takes the bundle once and disposes the request.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace GalsaNia.UnityPlugins.Game
{
	/// <summary>
	/// Script to load all assetbundles in the StreamingAssets folder
	/// </summary>
	[AddComponentMenu("GalsaNia/Loader")]
	public class AssetBundleLoader : MonoBehaviour
	{
		private static List<AssetBundle> bundles = new List<AssetBundle>();
		
		//Load assetbundles from www URL and cache them
		private static Dictionary<string, WWW> _www = new Dictionary<string, WWW>();


		public void Update()
		{
			if(Input.GetKeyDown(KeyCode.JoystickButton0))
				LoadBundles();
			if(Input.GetKeyDown(KeyCode.JoystickButton1))
				UnloadBundles();
			if(Input.GetKeyDown(KeyCode.Joystick1Button2))
				GoToScene();
		}
		
		public void OnGUI()
		{
			GUILayout.BeginVertical();
			if(GUILayout.Button("Load [A]"))
				LoadBundles();
			
			if(GUILayout.Button("Unload [B]"))
				UnloadBundles();

			if(GUILayout.Button("GoToScene [X]"))
				GoToScene();

			GUILayout.Label(" -- ");
			GUILayout.Label("Loaded Assetbundles: " + bundles.Count);
			GUILayout.Label("Available Scenes: " + Application.levelCount);
			GUILayout.Label("Stream Path: " + Application.streamingAssetsPath);
			GUILayout.EndVertical();
		}
		
		private void LoadBundles()
		{
			var sw = new System.Diagnostics.Stopwatch();
			sw.Start();
			var dirInfo = new DirectoryInfo(Application.streamingAssetsPath);

			var i = 0;
			// Only files directly in the folder are scanned; the counter i counts every matching
			// file, including those that failed to load.
			foreach(var f in dirInfo.GetFiles("*.scene", SearchOption.TopDirectoryOnly))
			{
				var assetBundle = AssetBundle.CreateFromFile(f.FullName);

				if(assetBundle != null) {
					assetBundle.name = f.FullName;
					bundles.Add(assetBundle);
				}

				++i;
			}
			sw.Stop();

			Debug.Log("loaded " + i + " bundles in  " + sw.ElapsedMilliseconds + " ms");
		}
		
		private void UnloadBundles()
		{
			// Unload(true) also destroys objects loaded from each bundle, so anything still using
			// them becomes invalid.
			foreach(var b in bundles)
				b.Unload(true);
			
			bundles.Clear();
		}
		
		private void GoToScene()
		{
			Application.LoadLevel("scenes_a07_hinterdeck");	
		}
		
		private static void DisposeWWW(string path)
		{
			_www[path].Dispose();
			_www.Remove(path);
		}
		
		public static AssetBundle FetchAssetBundle(string path)
		{
			if(!_www.ContainsKey(path))
				Debug.LogError("Could not find WWW for path " + path + ". " +
				               "Please use LoadAssetBundleAsync(path) before using FetchAssetBundle.");
			
			var result = _www[path].assetBundle;
			// The request is disposed and removed here, so a second fetch for the same path finds
			// no entry.
			DisposeWWW(path);
			return result;
		}
		
		/// <summary>
		/// Loads the given file as an asset bundle.
		/// </summary>
		/// <returns>The asset bundle state.</returns>
		/// <param name="path">File path.</param>
		public static IEnumerator LoadAssetBundleAsync(string path)
		{
			// The assembly build number is the cache version, so a bundle cached under a different
			// build number is downloaded again.
			_www[path] = WWW.LoadFromCacheOrDownload(path, Assembly.GetExecutingAssembly().GetName().Version.Build);
			yield return _www[path];
			
			if(!String.IsNullOrEmpty(_www[path].error))
				Debug.Log(_www[path].error);
		}
	}
}
