/*
 * A debug-view mode that runs a benchmark over the game's chapters, started either from a menu
 * option or when the process is launched with a --benchmark or --benchmarkRestricted argument.
 * While idle, PrintContent draws the run option, a screenshot toggle and one toggle button per
 * chapter, and toggled chapters are kept in chapterSkipList. Starting a run turns those chapters
 * into scene ids read from each chapter's scenes.xml, appends them to the settings' SkipList, and
 * hands the view and settings to a new BenchmarkData. When that object raises its finished event,
 * OnBenchmarkFinished renders an HTML report and restores the state saved at start.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using System;
using GalsaNia.UnityPlugins.Game.DebugView.Benchmark;
using UnityEngine;
using System.Diagnostics;
using GalsaNia.UnityPlugins.Game.Util;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    public class BenchmarkMode : DebugMode
    {
        /// <summary>
        /// Menu holding the "Run Benchmark" option; this mode forwards PrintContent and Update to
        /// it.
        /// </summary>
        private OptionsCollection _options;
        /// <summary>
        /// Guards against a second concurrent run and switches PrintContent between the progress
        /// and setup views; set in RunBenchmark, cleared in OnBenchmarkFinished.
        /// </summary>
        private bool _isRunning = false;
        Stopwatch _duration = new Stopwatch();
        /// <summary>
        /// Progress labels shown while a run is active.
        /// </summary>
        private string _workingString = "loading ...";
        private string _chapterString;
        private string _sceneString;
        private string _completedScenes;
        /// <summary>
        /// Screen sleep timeout saved before a run so OnBenchmarkFinished can put it back.
        /// </summary>
        private int _lastSleepTimeout;
        /// <summary>
        /// Chapters marked to be skipped; PrintChapterToggle flips membership and RunBenchmark
        /// expands them into scene ids.
        /// </summary>
        HashSet<ChapterInfo> chapterSkipList = new HashSet<ChapterInfo>();

        /// <summary>
        /// Stays null when the platform factory throws; PrintScreenshotToggle then draws nothing.
        /// </summary>
        private BenchmarkSettings _settings = null;
        public BenchmarkMode(DebugView view) : base(view)
        {
            // A factory failure is only logged, so construction continues and the mode is still
            // created.
            try
            {
                _settings = BenchmarkSettingsFactory.BuildSettingsForCurrentPlatform();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning(e.Message);
            }
            _options = new OptionsCollection();
            _options.AddOption("Run Benchmark", () => { RunBenchmark(); });
            // Runs last, after the options exist, so a command-line run starts during
            // construction.
            AutoStart();
        }

		public override string Name
		{
			get
			{
				return "Benchmark";
			}
		}

		public override string Description
		{
			get
			{
                TimeSpan ts = _duration.Elapsed;
                // Formats as hh:mm:ss:fff, e.g. 1 h 2 min 3.045 s gives "01:02:03:045";
                // TimeSpan.Hours stays within 0–23, so a 25-hour run shows "01".
                return ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00") + ":" + ts.Milliseconds.ToString("000");
			}
		}


		public override void PrintContent()
        {
            if (_isRunning)
            {
                GUILayout.Label(_workingString);
                GUILayout.Label(" -- ");
                GUILayout.Label(_chapterString);
                GUILayout.Label(_sceneString);
                if(View.Application.SceneManager != null)
                    GUILayout.Label("SceneManager: "+View.Application.SceneManager.CurrentStatus);
                GUILayout.Label(" -- ");
                GUILayout.Label(_completedScenes);
                GUILayout.Label("CreatingScreenshots: "+_settings.CreateScreenshots);
            }
            else
            {
                _options.PrintContent();
                PrintScreenshotToggle();
                GUILayout.Label("Benchmark these chapters:");
                // A null episode list leaves just the heading with no chapter toggles.
                var chapters = View.Application.ChapterLoader.Episodes;
                if (chapters != null)
                {
                    foreach (var episode in chapters)
                    {
                        GUILayout.Label(episode.Id);
                        foreach (var chapter in episode.Chapters)
                        {
                            PrintChapterToggle(chapter);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the id attribute of every assetpool/asset element in the chapter's scenes.xml,
        /// sorted; e.g. ids "b","a" give ["a","b"]. A missing file gives an empty array.
        /// </summary>
        String[] GetAvailableScenes(string episode, string chapter)
        {
            string logicPath = PathUtil.GetLogicChapterPath(episode, chapter);
            string sceneListFilePath = Path.Combine(logicPath, "scenes.xml");
            if (File.Exists(sceneListFilePath))
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while loading.
                doc.XmlResolver = null;
                using (FileStream fs = File.OpenRead(sceneListFilePath))
                {
                    doc.Load(fs);
                    fs.Close();
                }

                List<string> resultList = new List<string>();
                foreach (XmlElement element in doc.SelectNodes("assetpool/asset"))
                {
                    resultList.Add(element.GetAttribute("id"));
                }
                resultList.Sort();
                return resultList.ToArray();
            }
            return new string[0] { };
        }
        /// <summary>
        /// Red means skipped and green means included; the colour reflects the state before this
        /// frame's click, and a click flips membership.
        /// </summary>
        private void PrintChapterToggle(ChapterInfo chapterItem)
        {
          
            bool skip  = chapterSkipList.Contains(chapterItem);
            if (skip)
                SetGuiBackgroundColor(Color.red);
            else
                SetGuiBackgroundColor(Color.green);
            if (GUILayout.Button(chapterItem.ChapterName))
            {
                if(skip)
                    chapterSkipList.Remove(chapterItem);
                else
                    chapterSkipList.Add(chapterItem);
            }
            // Restores the colour so later controls do not inherit it.
            RestoreGuiBackgroundColor();
        }
        private void PrintScreenshotToggle()
        {
            if (_settings != null)
            {
                GUILayout.Space(30);
                if (_settings.CreateScreenshots)
                    SetGuiBackgroundColor(Color.green);
                else
                    SetGuiBackgroundColor(Color.red);
                if (GUILayout.Button("CreateScreenshots: " + _settings.CreateScreenshots))
                {
                    // Flips the setting on the shared settings object, so it applies to the next
                    // run.
                    _settings.CreateScreenshots = !_settings.CreateScreenshots;
                }
                RestoreGuiBackgroundColor();
            }
        }

        public override void Update()
		{
            _options.Update();
		}

        /// <summary>
        /// Scans the process arguments; the first matching flag starts a run and returns, so at
        /// most one run starts.
        /// </summary>
        void AutoStart()
        {
            String [] args = Environment.GetCommandLineArgs();
             if(args != null)
             {
                 foreach(String arg in args)
                 {
                     if (arg == "--benchmark")
                     {
                         RunBenchmark();
                         return;
                     }
                     else if (arg == "--benchmarkRestricted")
                     {
                         RunBenchmark(true);
                         return;
                     }
                 }
             }
        }

        void RunBenchmark(bool restricted)
        {
			if (!_isRunning)
			{
                _lastSleepTimeout = Screen.sleepTimeout;
                // -1 is Unity's SleepTimeout.NeverSleep, keeping the screen awake for the whole
                // run.
                Screen.sleepTimeout = -1;
                View.Application.BenchmarkActive = true;
				_isRunning = true;
                _duration.Reset();
                _duration.Start();
                
				BenchmarkData data = new BenchmarkData();
				// Subscribed before the run starts so the completion callback is not missed.
				data.OnBenchmarkFinished += new BenchmarkEventHandler (OnBenchmarkFinished);

                var chapters = View.Application.ChapterLoader.Episodes;
                if (chapters != null)
                {
                    foreach (var episode in chapters)
                    {
                        foreach (var chapter in episode.Chapters)
                        {
                            // Only chapters marked for skipping are expanded into their scene ids.
                            if (chapterSkipList.Contains(chapter))
                            {
                                var sceneIds = GetAvailableScenes(episode.Id, chapter.ChapterName);
                                foreach (string scene in sceneIds)
                                {
                                    _settings.SkipList.Add(scene);
                                }
                            }
                        }
                    }
                }
				data.RunBenchmark (View, _settings);
			}
        }
        void RunBenchmark()
        {
            RunBenchmark(false);
        }

		/// <summary>
		/// Called through BenchmarkData's finished event; writes the report to data.Path, then
		/// clears the flag, the sleep timeout and the running state set by RunBenchmark.
		/// </summary>
		public void OnBenchmarkFinished(BenchmarkData data)
		{
			UnityEngine.Debug.Log("Render Benchmark data " + data + " in " + data.Path);
			BenchmarkHtmlRenderer renderer = new BenchmarkHtmlRenderer ();
			renderer.RenderBenchmarkData (data, data.Path);
            View.Application.BenchmarkActive = false;
            Screen.sleepTimeout = _lastSleepTimeout;
            _isRunning = false;
		}
    }
}
