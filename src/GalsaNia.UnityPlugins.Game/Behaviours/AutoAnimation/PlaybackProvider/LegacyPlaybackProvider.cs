/*
 * Drives Unity's legacy Animation component behind the playback-provider interface. Play and
 * crossfade both first re-register the clip under its own name, with clamp-forever wrapping and
 * its time reset to zero, then start it by that name. Completing an animation removes the clip
 * again. The time queries read the state stored under the clip's name and fall back to zero.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider
{
    public class LegacyPlaybackProvider : IAnimationPlaybackProvider
    {
        private readonly Animation _legacyComponent;

        public LegacyPlaybackProvider(Animation animation)
        {
            _legacyComponent = animation;
        }

        #region IAnimationPlaybackProvider Members

        public void PlayAnimation(AnimationClip clip, AnimationReference reference = null)
        {
            // The clip must be registered before Play can find it by name.
            AssignAnimation(clip);

            _legacyComponent.Play(clip.name);
        }

        public void CrossfadeAnimation(AnimationClip clip, float fadeLenght, AnimationReference reference = null)
        {
            AssignAnimation(clip);

            _legacyComponent.CrossFade(clip.name, fadeLenght);
        }

        public float GetNormalizedTime(AnimationClip clip)
        {
            if (clip == null)
                return 0f;

            // The lookup is by name, so a different clip that shares the name answers for this
            // one.
            var state = _legacyComponent[clip.name];
            if (state != null)
                return state.normalizedTime;

            return 0f;
        }

        public float GetTime(AnimationClip clip)
        {
            if (clip == null)
                return 0f;

            var state = _legacyComponent[clip.name];
            if (state != null)
                return state.time;

            return 0f;
        }

        public void CompleteAnimation(AnimationClip clip)
        {
            RemoveAnimation(clip);
        }

        #endregion

        private void AssignAnimation(AnimationClip clip)
        {
            // Removing any clip already stored under this name lets the newly passed clip replace
            // it instead of clashing with it.
            if (_legacyComponent.GetClip(clip.name) != null)
                _legacyComponent.RemoveClip(clip.name);

            _legacyComponent.AddClip(clip, clip.name);
            // ClampForever holds the last frame once the clip ends instead of looping or stopping.
            _legacyComponent[clip.name].wrapMode = WrapMode.ClampForever;
            _legacyComponent[clip.name].normalizedTime = 0f;
        }

        private void RemoveAnimation(AnimationClip clip)
        {
            _legacyComponent.RemoveClip(clip);
        }

        #region IAnimationPlaybackProvider Members


        public void SetNoActiveAnimation()
        {
        }

        #endregion
    }
}
