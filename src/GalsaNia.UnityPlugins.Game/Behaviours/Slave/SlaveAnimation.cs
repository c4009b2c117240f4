/*
 * Mirrors a master provider's animations onto the provider on this object. Awake subscribes to the
 * master's animation-started event. Each start plays the same-named clip here, a clip mapped by an
 * override, or both, and a coroutine copies the master's playback time onto it every frame until
 * the master stops.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

using UnityObject = UnityEngine.Object;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Slave
{
	[RequireComponent(typeof(AbstractAnimationProvider))]
	public class SlaveAnimation : MonoBehaviour
	{
		[System.Serializable]
		public class SlaveAnimationOverride
		{
			public AnimationClip targetAnimation;
			public string masterAnimationName;
		}


		public AbstractAnimationProvider master;
		/// <summary>
		/// Set only in Awake when a master is assigned; the event handler relies on it.
		/// </summary>
		private AbstractAnimationProvider _animation;

		public List<SlaveAnimationOverride> overrides;

		private void Awake ()
		{
			if (master == null) {
				Debug.LogWarning ("Unable to enable Slave Animation: Master is missing!", this);
			} else {
				_animation = GetComponent<AbstractAnimationProvider> ();
				master.RegisterAnimationStartedEvent (OnAnimationStarted);
			}
		}

		private void OnDestroy ()
		{
			if (master != null)
				master.UnregisterAnimationStartedEvent (OnAnimationStarted);
		}

		private void OnAnimationStarted (GameObject gameObject, AbstractAnimationProvider sender, string animationName)
		{
			if (_animation.HasAnimation (animationName)) {
				StopCoroutine ("PlayAnimationAsync");
				StartCoroutine (PlayAnimationAsync (animationName, animationName, sender));
			}

			// Find returns the first override whose master name matches, so earlier entries win
			// over later duplicates.
			SlaveAnimationOverride v = overrides.Find ((item) => {
				return item != null && item.masterAnimationName == animationName;
			});

			if (v != null) {
				StopCoroutine ("PlayAnimationAsync");
				StartCoroutine (PlayAnimationAsync (animationName, v.targetAnimation.name, sender));
			}
		}

		private IEnumerator PlayAnimationAsync (string masterName, string targetName, AbstractAnimationProvider master)
		{
			_animation.PlayAnimation (targetName, true);
			float masterTime;
			// Ends once the master stops playing masterName; yield return null resumes the loop on
			// the next frame.
			while (master.IsPlaying (masterName)) {
				masterTime = master.GetTime (masterName);
				_animation.ForceTime (targetName, masterTime);

				yield return null;
			}
		}
	}
}
