/*
 * Passes IAnimationPlaybackProvider calls through to an AvatarController. Finishing the special
 * animation maps to SpecialAnimationDone, and CompleteAnimation has no body.
 */
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider
{
	public class AvatarPlaybackProvider : IAnimationPlaybackProvider
	{
		private AvatarController _avatarController;

		public AvatarPlaybackProvider(AvatarController avatarController)
		{
			_avatarController = avatarController;
		}

		public void PlayAnimation(AnimationClip clip, AnimationReference reference = null)
		{
			// The optional reference is forwarded unchanged, null included.
			_avatarController.PlayAnimation(clip, reference);
		}

		public void CrossfadeAnimation(AnimationClip clip, float fadeLength, AnimationReference reference = null)
		{
			_avatarController.CrossfadeAnimation(clip, fadeLength, reference);
		}

		public float GetNormalizedTime(AnimationClip clip)
		{
			return _avatarController.GetAnimationNormalizedTime(clip);
		}

		public float GetTime(AnimationClip clip)
		{
			return _avatarController.GetAnimationTime(clip);
		}

		public void CompleteAnimation(AnimationClip clip)
		{

		}

		/// <summary>
		/// Ending the active animation is reported to the controller as its special animation being
		/// done.
		/// </summary>
		public void SetNoActiveAnimation()
		{
			_avatarController.SpecialAnimationDone();
		}
	}
}
