/*
 * Plays arbitrary clips through two placeholder states, SpecialA and SpecialB, by overriding their
 * clips at runtime. Play replaces the clip in the current slot. Crossfade loads the new clip into
 * the other slot and fades to it, so the outgoing clip keeps playing during the blend.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
	public class SpecialAnimationHelper
	{
		private Animator _animator;
        private RuntimeAnimatorController _controller;
        private string[] states = { "SpecialA", "SpecialB" };
        private AnimationClip[] clips = new AnimationClip[2];
        private int currentIndex = 0;

		public SpecialAnimationHelper (Animator animator)
		{
			_animator = animator;
            _controller = animator.runtimeAnimatorController;
		}

        public void Play(AnimationClip clip)
        {
            clips[currentIndex] = clip;
            AssignClips();
            _animator.Play(states[currentIndex], 0, 0.0f);
            // Two zero-length updates make the new state take effect in this frame.
            _animator.Update(0f);
            _animator.Update(0f);
        }

        public void Crossfade(AnimationClip clip, float fadeTime)
        {
            if (clips[currentIndex] == null)
            {
                Play(clip);
                return;
            }

            // The fade time is divided by the outgoing clip's length, e.g. 0.5 s over a 2 s clip
            // gives 0.25.
            float fadeNormalized = fadeTime / clips[currentIndex].length;

            ++currentIndex;
            if (currentIndex >= states.Length)
                currentIndex = 0;

            clips[currentIndex] = clip;
            AssignClips();
            _animator.CrossFade(states[currentIndex], fadeNormalized, 0, 0f);
        }

        private void AssignClips()
        {
            // A fresh override is built from the original controller each time, and the running
            // state is restored at its normalized time so swapping controllers does not restart
            // playback.
            var overrider = new AnimatorOverrideController();
            overrider.runtimeAnimatorController = _controller;

            for (int i = 0; i < states.Length; ++i)
                overrider[states[i]] = clips[i];
            var prestate = _animator.GetCurrentAnimatorStateInfo(0);
            _animator.runtimeAnimatorController = overrider;
            _animator.Play(prestate.nameHash, 0, prestate.normalizedTime);
            _animator.Update(0f);
            _animator.Update(0f);
        }
	}
}
