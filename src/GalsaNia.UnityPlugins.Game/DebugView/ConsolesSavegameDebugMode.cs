/*
 * Provides a debug page listing savegame files from a folder under streaming assets. Choosing an
 * entry parses that file as XML, wraps it in a savegame item and passes it to the application's
 * savegame manager. The list is built once in the constructor and rebuilt only by its REFRESH
 * entry. Update and drawing are delegated to the option collection.
 */
using System.IO;
using System.Xml;

using UnityEngine;

using GalsaNia.UnityPlugins.Game.Savegame;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	public class ConsolesSavegameDebugMode : DebugMode
	{
		private OptionsCollection _options;

		public override string Name
		{
			get { return "Debug Savegames"; }
		}

		public override string Description
		{
			get { return "Loads PC Savegames from '<streaming assets>/debug_saves'"; }
		}

		public ConsolesSavegameDebugMode(DebugView view) : base(view)
		{
			_options = new OptionsCollection();
			Refresh();
		}

		private void Refresh()
		{
			_options.Clear();
			// Clear also removes this entry, so it is re-added on every rebuild.
			_options.AddOption("REFRESH", () => { Refresh(); });

			var savegamePath = new DirectoryInfo(Path.Combine(Application.streamingAssetsPath, "debug_saves"));
			if (savegamePath.Exists)
			{
				// Only .ksg files directly in the folder are listed; subfolders are ignored. A
				// missing folder leaves just REFRESH.
				foreach (var f in savegamePath.GetFiles("*.ksg", SearchOption.TopDirectoryOnly))
				{
					// Copying into a per-iteration local gives each lambda its own path to load.
					var fullFilename = f.FullName;
					_options.AddOption(f.Name, () => { Load(fullFilename); });
				}
			}
		}

		private void Load(string filename)
		{
			using (var fileStream = File.OpenRead(filename))
			{
				var document = new XmlDocument();
				// With no resolver, the parser does not fetch external resources referenced by the
				// file.
				document.XmlResolver = null;
				document.Load(fileStream);
				var item = new XmlSavegameItem(document, filename);
				View.Application.SavegameManager.Load(item, null);
			}
		}

		public override void Update()
		{
			_options.Update();
		}

		public override void PrintContent()
		{
			_options.PrintContent();
		}
	}
}
