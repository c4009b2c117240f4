/*
 * Loads character animation clips out of asset bundles held in an AnimationAssetBundleCollection.
 * The chapter and location of an AutoAnimationResourceInfo, both lowercased, select the bundle,
 * and the character and animation names select the clip inside it. SetEpisode and UnloadAll pass
 * straight through to the collection. LoadAnimationBundleAsync preloads a bundle so that a later
 * LoadAnimation can find it.
 */
using System;
using System.Collections;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ResourceData
{
    /// <summary>
    /// Handles loading, caching and access to all Asset Bundles
    /// that are not the main data asset bundles.  Namely this is
    /// the bundles for Character Animations which is supplied
    /// automatically
    /// </summary>
    public class AssetBundleAnimationResourceProvider : IAnimationResourceProvider
    {
        private AnimationAssetBundleCollection _bundles;

        public AssetBundleAnimationResourceProvider() {

            _bundles = new AnimationAssetBundleCollection();

        }

        public void SetEpisode(string episode)
        {
			_bundles.SetEpisode(episode);
		}

        public void UnloadAll()
        {
			_bundles.UnloadAll();
        }

        public AnimationClip LoadAnimation(string animationName, AutoAnimationResourceInfo info)
        {
            // For example, chapter "Ch1", location "Harbor", character "Hero" and animation "walk"
            // look in bundle ("ch1", "harbor") for the asset "Hero#walk". A missing bundle gives
            // null.
            AssetBundle bundle = _bundles.GetBundle(info.chapter.ToLower(), info.location.ToLower());
			if (bundle != null)
				return bundle.Load(info.character + "#" + animationName, typeof(AnimationClip)) as AnimationClip;
            else return null;
        }

        /// <summary>
        /// The load runs synchronously despite the name. onLoaded is called at once only when a
        /// clip is found, and false means the callback never ran.
        /// </summary>
        public bool LoadAnimationAsync(string animationName, AutoAnimationResourceInfo info, Action<AnimationClip> onLoaded) {
            AnimationClip clip = LoadAnimation(animationName, info);
            if (clip != null) {
                onLoaded(clip);
                return true;
            }
            return false;
        }

        public IEnumerator LoadAnimationBundleAsync(AutoAnimationResourceInfo info) {
            // The preload runs through the application's RunAsync, and this coroutine waits until
            // it finishes.
            yield return AbstractGameApplication.Instance.RunAsync(_bundles.PreloadBundleAsync(info.chapter.ToLower(), info.location.ToLower()));
        }
    }
}
