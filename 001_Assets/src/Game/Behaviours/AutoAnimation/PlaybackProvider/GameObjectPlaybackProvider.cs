using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider
{
    public class GameObjectPlaybackProvider : IAnimationPlaybackProvider
    {
        private readonly Animation _animation;
        private readonly Transform _transform;

        public GameObjectPlaybackProvider(GameObject gameObject, Transform transform)
        {
            _animation = gameObject.GetComponent<Animation>();
            _transform = transform;
        }

        #region IAnimationPlaybackProvider Members

        public void PlayAnimation(AnimationClip clip, AnimationReference reference = null)
        {
            AssignAnimation(clip, reference);

            _animation.Play(clip.name);
        }

        public void CrossfadeAnimation(AnimationClip clip, float fadeLength, AnimationReference reference = null)
        {
            AssignAnimation(clip, reference);

            _animation.CrossFade(clip.name, fadeLength);
        }

        public float GetNormalizedTime(AnimationClip clip)
        {
            if (clip == null)
                return 0f;

            var state = _animation[clip.name];
            if (state != null)
                return state.normalizedTime;

            return 0f;
        }

        public float GetTime(AnimationClip clip)
        {
            if (clip == null)
                return 0f;

            var state = _animation[clip.name];
            if (state != null)
                return state.time;

            return 0f;
        }

        public void CompleteAnimation(AnimationClip clip)
        {
            _animation.RemoveClip(clip);
        }

        public void SetNoActiveAnimation()
        {
        }

        #endregion

        // the clip plays relative to the GameObject, so a referenced animation starts where its reference does
        private void AssignAnimation(AnimationClip clip, AnimationReference reference)
        {
            if (reference != null)
            {
                _transform.position = reference.GetReferencePosition(0f);
                _transform.rotation = reference.GetReferenceRotation(0f);
            }

            if (_animation.GetClip(clip.name) != null)
                _animation.RemoveClip(clip.name);

            _animation.AddClip(clip, clip.name);
            _animation[clip.name].wrapMode = WrapMode.ClampForever;
            _animation[clip.name].normalizedTime = 0f;
        }
    }
}
