using System.Collections.Generic;
using System.Xml;

using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
	/// <summary>
	/// Everything the ChapterLoader loaded for one chapter.
	/// </summary>
	public class ChapterLoaderResult
	{
		public string ChapterName { get; private set; }

		/// <summary>
		/// ChapterLoader reads the chapter's own folder, and GlobalLoader reads the episode's
		/// common folder.
		/// </summary>
		public UnityFileAssetLoader ChapterLoader { get; set; }
		public UnityFileAssetLoader GlobalLoader { get; set; }

		public ExportedFunctions ExportedFunctions { get; set; }
		public IDataBinding DataBinding { get; set; }

		public GameState DefaultGameState { get; set; }
		public XmlDocument DefaultQuestState { get; set; }

		/// <summary>
		/// Holds the shared PoolManager singleton, not a copy made for this chapter.
		/// </summary>
		public PoolManager Pools { get; set; }

		// asset id -> names of the animations / visual states the chapter's sequences use
		public Dictionary<string, HashSet<string>> PreloadAnimations { get; set; }
		/// <summary>
		/// Despite the comment above, ChapterLoader fills both maps keyed by scene object id.
		/// </summary>
		public Dictionary<string, HashSet<string>> PreloadVisualStates { get; set; }

		public ChapterLoaderResult(string chapterName)
		{
			ChapterName = chapterName;
		}
	}
}
