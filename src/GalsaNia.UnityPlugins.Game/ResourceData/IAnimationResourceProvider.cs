using System;
using System.Collections;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ResourceData
{
    /// <summary>
    /// Source of the character animations the ResourceManager hands to the auto animation controllers.
    /// </summary>
    public interface IAnimationResourceProvider
    {
        void SetEpisode(string episode);

        void UnloadAll();

        AnimationClip LoadAnimation(string animationName, AutoAnimationResourceInfo info);

        /// <summary>
        /// The clip is delivered through onLoaded rather than returned.
        /// </summary>
        bool LoadAnimationAsync(string animationName, AutoAnimationResourceInfo info, Action<AnimationClip> onLoaded);

        /// <summary>
        /// Returns an IEnumerator so it can run as a Unity coroutine.
        /// </summary>
        IEnumerator LoadAnimationBundleAsync(AutoAnimationResourceInfo info);
    }
}
