/*
 * Builds the game core without the engine: asset pools filled from files under Data/chapter, a Lua
 * binding as the state charts' data model, and a game context started on the chapter's game state.
 * The constructor clears earlier pools, wires the binding, registers each pool and fills it from a
 * CSV file or else an XML file. Start then creates the game state and starts the context's systems
 * in order before entering the start scene; Frames advances the sequence player and delayed
 * events; Dispose stops and unloads everything. Pools and the default data model are shared
 * statics, so each new Chapter replaces what the previous one set up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GalsaNia.Game.Core;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Scripting;
using GalsaNia.Game.Core.Scripting.Lua;
using GalsaNia.StateChart.Engine;
using GalsaNia.StateChart.Engine.LuaDataBinding;

namespace Tests.Core
{
	/// <summary>
	/// The core joined as the program does it (001 ChapterLoader.LoadChapterAsync/CreatePools, then
	/// AbstractGameApplication.StartGame and OnUpdate), on the chapter under tests/Data/chapter.
	/// </summary>
	public sealed class Chapter : IDisposable
	{
		/// <summary>
		/// Empty export set handed to the Lua binding; Start gives it the game context.
		/// </summary>
		public class Functions : AbstractExportedFunctions { }

		/// <summary>
		/// Visualisation that uses no asset and ignores renames, enough for pools that need a
		/// visualisation factory.
		/// </summary>
		class Vis : Visualisation
		{
			public override bool UsesAsset(Asset a) { return false; }
			public override void ReplaceId(string oldId, string newId) { }
		}

		/// <summary>
		/// Reads category/id.extension under dir; a missing file gives null so callers can try
		/// another format, while listing, writing and deleting throw.
		/// </summary>
		class FileLoader : AbstractAssetLoader
		{
			readonly string dir;
			public FileLoader(string dir) { this.dir = dir; }
			/// <summary>
			/// For example File("", "items", "csv") gives dir/items.csv, since an empty category
			/// adds no folder.
			/// </summary>
			string File(string category, string id, string ext) { return Path.Combine(dir, category, id + "." + ext); }
			public override string GetFilePath() { return dir; }
			public override TextReader GetTextAsset(string category, string id, string extension = "xml")
			{
				string file = File(category, id, extension);
				return System.IO.File.Exists(file) ? System.IO.File.OpenText(file) : null;
			}
			public override XmlDocument GetAsset(string category, string id, string extension = "xml", XmlDocument doc = null)
			{
				string file = File(category, id, extension);
				if (!System.IO.File.Exists(file))
					return null;
				// Loads into the caller's document when one is given.
				doc = doc ?? new XmlDocument();
				doc.Load(file);
				return doc;
			}
			public override List<XmlDocument> GetAssets(string category) { throw new NotSupportedException(); }
			public override TextWriter CreateTextAsset(string category, string id, string extension = "xml") { throw new NotSupportedException(); }
			public override void SaveAsset(XmlDocument doc, string category, string id, string extension = "xml") { throw new NotSupportedException(); }
			public override void SaveBackupAsset(XmlDocument doc, string category, string id) { throw new NotSupportedException(); }
			public override void DeleteAsset(string category, string id, string extension = "xml") { throw new NotSupportedException(); }
		}

		/// <summary>
		/// The chapter's data lies beside the test assembly's output.
		/// </summary>
		public static readonly string Dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "chapter");

		public readonly Functions Scripts = new Functions();
		public readonly LuaBinding Binding;
		/// <summary>
		/// Binding errors collected as "instance id: message" for tests to inspect.
		/// </summary>
		public readonly List<string> Errors = new List<string>();
		public GameContext Context;
		public BaseGameControl Control;
		readonly FileLoader loader = new FileLoader(Dir);
		readonly GameState defaultState;

		public Chapter()
		{
			// Clears the pools of any earlier Chapter before these are added.
			PoolManager.Instance.Unload();
			Binding = new LuaBinding(Scripts);
			Binding.Preprocessor = new LuaPreprocessor();
			Binding.RegisterBindingErrorEvent((sender, e) => Errors.Add(e.InstanceId + ": " + e.Exception.Message));
			LuaBindingFactory factory = new LuaBindingFactory();
			// Set here, before the game state and the pools are loaded below.
			StateChartPool.SetDefaultDataModel(Binding);
			StateChartPool.DataBindingFactory = factory;
			// The default game state from gamestate.xml at the data root, kept for each fresh
			// Start.
			defaultState = GameState.Create(loader.GetAsset("", "gamestate"), Binding);

			BaseActionFactory actions = new BaseActionFactory();
			actions.Initialize(factory);
			VisualisationFactory vis = node => new Vis { Id = ((XmlElement)node).GetAttribute("id") };
			PoolManager pools = PoolManager.Instance;
			pools.AddPool(new ItemPool("items", vis, null, "default"));
			pools.AddPool(new ScenePool("scenes", vis, null));
			pools.AddPool(new LocationPool("positions"));
			pools.AddPool(new CharacterPool("characters", vis, null, "default"));
			pools.AddPool(new TextPool("texts", "default"));
			pools.AddPool(new SpokenTextPool("spokentexts"));
			pools.AddPool(new ActionSequencePool("sequences", actions, factory));
			pools.AddPool(new TopicPool("topics"));
			pools.AddPool(new TaskPool("tasks"));
			pools.AddPool(new MinigamePool("minigames", vis, null));

			// The CSV file is tried first; only if it is missing or FromCsv returns false are the
			// XML file's asset nodes read, and a pool with neither stays empty.
			foreach (BaseAssetPool pool in pools.GetPools())
			{
				TextReader csv = loader.GetTextAsset("", pool.Name, "csv");
				if (csv != null && pool.FromCsv(csv, false))
					continue;
				XmlDocument doc = loader.GetAsset("", pool.Name);
				if (doc != null)
					foreach (XmlNode asset in doc.SelectNodes("//asset"))
						pool.FromXml(asset, loader, false);
			}
		}

		/// <summary>
		/// Gives null when the asset is not of type T.
		/// </summary>
		public static T Get<T>(string id) where T : Asset
		{
			return PoolManager.Instance.GetAssetById(id) as T;
		}

		/// <summary>Starts a fresh game, or the saved one.</summary>
		public Chapter Start(XmlDocument saved = null)
		{
			// Built from the saved document's state, or from the default one for a fresh game.
			GameState state = GameState.Create(saved != null ? GameState.Create(saved, Binding) : defaultState, Binding);
			// The start scene is read first because a fresh game then clears the current scene id;
			// GoToScene at the end enters the remembered scene.
			string startScene = state.GetCurrentSceneId();
			if (saved == null)
				state.SetCurrentSceneId("");
			state.UpdateDataBinding();
			state.CleanUp();

			Context = new GameContext();
			Control = new BaseGameControl(Context);
			Context.GameState = state;
			PoolManager.Instance.CurrentGameState = state;
			Scripts.SetGameContext(Context);
			Context.SequencePlayer.Reset();
			Context.QuestSystem.Start(Context);
			if (saved == null)
				Context.QuestSystem.InitDefaultData(loader.GetAsset("", "notebook"));
			Context.GlobalSystem.Start();
			Context.Inventory.Start();
			Context.Party.Start();
			Context.Avatar.Character = Context.CurrentCharacter;
			Context.Inventory.CurrentCharacter = Context.CurrentCharacter.Id;
			Binding.Start();
			// The asynchronous start of the assets is drained at once here.
			for (var started = PoolManager.Instance.AsyncStartAssets(Context, null); started.MoveNext(); ) { }
			Context.GoToScene(Get<Scene>(startScene), state.GetCurrentShot());
			return this;
		}

		/// <summary>Runs frames of the given length, as AbstractGameApplication.OnUpdate does.</summary>
		public void Frames(int count, int ms = 20)
		{
			for (int i = 0; i < count; i++)
			{
				// Each frame advances the sequence player by ms milliseconds and delayed events by
				// ms/1000 seconds: at the default 20 ms, 50 frames make one second.
				Context.SequencePlayer.Update(ms);
				List<DelayedEvent> events = new List<DelayedEvent>();
				Context.GameState.UpdateDelayedEvents(ms / 1000f, events);
				foreach (DelayedEvent e in events)
					Context.SendToLogic(PoolManager.Instance.GetAssetById(e.ReceiverId).GetLogic(), e.Eventstring, e.Eventdata, 0);
			}
		}

		public void Dispose()
		{
			// Context is null if Start was never called; the pools and data model are still reset.
			if (Context != null)
			{
				Context.SequencePlayer.Stop();
				Context.GameState.ClearDataBinding();
				PoolManager.Instance.StopAssets();
				Context.Destroy();
			}
			PoolManager.Instance.Unload();
			StateChartPool.ResetDefaultDataModel();
		}
	}
}
