/*
 * Applies a per-scene quality level when filtering on consoles. Init runs the base setup, then
 * fills a table that maps scene names to a forced quality level. FilterByQualityTag looks up the
 * name of the currently loaded level in that table and passes the forced level to the base filter
 * when found, otherwise the requested one. The table is read only at filter time, so overrides
 * added after Init still apply on the next filter pass.
 */
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Consoles
{
	public class ConsolesFilterManager : FilterManager 
	{
		/// <summary>
		/// Keyed by the exact scene name that loadedLevelName returns; the default string comparer
		/// makes lookups case-sensitive.
		/// </summary>
		private Dictionary<string, QualityManager.QualityLevel> _overrides;

		public ConsolesFilterManager(AbstractGameApplication application) : base(application)
		{
			_overrides = new Dictionary<string, QualityManager.QualityLevel>();
		}

		public override void Init()
		{
			base.Init ();
			// Each call below goes through Dictionary.Add, so running Init twice on one instance
			// throws on the first repeated name.
			AddOverride("scenes_e02c01_isle_street", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e03c02_city_streetcutified", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e04c01_isle_street", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e04c02_isle_observatory", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e04c02_isle_streetcutified", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e04c02_mary_interior", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e04c03_isle__observatory", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e05c01_village_overview", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e05c01_village_square", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e05c01_village_wood01", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e05c01_village_wood02", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e05c01_village_wood03", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e05c01_village_wood04", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e05c01_village_wooddeep", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e05c01_village_wooddeeper", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e05c01_village_wooddig", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e05c01_village_woodheart", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e05c01_village_woodtrap", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e05c02_castle_courtyard", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e05c02_village_square", QualityManager.QualityLevel.Low);
			AddOverride("scenes_e05c02_village_woodtrap", QualityManager.QualityLevel.Low);
		}
		/// <summary>
		/// Throws ArgumentException for a scene name already registered and ArgumentNullException
		/// for a null one.
		/// </summary>
		public void AddOverride(string sceneId, QualityManager.QualityLevel quality)
		{
			_overrides.Add(sceneId, quality);
		}

		protected override void FilterByQualityTag(QualityManager.QualityLevel quality, FilterMap toFilter)
		{
			QualityManager.QualityLevel overrideQuality;
			// For example, with High requested while scenes_e05c01_village_square is loaded,
			// filtering runs as Low; in a scene not in the table it runs as High.
			if (_overrides.TryGetValue(UnityEngine.Application.loadedLevelName, out overrideQuality))
				base.FilterByQualityTag(overrideQuality, toFilter);
			else
				base.FilterByQualityTag(quality, toFilter);


		}
	}
}
