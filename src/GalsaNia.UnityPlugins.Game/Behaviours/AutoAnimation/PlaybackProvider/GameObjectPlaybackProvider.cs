/*
 * Adds a step to legacy playback: it first places the given transform at the reference's starting
 * pose, then lets the base class play or crossfade the clip.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider
{
    /// <summary>
    /// Plays the GameObject's legacy animations; the clip plays relative to the GameObject, so a referenced animation
    /// starts where its reference does.
    /// </summary>
    public class GameObjectPlaybackProvider : LegacyPlaybackProvider, IAnimationPlaybackProvider
    {
        private readonly Transform _transform;

        public GameObjectPlaybackProvider(GameObject gameObject, Transform transform)
            : base(gameObject.GetComponent<Animation>())
        {
            // The moved transform is passed in separately and need not belong to the GameObject
            // whose Animation component plays the clip.
            _transform = transform;
        }

        /// <summary>
        /// These methods hide the base methods rather than override them, so a call through a
        /// LegacyPlaybackProvider-typed reference plays the clip without moving the transform.
        /// </summary>
        public new void PlayAnimation(AnimationClip clip, AnimationReference reference = null)
        {
            MoveToReference(reference);
            base.PlayAnimation(clip, reference);
        }

        public new void CrossfadeAnimation(AnimationClip clip, float fadeLength, AnimationReference reference = null)
        {
            MoveToReference(reference);
            base.CrossfadeAnimation(clip, fadeLength, reference);
        }

        private void MoveToReference(AnimationReference reference)
        {
            if (reference != null)
            {
                // Uses the pose at time 0, the first sample; without a reference the transform
                // stays where it is.
                _transform.position = reference.GetReferencePosition(0f);
                _transform.rotation = reference.GetReferenceRotation(0f);
            }
        }
    }
}
