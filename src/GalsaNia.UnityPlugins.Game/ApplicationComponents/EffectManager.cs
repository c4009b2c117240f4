/*
 * Keeps one instance of each image effect type, created on first request, and switches a set of
 * registered ImageEffects targets on or off to match. RetrieveEffect is the only place effects are
 * created: it initializes each new instance and then calls UpdateTargets. UpdateTargets counts the
 * effects that support the current quality and enables a target only if that count is non-zero and
 * the target is interested in the effects. Init must run before any effect lookup, because it
 * creates the dictionary. Targets register themselves and are dropped on every scene change;
 * OnSceneChanged hands this manager out to the behaviours again.
 */
using System;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.PostFX;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.Config;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public class EffectManager : AbstractApplicationComponent
    {
        /// <summary>
        /// Keyed by the concrete effect type, so each type has at most one instance. Null until
        /// Init runs.
        /// </summary>
        private Dictionary<Type, ImageEffectImplementation> imageEffects;
        private HashSet<ImageEffects> targets;
		/// <summary>
		/// Number of effects whose IsSupported passes at the last quality given to UpdateTargets;
		/// CheckSupport is not part of this count.
		/// </summary>
		private int _supportedEffects = 0;

		public EffectManager(AbstractGameApplication application) : base(application) { targets = new HashSet<ImageEffects>(); }

        public IEnumerable<ImageEffectImplementation> RetrieveEffects()
        {
            return imageEffects.Values;
        }

        public void PlayEffectAnimation<T>(System.Object _dreamEffectParameters, float TweenDuration, AnimationFinishedCallback callback) where T : ImageEffectImplementation, new()
        {
            ImageEffectImplementation effect = RetrieveEffect<T>();
            effect.PlayAnimation(_dreamEffectParameters, TweenDuration, callback);
        }

        public bool IsEffectSupported<T>() where T : ImageEffectImplementation, new()
        {
            ImageEffectImplementation effect = RetrieveEffect<T>();
            return effect.CheckSupport();
        }

        internal bool IsEffectSupportedByQuality<T>(QualityManager.QualityLevel quality) where T : ImageEffectImplementation, new()
        {
            ImageEffectImplementation effect = RetrieveEffect<T>();
            // Both checks must pass: CheckSupport from the effect itself, and IsSupported for the
            // given quality level.
            return effect.CheckSupport() && effect.IsSupported(quality);
        }

		private T RetrieveEffect<T>() where T : ImageEffectImplementation, new()
        {
            Type type = typeof(T);

            ImageEffectImplementation effect;
            if(imageEffects.TryGetValue(type, out effect))
                return effect as T;

            T instance = new T();
            imageEffects.Add(type, instance);
            // Init runs only after the effect is in the dictionary, and UpdateTargets runs after
            // both, so the new effect is part of the count and of what targets are asked about.
            instance.Init();
			UpdateTargets(Application.QualityManager.CurrentQuality);
			return instance;
        }

        public override void Init()
        {
            imageEffects = new Dictionary<Type, ImageEffectImplementation>();
			RetrieveEffect<AntiAlias>().Enabled = true;
            SetComponentBehaviours<EffectManager>(this);
            
            base.Init();
        }

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            // The old instances are discarded, so the next lookup of any effect type creates and
            // initializes a fresh one; AntiAlias is recreated right away with Enabled set.
            imageEffects.Clear();
            RetrieveEffect<AntiAlias>().Enabled = true;
        }

        public override void OnSceneChange(SceneChangeRequest request)
        {
            targets.Clear();
        }

        public override void OnSceneChanged(SceneChangeRequest request)
        {
            SetComponentBehaviours<EffectManager>(this);
        }

        public override void OnConfigChanged(ConfigData oldConfig, ConfigData newConfig)
        {
            base.OnConfigChanged(oldConfig, newConfig);
            // Targets are only re-evaluated when the quality level itself changes, not on other
            // config changes.
            if (oldConfig.Quality != newConfig.Quality)
                UpdateTargets(newConfig.Quality);
        }

		public void OnEffectOverrideChanged()
        {
			UpdateTargets(Application.QualityManager.CurrentQuality);
        }

		private void UpdateTargets(QualityManager.QualityLevel quality)
        {
            _supportedEffects = 0;

            foreach (var imageEffect in imageEffects.Values)
	        {
				if (imageEffect.IsSupported(quality)) _supportedEffects++;
	        }

            foreach (var target in targets)
            {
                // With no supported effects, every target is switched off without asking it. For
                // example, if 3 effects exist and 1 passes at this quality, the count is 1 and
                // each target follows its own IsInterestedInEffects answer.
                if (_supportedEffects == 0)
                {
                    target.enabled = false;
                }
                else
                {
                    target.enabled = target.IsInterestedInEffects(imageEffects.Values);
                }
            }
            Debug.Log(string.Format("Image effects at quality {0}: {1} of {2} supported", quality, _supportedEffects, imageEffects.Count));
        }

        internal void RegisterTarget(ImageEffects target)
        {
            targets.Add(target);
            // A target can register before Init has created the dictionary; it is then added to
            // the set but its enabled flag is left as it is until the next UpdateTargets.
            if (imageEffects != null)
				target.enabled = _supportedEffects > 0 && target.IsInterestedInEffects(imageEffects.Values);
        }

        internal void DeregisterTarget(ImageEffects imageEffects)
        {
            if (targets.Contains(imageEffects))
                targets.Remove(imageEffects);
        }
    }
}
