/*
 * Enables or disables parts of the scene to match the current shot, quality level and aspect
 * ratio, and records the result for later lookups. A new shot, a changed quality setting or a call
 * to OnQualityTagsChanged rebuilds the result from scratch. Each rebuild collects every ShotTag,
 * QualityTag and AspectRatioFilter component in the scene into a fresh map of per-object flags and
 * tells every QualityShaderReplacer the quality. It then switches the components of included and
 * excluded objects and their children on or off. IsValid answers from the most recent map.
 */
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    [RequireApplicationComponent(typeof(Config))]
    public class FilterManager : AbstractApplicationComponent
    {
        /// <summary>
        /// All three flags start true, so one filter pass can exclude an object without the other
        /// passes knowing about it; an object that has only a QualityTag stays valid for shot and
        /// aspect ratio.
        /// </summary>
        protected class FilterState
        {
            public bool ShotValid = true;
            public bool QualityValid = true;
            public bool AspectRatioValid = true;
        }

        /// <summary>
        /// Each setter creates the entry on first use, so any pass may be the first to touch an
        /// object. Included and Excluded test exact opposite conditions, so every key appears in
        /// exactly one of them.
        /// </summary>
        protected class FilterMap : Dictionary<GameObject,FilterState>
        {
            public void SetQualityValid(GameObject go, bool valid)
            {
                if(!ContainsKey(go))
                    Add(go, new FilterState());

                this[go].QualityValid = valid;
            }

            public void SetShotValid(GameObject go, bool valid)
            {
                if(!ContainsKey(go))
                    Add(go, new FilterState());

                this[go].ShotValid = valid;
            }

            public void SetARValid(GameObject go, bool valid)
            {
                if (!ContainsKey(go))
                    Add(go, new FilterState());

                this[go].AspectRatioValid = valid;
            }

            /// <summary>
            /// One false flag is enough to exclude, e.g. ShotValid true, QualityValid false,
            /// AspectRatioValid true puts the object here.
            /// </summary>
            public IEnumerable<GameObject> Excluded
            {
                get
                {
                    foreach (GameObject go in Keys)
                    {
                        FilterState state = this[go];

                        if (!state.QualityValid || !state.ShotValid || !state.AspectRatioValid)
                            yield return go;
                    }
                }
            }

            public IEnumerable<GameObject> Included
            {
                get
                {
                    foreach (GameObject go in Keys)
                    {
                        FilterState state = this[go];

                        if (state.QualityValid && state.ShotValid && state.AspectRatioValid)
                            yield return go;
                    }
                }
            }
        }

        /// <summary>
        /// Cached so that OnConfigChanged rebuilds only on a real quality change; FilterScene also
        /// passes it to the quality pass and to the shader replacers.
        /// </summary>
        QualityManager.QualityLevel _currentQuality;
        /// <summary>
        /// Null until a shot with an identifier arrives; every rebuild is skipped while it is null.
        /// </summary>
        ShotIdentifier _currentShot;

        /// <summary>
        /// Replaced as a whole by each rebuild; stays null until the first one.
        /// </summary>
        FilterMap _currentFilter;

        public FilterManager(AbstractGameApplication application)
            : base(application)
        {
        }

        public override void Init()
        {
            // cache the initial quality from the config
            _currentQuality = Application.Config.Data.Quality;

            base.Init();
        }

        public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig)
        {
            base.OnConfigChanged(oldConfig, newConfig);

            // Other config changes do not trigger a rebuild here.
            if (newConfig.Quality != _currentQuality)
            {
                _currentQuality = newConfig.Quality;

                if(_currentShot != null)
                    _currentFilter = FilterScene(_currentShot.specialCaseTags);
            }
        }

        public override void OnShotChanged(SceneCamera newShot)
        {
            base.OnShotChanged(newShot);

            // If the new shot has no identifier, the previous map stays in _currentFilter, so
            // IsValid keeps answering from the earlier shot.
            _currentShot = newShot.Identifier;

            if(_currentShot != null)
                _currentFilter = FilterScene(_currentShot.specialCaseTags);
        }

        // filters the scene again when quality tags change
        public void OnQualityTagsChanged()
        {
            if(_currentShot != null)
                _currentFilter = FilterScene(_currentShot.specialCaseTags);
        }

        /// <summary>
        /// Default state sets validity and a matching tag flips it. Example: Default Enabled with
        /// Tag "night" in the list gives false, and Default Disabled with the same tag gives true.
        /// </summary>
        void FilterByShotTag(List<string> speciaCaseTags, FilterMap toFilter)
        {
            UnityEngine.Object[] shotTags = UnityEngine.Object.FindObjectsOfType(typeof(ShotTag));
            for(int i = 0; i < shotTags.Length; ++i)
            {
                ShotTag shotTag = (ShotTag)shotTags[i];

                bool validByDefault = shotTag.Default == ShotTag.DefaultState.Enabled;
                // An empty Tag never inverts, so such a ShotTag always follows its default.
                bool shouldInverse = shotTag.Tag != "" && speciaCaseTags.Contains(shotTag.Tag);

                bool valid = shouldInverse ? !validByDefault : validByDefault;

                toFilter.SetShotValid(shotTag.gameObject, valid);
            }
        }

        /// <summary>
        /// Overridable; here each QualityTag object's flag is simply whether the tag supports the
        /// given level.
        /// </summary>
        protected virtual void FilterByQualityTag(QualityManager.QualityLevel quality, FilterMap toFilter)
        {
            UnityEngine.Object[] qTags = UnityEngine.Object.FindObjectsOfType(typeof(QualityTag));
            for (int i = 0; i < qTags.Length; ++i)
            {
                QualityTag qTag = (QualityTag)qTags[i];

                toFilter.SetQualityValid(qTag.gameObject, qTag.IsSupported(quality));
            }
        }

        void FilterByAspectRatio(string currentAR, FilterMap toFilter)
        {
            UnityEngine.Object[] ars = UnityEngine.Object.FindObjectsOfType(typeof(AspectRatioFilter));
            for (int i = 0; i < ars.Length; ++i)
            {
                AspectRatioFilter ar = (AspectRatioFilter)ars[i];

                toFilter.SetARValid(ar.gameObject, ar.IsSupported(currentAR));
            }
        }

        /// <summary>
        /// Runs on every rebuild, not only when quality changes.
        /// </summary>
        void ReplaceShaders(QualityManager.QualityLevel quality)
        {
            UnityEngine.Object[] objs = UnityEngine.Object.FindObjectsOfType(typeof(QualityShaderReplacer));
            for (int i = 0; i < objs.Length; ++i)
            {
                QualityShaderReplacer repl = (QualityShaderReplacer)objs[i];

                repl.SetQuality(quality);
            }
        }

        FilterMap FilterScene(List<string> speciaCaseTags)
        {
            string currentAR = Application.Config.GetCurrentAspectRatio();
            // Copied so that appending the aspect ratio does not grow the shot's own list on every
            // rebuild.
            List<string> shotAndQualityTags = speciaCaseTags.ToList();
            // With the current aspect ratio among the special tags, a ShotTag whose Tag equals
            // that ratio string is inverted as well.
            shotAndQualityTags.Add(currentAR);

            // A new map each time, so flags from an earlier shot never carry over.
            FilterMap toFilter = new FilterMap();

            FilterByShotTag(shotAndQualityTags, toFilter);
            FilterByQualityTag(_currentQuality, toFilter);
            FilterByAspectRatio(currentAR, toFilter);

            ReplaceShaders(_currentQuality);

            // Enabling runs before disabling and SetEnabled recurses into children, so an excluded
            // object nested under an included one, or the reverse, ends up disabled.
            foreach (GameObject go in toFilter.Included)
                SetEnabled(go, true);

            foreach (GameObject go in toFilter.Excluded)
                SetEnabled(go, false);

            return toFilter;
        }

        // toggles behaviours, renderers, emitters, colliders and projectors recursively
        void SetEnabled(GameObject go, bool enabled)
        {
            // Nearest identifier on the object itself or any ancestor.
            SceneObjectIdentifier sceneObjIdentifier = GetSceneObjectIdentifier(go);
            if (sceneObjIdentifier != null)
            {
                // objects inside a scene object whose state differs are left untouched
                if (sceneObjIdentifier.IsEnabled != enabled)
                {
                    return;
                }
            }

            // Also returns Transform and other types not checked below; those are left as they
            // are.
            UnityEngine.Object[] comps = go.GetComponents(typeof(Component));

            for (int i = 0; i < comps.Length; ++i)
            {
                Component comp = (Component)comps[i];

                // skip identifier
                if (comp is ShotTag || comp is QualityTag)
                    continue;

                // The type checks are independent, so each component is switched by whichever
                // checks it matches.
                if (comp is Behaviour) (comp as Behaviour).enabled = enabled;
                if (comp is Renderer) (comp as Renderer).enabled = enabled;
                if (comp is ParticleEmitter) (comp as ParticleEmitter).enabled = enabled;
                if (comp is Collider) (comp as Collider).enabled = enabled;
                if (comp is Projector) (comp as Projector).enabled = enabled;
            }

            // Each child repeats the identifier check, so a child under a scene object whose state
            // differs is skipped together with its own children.
            foreach (Transform t in go.transform)
                SetEnabled(t.gameObject, enabled);
        }

        /// <summary>
        /// Objects absent from the map, and every object before the first rebuild, count as valid.
        /// </summary>
        internal bool IsValid(GameObject obj)
        {
            if (_currentFilter != null && _currentFilter.ContainsKey(obj))
            {
                FilterState state = _currentFilter[obj];

                return state.QualityValid && state.ShotValid && state.AspectRatioValid;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Walks up the parent chain and returns null once it passes the root without finding one.
        /// </summary>
        private SceneObjectIdentifier GetSceneObjectIdentifier(GameObject go)
        {
            if (go.GetComponent<SceneObjectIdentifier>() != null)
            {
                return go.GetComponent<SceneObjectIdentifier>();
            }
            else if (go.transform.parent != null)
            {
                return GetSceneObjectIdentifier(go.transform.parent.gameObject);
            }

            return null;
        }
    }
}
