/*
 * Finds the episodes under the data folder and loads one episode and one chapter at a time, as a
 * coroutine spread over several frames. LoadChapterAsync drives the load. It shows the busy view,
 * waits, and asks PrepareEpisode for permission. It then reloads the episode bundles only when the
 * episode id changes, and the chapter data only when the chapter name changes. The chapter data
 * covers bundles, the Lua data binding, state charts, the asset pools and the preload sets. Init
 * must run first, because it fills Episodes. CreatePools and LoadPoolAssets share _frameTimer, and
 * they yield whenever the time spent in one frame passes Application.FrameLoadDuration
 * milliseconds.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.IO;
using System.Reflection;
using Stopwatch = System.Diagnostics.Stopwatch;

using GalsaNia.Game.Core;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Sequence;
using GalsaNia.UnityPlugins.Game.Util;

using GalsaNia.Game;
using GalsaNia.Game.Core.Scripting;
using GalsaNia.StateChart.Engine;
using GalsaNia.StateChart.Engine.LuaDataBinding;
using GalsaNia.Game.Core.Scripting.Lua;
using GalsaNia.UnityPlugins.Game.View;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
	public class ChapterLoader : AbstractApplicationComponent
	{
		public EpisodeInfo[] Episodes {
			get;
			protected set;
		}

		public ChapterLoaderResult LoadedChapter {
			get;
			protected set;
		}

		public EpisodeInfo LoadedEpisode {
			get;
			protected set;
		}

		/// <summary>
		/// Bundles this loader owns; the unload methods release them with Unload(true), which also
		/// destroys objects loaded from them.
		/// </summary>
		private List<AssetBundle> loadedEpisodeBundles;
		private List<AssetBundle> loadedChapterBundles;

		private XmlDocument loaderDoc;

		protected bool _prepared = false;

		/// <summary>
		/// Frame budget timer shared by CreatePools and LoadPoolAssets, so time spent on one pool
		/// counts against the budget of the next.
		/// </summary>
		private Stopwatch _frameTimer = new Stopwatch();

		public ChapterLoader(AbstractGameApplication application)
			: base(application)
		{
			loadedEpisodeBundles = new List<AssetBundle>();
			loadedChapterBundles = new List<AssetBundle>();
		}

		/// <summary>
		/// Episodes is filled before base.Init runs, so it is already set when the base
		/// initialisation runs.
		/// </summary>
		public override void Init()
		{
			LoadEpisodesInfo();
			base.Init();
		}

		/// <summary>
		/// Each subdirectory matching episode_* becomes one episode, and the folder name serves as
		/// its id; a missing data folder yields an empty array rather than null.
		/// </summary>
		protected virtual void LoadEpisodesInfo()
		{
			Debug.Log("checking episodes ...");
			var episodeList = new List<EpisodeInfo>();
			var searchDir = new DirectoryInfo(PathUtil.GetDataPath());

			if (searchDir.Exists)
			{

				var epiFolders = searchDir.GetDirectories("episode_*");
				for (var i = 0; i < epiFolders.Length; i++)
				{
					var epiFolder = epiFolders[i];
					Debug.Log("found episode " + epiFolder.Name);
					var epiInfo = ParseEpisode(epiFolder.Name);
					if (epiInfo != null)
					{
						Debug.Log("parsed episode: " + epiFolder.Name);
						episodeList.Add(epiInfo);
					}
	
				}
			}

			Episodes = episodeList.ToArray();
		}

		/// <summary>
		/// Without an episode.xml the instance is still returned, with its status and languages
		/// updated, so by default every found folder is listed.
		/// </summary>
		protected virtual EpisodeInfo ParseEpisode(string episodeId)
		{

			// instantiate Episode info
			var epiInfo = InstantiateEpisodeInfo(episodeId);

			// find Episode infos file
			var episodeFile = Path.Combine(PathUtil.GetEpisodePath(episodeId), "episode.xml");
			if (File.Exists(episodeFile))
			{
				// parse episode info file
				using (var fileStream = File.OpenRead(episodeFile))
				{
					var doc = new XmlDocument();
					// A null resolver stops the XmlDocument from fetching external DTDs or
					// entities while loading.
					doc.XmlResolver = null;
					doc.Load(fileStream);
					epiInfo.FromXml(doc);
					fileStream.Close();
				}
			}

			// update Status
			epiInfo.UpdateStatus(Application);

			// update languages
			epiInfo.UpdateLanguages(Application);

			// return episodes info
			return epiInfo;
		}

		protected virtual EpisodeInfo InstantiateEpisodeInfo(string episodeId)
		{
			return new EpisodeInfo(episodeId);
		}

		/// <summary>
		/// Returns the first episode with a matching Id, or null; Array.Find throws on a null
		/// array, so Init must have run.
		/// </summary>
		public EpisodeInfo GetEpisodeInfo(string name)
		{
			return Array.Find(Episodes, episode => episode.Id == name);
		}

		public virtual IEnumerator LoadChapterAsync(string episode, string chapter)
		{
			Application.BusyView.Show(BusyView.Cause.LoadingChapter);
			// The previous episode is captured before LoadedEpisode is overwritten, so it can
			// still be unloaded further down.
			var oldEpisode = LoadedEpisode;

			LoadedEpisode = GetEpisodeInfo(episode);

			// Reset before PrepareEpisode, so a true value left by an earlier load cannot let this
			// load proceed.
			_prepared = false; // = true if this chapter is prepared for load
			yield return Application.RunAsync(CoroutineHelper.WaitForMiliseconds(1000));
			yield return Application.RunAsync(PrepareEpisode());

			// if chapter has not been prepared, do nothin
			if (!_prepared)
				yield break;

			Debug.Log("LoadChapterAsync('" + episode + "', '" + chapter + "')");

			if (oldEpisode == null || oldEpisode.Id != episode)
			{
				if (oldEpisode != null)
				{
					// LoadedEpisode already points to the new episode, so passing oldEpisode makes
					// UnloadEpisode release the bundles but keep the new LoadedEpisode.
					UnloadEpisode(oldEpisode);
				}
				yield return Application.RunAsync(LoadEpisodeBundles(episode));
			}


			// The chapter check compares names only; the same name reuses the loaded chapter data
			// as is.
			if (LoadedChapter == null || LoadedChapter.ChapterName != chapter)
			{
				// Releases the previous chapter's pools, default data model and bundles before the
				// new chapter's bundles are loaded.
				UnloadChapter();
				yield return Application.RunAsync(LoadChapterBundles(episode, chapter));
		    
				// LoadedChapter is assigned before its parts are filled in, so it is only complete
				// once this block finishes.
				LoadedChapter = new ChapterLoaderResult(chapter);

				var chapterPath = PathUtil.GetLogicChapterPath(episode, chapter);
				var commonPath = PathUtil.GetLogicChapterPath(episode, "common");

				LoadedChapter.ChapterLoader = new UnityFileAssetLoader(chapterPath);
				// The global loader reads the episode's common chapter folder; its assets are
				// loaded after each pool's chapter-specific assets.
				LoadedChapter.GlobalLoader = new UnityFileAssetLoader(commonPath);
		    
				var scriptFunctions = new ExportedFunctions(Application);

				IDataBindingFactory dbFactory = new LuaBindingFactory();
				var luaBinding = new LuaBinding(scriptFunctions);

				luaBinding.Preprocessor = new LuaPreprocessor();

				var dataBinding = new UnityDataBinding(luaBinding);
				dataBinding.RegisterBindingErrorEvent(OnBindingError);
		    
				dataBinding.SetProject(chapter);

				// Set before CreatePools, so the state charts created there pick up this chapter's
				// binding; UnloadChapter resets it.
				StateChartPool.SetDefaultDataModel(dataBinding);
				StateChartPool.DataBindingFactory = dbFactory;
		    
				LoadedChapter.ExportedFunctions = scriptFunctions;
				LoadedChapter.DataBinding = dataBinding;

				// ResourceManager.CanLoad is checked before each of the two reads; when it
				// refuses, the default state stays unset.
				if (Application.ResourceManager.CanLoad())
					LoadedChapter.DefaultGameState = GameState.Create(LoadedChapter.ChapterLoader.GetAsset("", "gamestate", "xml"), dataBinding);

				if (Application.ResourceManager.CanLoad())
					LoadedChapter.DefaultQuestState = LoadedChapter.ChapterLoader.GetAsset("", "notebook", "xml");

				yield return Application.RunAsync(CreatePools(LoadedChapter.ChapterLoader, LoadedChapter.GlobalLoader, dbFactory));

				// PoolManager.Instance is the same singleton that CreatePools filled.
				LoadedChapter.Pools = PoolManager.Instance;

				Dictionary<string, HashSet<string>> animations, visualStates;
				CollectPreloadAnimations(LoadedChapter.Pools.GetPool<ActionSequencePool>(), out animations, out visualStates);
				LoadedChapter.PreloadAnimations = animations;
				LoadedChapter.PreloadVisualStates = visualStates;

	
				Debug.Log("Async Chapter load complete ...");
			}
		}

		void OnBindingError(object sender, DataBindingErrorEventArgs e)
		{
			Debug.LogError("ERROR IN SCRIPT: "+ e.Script);
			Debug.LogException(e.Exception);
		}
	

		/// <summary>
		/// The default implementation allows the load right away; it yields one frame first.
		/// </summary>
		protected virtual IEnumerator PrepareEpisode()
		{
			_prepared = true;
			yield return null;
		}

		/// <summary>
		/// With no argument, or with the episode that is currently loaded, LoadedEpisode is cleared
		/// as well; otherwise only the bundles go.
		/// </summary>
		public virtual void UnloadEpisode(EpisodeInfo oldEpisode = null)
		{
			Debug.Log("unloading Episode bundles: " + loadedEpisodeBundles.Count);

			loadedEpisodeBundles.ForEach(bundle => bundle.Unload(true));
			loadedEpisodeBundles.Clear();

			if (oldEpisode == null || LoadedEpisode == oldEpisode)
				LoadedEpisode = null;
		}

		/// <summary>
		/// Pools are unloaded before their bundles. The chapter bundle list is emptied even when no
		/// chapter is loaded.
		/// </summary>
		public void UnloadChapter()
		{
			Debug.Log("unloading chapter");

			if (LoadedChapter != null)
			{
				if (LoadedChapter.Pools != null)
					LoadedChapter.Pools.Unload();

				StateChartPool.ResetDefaultDataModel();
	            
				LoadedChapter = null;

				if (Application.ForceGarbageCollector)
				{
					MemoryUtil.ForceGarbageCollection("UnloadChapter");
				}
			}

			Debug.Log("unloading chapter bundles: " + loadedChapterBundles.Count);
			loadedChapterBundles.ForEach(bundle => bundle.Unload(true));
			loadedChapterBundles.Clear();
		}

		protected virtual IEnumerator LoadEpisodeBundles(string episode)
		{
			Debug.Log("loading episode bundles ...");
			var bundlePath = PathUtil.CombinePath(PathUtil.GetPackedEpisodePath(episode, true), "Scenes");
			yield return Application.RunAsync(LoadBundles(bundlePath, loadedEpisodeBundles));
			Debug.Log("loaded " + loadedEpisodeBundles.Count + " episode bundles from '" + bundlePath + "'");
		}


		IEnumerator LoadChapterBundles(string episode, string chapter)
		{
			var bundlePath = PathUtil.GetDataChapterPath(episode, chapter);
			yield return Application.RunAsync(LoadBundles(bundlePath, loadedChapterBundles));

			Debug.Log("loaded " + loadedChapterBundles.Count + " chapter bundles from '" + bundlePath + "'");
		}
		

		/// <summary>
		/// Loads every *.data file in the folder as an asset bundle and appends it to target; a
		/// missing folder adds nothing. Whenever the stopwatch passes the frame budget, the loop
		/// waits one frame and restarts the stopwatch. It stops early when ResourceManager.CanLoad
		/// refuses.
		/// </summary>
		protected virtual IEnumerator LoadBundles(string path, List<AssetBundle> target)
		{
			if (Directory.Exists(path))
			{
				var sw = new Stopwatch();
				sw.Start();

				var dataInfo = new DirectoryInfo(path);
				foreach (var file in dataInfo.GetFiles("*.data"))
				{
					if (!Application.ResourceManager.CanLoad())
					{
						yield break;
					}

					if (sw.ElapsedMilliseconds > Application.FrameLoadDuration)
					{
						yield return null;
						sw.Reset();
						sw.Start();

					}

					// The version given to the WWW cache is the assembly's build number, so a new
					// build number makes Unity load the bundle again instead of using the cached
					// copy.
					var www = WWW.LoadFromCacheOrDownload("file://" + file.FullName, Assembly.GetExecutingAssembly().GetName().Version.Build);
					yield return www;

					var bundle = www.assetBundle;

					// Files that do not yield a bundle are skipped; the WWW is disposed either
					// way.
					if (bundle != null)
					{
						// Naming the bundle after its full path makes it easy to tell which file
						// it came from in the log and in the profiler.
						bundle.name = file.FullName;
                        target.Add(bundle);
					}

					www.Dispose();
				}
			}
		}

		/// <summary>
		/// Registers ten pools on the PoolManager singleton, then streams statecharts.xml and adds
		/// one state chart for each scxml element. After that it fills each pool, first from the
		/// chapter loader and then from the global loader. It yields one frame after each pool and
		/// forces extra collections when Application.ForceGarbageCollector is set.
		/// </summary>
		IEnumerator CreatePools(UnityFileAssetLoader chapterLoader, UnityFileAssetLoader globalLoader, IDataBindingFactory bindingFactory)
		{
			loaderDoc = new XmlDocument();

			// create pools
			var poolManger = PoolManager.Instance;

			var actionFactory = new UnitySequenceActionFactory(Application);
			actionFactory.Initialize(bindingFactory);

			poolManger.AddPool(new ItemPool("items", CreateVisualisation, SerializeVisualisation, "Unedited"));
			poolManger.AddPool(new ScenePool("scenes", CreateVisualisation, SerializeVisualisation));
			poolManger.AddPool(new LocationPool("positions"));
			poolManger.AddPool(new CharacterPool("characters", CreateVisualisation, SerializeVisualisation, "Unedited"));
			poolManger.AddPool(new TextPool("texts", "Unedited"));
			poolManger.AddPool(new SpokenTextPool("spokentexts"));
			poolManger.AddPool(new ActionSequencePool("sequences", actionFactory, bindingFactory));
			poolManger.AddPool(new TopicPool("topics"));
			poolManger.AddPool(new TaskPool("tasks"));
			poolManger.AddPool(new MinigamePool("minigames", CreateVisualisation, SerializeVisualisation));

			var sw = new Stopwatch();
			var loadSW = new Stopwatch();

			sw.Start();
			// create StateChart instances
			Debug.Log("loading statecharts ...");
			if (chapterLoader.HasAssetStream("", "statecharts", "xml"))
			{
                using (var docReader = XmlReader.Create(new FileStream(chapterLoader.GetAssetFilename("", "statecharts", "xml"), FileMode.Open, FileAccess.Read)))
				{
					// One XmlDocument is reused for every scxml element, so only one chart's DOM
					// is built at a time.
					var childDoc = new XmlDocument();
					// ReadOuterXml consumes the whole element and moves the reader past it, so
					// Read is called only for other nodes; calling both would skip a sibling.
					while (!docReader.EOF)
					{
						if (docReader.Name == "scxml")
						{
							childDoc.LoadXml(docReader.ReadOuterXml());
							var id = childDoc.DocumentElement.GetAttribute("id");
							StateChartPool.AddInstance(new DataInstanceId<string>(id), StateChartPool.CreateStateChartFromDoc(id, childDoc));
						}
						else
						{
							docReader.Read();
						}
					}
				}

                MemoryUtil.ForceGarbageCollection("loaded statecharts");
			}

			Debug.Log("done. Loaded " + StateChartPool.GetNumInstances() + " statechtarts!");

			// create pool instances			
			_frameTimer.Reset();
			_frameTimer.Start();

            foreach (var pool in poolManger.GetPools())
            {
				loadSW.Reset();
				loadSW.Start();

				yield return Application.RunAsync(LoadPoolAssets(pool, chapterLoader, false));

                yield return Application.RunAsync(LoadPoolAssets(pool, globalLoader, true));

				if (Application.ForceGarbageCollector)
				{
					MemoryUtil.ForceGarbageCollection("Loaded Pool '"+pool.Name+"'");
				}

				loadSW.Stop();

				yield return null;
            }
			
			loaderDoc = null;

			if (Application.ForceGarbageCollector)
			{
				MemoryUtil.ForceGarbageCollection("Loaded All Pools");
			}

			sw.Stop();
			_frameTimer.Stop();
			Debug.Log("Assets loaded in " + sw.ElapsedMilliseconds + " ms");
		}


		/// <summary>
		/// A CSV file comes first; its XML is read only when there is no CSV, or when FromCsv
		/// returns false. The XML comes either from one stream of asset elements or, failing that,
		/// from per-file assets. The global flag tells the pool whether the data comes from the
		/// common folder.
		/// </summary>
		IEnumerator LoadPoolAssets(BaseAssetPool pool, UnityFileAssetLoader loader, bool global)
        {
            var csvFile = loader.GetTextAsset("", pool.Name, "csv");
            if (csvFile == null || !pool.FromCsv(csvFile, global))
            {
                // In the editor the sequences pool never takes the single-stream path and always
                // loads per file.
                if (loader.HasAssetStream("", pool.Name, "xml") && !(UnityEngine.Application.isEditor && pool is ActionSequencePool))
                {
					var docReader = XmlReader.Create(new FileStream(loader.GetAssetFilename("", pool.Name, "xml"), FileMode.Open, FileAccess.Read));

                    // The finally block disposes the reader even when FromXml throws partway
                    // through the stream.
                    try
                    {
						var doc = new XmlDocument();
						while (!docReader.EOF)
						{
							if (docReader.Name == "asset")
							{
								doc.LoadXml(docReader.ReadOuterXml());
								pool.FromXml(doc.DocumentElement, loader, global);

								// if we are limited on frame time, release the resource
								if (_frameTimer.ElapsedMilliseconds > Application.FrameLoadDuration)
								{
									// release and try again
									yield return null;

									// perform the gc and try again ...
									GC.Collect(GC.MaxGeneration);
									GC.WaitForPendingFinalizers();

									yield return null;

									_frameTimer.Reset();
									_frameTimer.Start();
								}
							}
							else
							{
								docReader.Read();
							}
						}

						docReader.Close();
					}
					finally
					{
						// make sure to always close
						if (docReader != null)
							docReader.Dispose();
                    }
                }
                else
                {
                    // load and merge doc files
                    var docFiles = loader.GetAssets(pool.Name);

                    // When the budget is spent, the loader yields before the next file and
                    // restarts the timer, and collects first if ForceGarbageCollector is set. Each
                    // file is still parsed exactly once, and only its first asset node is passed
                    // to the pool.
                    foreach (var docFile in docFiles)
                    {
                        // if we are limited on frame time, release the resource
                        if (_frameTimer.ElapsedMilliseconds > Application.FrameLoadDuration)
                        {
							if (Application.ForceGarbageCollector)
							{
								yield return null;

								// perform the gc and try again ...
								GC.Collect(GC.MaxGeneration);
								GC.WaitForPendingFinalizers();
							}

                            // release and try again
                            yield return null;

							_frameTimer.Reset();
							_frameTimer.Start();

							// and again
							pool.FromXml(docFile.SelectSingleNode("//asset"), loader, global);

						}
						else
						{
							pool.FromXml(docFile.SelectSingleNode("//asset"), loader, global);
						}
                    }
                }
            }
        }


		/// <summary>
		/// Groups, by scene object id, the animation names and visual state names used by the
		/// initial and preload actions of every sequence. An action that implements both interfaces
		/// is counted in both maps. If two sequences both play walk on npc1, animations["npc1"]
		/// holds walk only once.
		/// </summary>
		void CollectPreloadAnimations(ActionSequencePool sequencePool, out Dictionary<string, HashSet<string>> animations, out Dictionary<string, HashSet<string>> visualStates)
		{
			
			animations = new Dictionary<string, HashSet<string>>();
			visualStates = new Dictionary<string,HashSet<string>>();

			foreach (var seq in sequencePool.GetTypedAssets())
			{
				var actions = new List<SeqAction>();
				actions.AddRange(seq.GetInitialActions());
				actions.AddRange(seq.GetPreloadActions());


				foreach (var action in actions)
				{
					var animatedAction = action as IAnimationUser;
					if (animatedAction != null)
					{
						var objId = animatedAction.GetSceneObjectId();
						var animation = animatedAction.GetAnimation();

						if (!animations.ContainsKey(objId))
							animations.Add(objId, new HashSet<string>());

						if (!animations[objId].Contains(animation))
						{
							animations[objId].Add(animation);
						}
					}

					var visStateUser = action as IVisualStateUser;
					if (visStateUser != null)
					{
						var objId = visStateUser.GetSceneObjectId();
						var visState = visStateUser.GetVisualState();

						if (!visualStates.ContainsKey(objId))
							visualStates.Add(objId, new HashSet<string>());

						if (!visualStates[objId].Contains(visState))
							visualStates[objId].Add(visState);

					}
				
				}
			}
		}



		/// <summary>
		/// Callback handed to the item, scene, character and minigame pools; it returns null for
		/// every node.
		/// </summary>
		Visualisation CreateVisualisation(XmlNode visNode)
		{
			return null;
		}

		void SerializeVisualisation(Visualisation visualisation, XmlElement vis)
		{
			
		}
	}
}
