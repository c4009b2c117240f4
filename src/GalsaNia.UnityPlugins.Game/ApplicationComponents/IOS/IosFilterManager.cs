/*
 * Lets specific scenes force their own quality level on iOS: Init registers the overrides, and
 * each quality filter pass looks up the currently loaded scene and, if it is listed, filters with
 * the override instead of the requested level.
 */
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.IOS
{
    class IosFilterManager : FilterManager
    {
        private Dictionary<string, QualityManager.QualityLevel> _overrides;
 
        public IosFilterManager(AbstractGameApplication application)
            : base(application)
        {
            _overrides = new Dictionary<string, QualityManager.QualityLevel>();
        }

        public override void Init()
        {
            base.Init();
            AddOverride("scenes_e02c01_isle_street", QualityManager.QualityLevel.Low);
            AddOverride("scenes_e04c01_isle_street", QualityManager.QualityLevel.Low);
        }

  
        public void AddOverride(string sceneId, GalsaNia.UnityPlugins.Game.ApplicationComponents.QualityManager.QualityLevel quality)
        {
            // Dictionary.Add throws on a repeated scene id, so calling Init twice or adding the
            // same scene again fails.
            _overrides.Add(sceneId, quality);
        }

        protected override void FilterByQualityTag(QualityManager.QualityLevel quality, FilterManager.FilterMap toFilter)
        {
            QualityManager.QualityLevel overrideQuality;
            // Looked up at filter time, so the override follows whichever level is loaded when
            // filtering runs.
            bool hasOverride = _overrides.TryGetValue(UnityEngine.Application.loadedLevelName, out overrideQuality);

            // override current quality
            if (hasOverride)
                quality = overrideQuality;

            base.FilterByQualityTag(quality, toFilter);
        }
    }
}
