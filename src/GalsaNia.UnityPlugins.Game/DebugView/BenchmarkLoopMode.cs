/*
 * Debug mode that lists every episode's chapters. Picking one starts that chapter at its first
 * scene and then cycles through its scenes until stopped. For each scene it waits 3 seconds and
 * plays one random spoken line for each character present. It then waits for those lines to
 * finish, waits 10 seconds and changes to the next scene, wrapping around. While idle, Update and
 * PrintContent show the option menu. While running, they show a STOP button and a scene log. STOP
 * clears _active, which the loop checks before changing scenes and before each new pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	public class BenchmarkLoopMode : DebugMode
	{
		#region Public properties
		public override string Name
		{
			get { return "Benchmark Loop"; }
		}

		public override string Description
		{
			get
			{
				// Shows the stopwatch as hh:mm:ss:fff, followed by Unity's time counters.
				TimeSpan ts = _duration.Elapsed;
				return ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00") + ":" +
					   ts.Seconds.ToString("00") + ":" + ts.Milliseconds.ToString("000") + "\nTime: " + Time.time + "\nTimeSinceLevelLoad:"+Time.timeSinceLevelLoad;
			}
		}
		#endregion
		
		#region Private fields
		private OptionsCollection _options;
		#endregion
		
		#region Private fields
		private Stopwatch _duration = new Stopwatch();
		private bool _active = false;
		private string _infoString = "";
	    /// <summary>
	    /// Number of speeches started and not yet completed; OnSpeechComplete counts it down.
	    /// </summary>
	    private int numSpeeches = 0;
		#endregion
		
		#region Constructor
		public BenchmarkLoopMode(DebugView view)
			: base(view)
		{
			_options = new OptionsCollection();
			
			foreach (EpisodeInfo episode in view.Application.ChapterLoader.Episodes)
			{
				_options.AddHeader(episode.Id);
				foreach (ChapterInfo chapter in episode.Chapters)
				{
					// Copied into locals so each menu lambda captures its own episode and chapter
					// ids.
					string episodeId = episode.Id;
					string chapterId = chapter.ChapterName;
					_options.AddOption(chapter.ChapterName, () => RunLoop(episodeId, chapterId));
				}
			}
		}
		#endregion
		
		#region Private methods
		private void RunLoop(string episodeId, string chapterId)
		{
#pragma warning disable 728
			SceneManager manager = View.Application.SceneManager;
#pragma warning restore 728
			// Set before starting, so these scene manager settings cover the chapter start and
			// every later scene change.
			manager.SendLogicEnter = false;
			manager.ShowBusyViewOnLoad = true;

			View.Application.RunAsync(RunLoopAsync(episodeId, chapterId));
		}

		private IEnumerator RunLoopAsync(string episodeId, string chapterId)
		{
			_active = true;
			_duration.Reset();
			_duration.Start();

			string[] availableScenes = GetAvailableScenes(episodeId, chapterId);
			
			// Throws if no scenes were found, since index 0 is read. Stepping the nested coroutine
			// by hand passes each of its yields up through this one.
			for (IEnumerator _ = View.Application.StartChapterAsync(episodeId, chapterId, targetScene:availableScenes[0]); _.MoveNext(); ) 
			{
				yield return _.Current;
			}
			// Speech assets are read once, after the chapter has loaded.
			var speaches = ((GenericAssetPool<SpokenTextAsset>) PoolManager.Instance.GetPool<SpokenTextPool>()).GetTypedAssets();
			
			// The index wraps, e.g. with 3 scenes it runs 0, 1, 2, 0.
			for (var i = 0; _active; i = (availableScenes.Length <= i+1)?0:i+1)
			{
				// Newest entry first, so the label shows the latest scene at the top.
				_infoString = DateTime.Now + " " + availableScenes[i] + Environment.NewLine + _infoString;

				yield return new WaitForSeconds(3);

				foreach (var sceneObjectBase in View.Application.SceneManager.GetAllObjects())
				{
					if (sceneObjectBase is SceneCharacter)
					{
						var charId = sceneObjectBase.Identifier.AssetId;

						var ss =
							Array.FindAll(speaches, s => s.Speaker.AssetId == charId);
						if (ss.Length > 0)
						{
							var speach = ss[UnityEngine.Random.Range(0, ss.Length)];
							
							numSpeeches ++;
							View.Application.SoundManager.PlaySpokenText(speach, 0.5f, false,OnSpeechComplete);
							
						}

					}
				}
				// Waits frame by frame until every speech started above has reported completion.
				while (numSpeeches > 0)
				{
					yield return null;
				}
				
				yield return new WaitForSeconds(10);

				// A STOP during the waits skips the scene change, and the loop then ends.
				if (_active)
				{
					// Uses the same wrap as the loop increment, so the scene loaded matches the
					// index of the next pass.
					foreach (var _ in StartScene(availableScenes[(availableScenes.Length <= i+1)?0:i+1]))
					{
						yield return _;
					}
				}
			}
		}

	    private void OnSpeechComplete(ApplicationActionResult result)
	    {
           numSpeeches--;
	    }

		private IEnumerable StartScene(string scene)
		{
			SceneChangeRequest req = SceneChangeFactory.BuildBenchmarkSceneChange(scene);
			for (IEnumerator o = View.Application.SceneManager.ChangeSceneAsync(req); o.MoveNext(); )
			{
				yield return o.Current;
			}
		}
		#endregion
		
		#region Public methods
		public override void Update()
		{
			if (!_active) _options.Update();
		}

		public override void PrintContent()
		{
			if (!_active) _options.PrintContent();
			else
			{
				if (GUILayout.Button("STOP"))
				{
					_active = false;
					_duration.Stop();
				}
				GUILayout.Label(_infoString);
			}
		}
		#endregion

		/// <summary>
		/// Returns the ids of assetpool/asset elements in scenes.xml, sorted with the default
		/// string comparison. "scenes_start" is excluded, so the loop never visits it. A missing
		/// file gives an empty array.
		/// </summary>
		private string[] GetAvailableScenes(string episode, string chapter)
		{
			string path = PathUtil.GetLogicChapterPath(episode, chapter);
			string xmlFile = Path.Combine(path, "scenes.xml");
			if (File.Exists(xmlFile))
			{
				XmlDocument xml = new XmlDocument();
				using (FileStream stream = File.OpenRead(xmlFile))
				{
					xml.Load(stream);
					stream.Close();
				}

				List<string> availableScenes = new List<string>();

				foreach (XmlElement element in xml.SelectNodes("assetpool/asset"))
				{
					availableScenes.Add(element.GetAttribute("id"));
				}

				availableScenes.Sort();
				
				availableScenes.Remove("scenes_start");
				return availableScenes.ToArray();
			}
			else
			{
				return new string[0];
			}
		}
	}
}
