

/*
 * Contract for playing an AnimationClip, either directly or crossfaded over fadeLength, optionally
 * tied to an AnimationReference; it can also query the clip's raw or normalized time, complete the
 * clip, or mark that no animation is active.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider
{
    public interface IAnimationPlaybackProvider
    {
        void PlayAnimation(AnimationClip clip, AnimationReference reference = null);

        void CrossfadeAnimation(AnimationClip clip, float fadeLength, AnimationReference reference = null);
        
        float GetTime(AnimationClip clip);
        float GetNormalizedTime(AnimationClip clip);

        void CompleteAnimation(AnimationClip clip);

        void SetNoActiveAnimation();
    }
}
