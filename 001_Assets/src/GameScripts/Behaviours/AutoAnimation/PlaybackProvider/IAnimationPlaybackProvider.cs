using GalsaNia.Game.Core.GameComponents.Model;
using GalsaNia.Game.Core.Messaging.GUI;


using UnityEngine;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine.EventSystems;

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
