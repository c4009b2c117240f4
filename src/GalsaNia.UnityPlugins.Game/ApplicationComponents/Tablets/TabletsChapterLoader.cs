/*
 * Loads each top-level ".data" file in a folder as an asset bundle through Unity's WWW cache, and
 * reports progress while it does. LoadBundles is a coroutine that spreads this work over frames.
 * It sets IsInstalling and the file counters before its loop and counts up cachedFiles once per
 * processed file. It resets them when the loop completes. GetCachingProgress reads those counters,
 * so it is only meaningful while LoadBundles is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using System.IO;
using System.Diagnostics;
using UnityEngine;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Assets.Pools;
using System.Reflection;
using Debug = UnityEngine.Debug;


namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Tablets
{
	public class TabletsChapterLoader : ChapterLoader
	{
        public bool IsInstalling { get; set; }
        protected int numFiles = 0;
        protected int cachedFiles = 0; 

		#region Constructor
		public TabletsChapterLoader(AbstractGameApplication application)
			: base(application)
		{
		}
		#endregion

		protected override IEnumerator LoadBundles(string path, List<AssetBundle> target) {

			if(!Directory.Exists(path))
				yield break;

			Stopwatch swatch = new Stopwatch();
			swatch.Start();
			
			var folder = new DirectoryInfo(path);

			var files = folder.GetFiles("*.data", SearchOption.TopDirectoryOnly);

			numFiles = files.Length;
			cachedFiles = 0;

			IsInstalling = true;

			foreach (var file in files)
			{
				if(!Application.ResourceManager.CanLoad())
				{
					yield break;
				}
				// Yields one frame once this frame's loading time passes FrameLoadDuration, then
				// restarts the stopwatch for the next frame.
				if(swatch.ElapsedMilliseconds > Application.FrameLoadDuration)
				{
					yield return null;				
					swatch.Reset();				
					swatch.Start();
				}

				// The cache version is the executing assembly's build number, so a build with a
				// different number does not reuse bundles cached under the previous one.
				var request = WWW.LoadFromCacheOrDownload("file://" + file.FullName, Assembly.GetExecutingAssembly().GetName().Version.Build);
				yield return request;
				
				var bundle = request.assetBundle;
				
				if(bundle != null)
				{
					bundle.name = file.FullName;
					target.Add(bundle);
				}

				request.Dispose();

                cachedFiles++;
				Debug.LogWarning("cached files: " + cachedFiles);
			}

            IsInstalling = false;
            numFiles = 0;
            cachedFiles = 0;
		}

        public int GetCachingProgress()
        {
            // Returns 1 when no file count is set, for example before or after a load.
            if (numFiles == 0) return 1;
            // Percentage of files processed, e.g. 1 of 3 gives 33.33, rounded to 33.
            return Mathf.RoundToInt((cachedFiles*100.0f)/ numFiles);
        }
	}
}
