/*
 * Drives a SpriteRenderer as an animation provider, with sprites instead of clips. A one-shot
 * "animation" is a sprite found by its name and shown for a set duration while any Animator is
 * paused. Afterwards the sprite of the current visual state is restored. A visual state is either
 * "default", which hands the sprite back to the Animator, or a named sprite that is shown with the
 * Animator disabled. Timing and origin queries return fixed values.
 */
using System.Collections.Generic;

using UnityEngine;

using GalsaNia.Game.Core.Util;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character._2d
{
	[RequireComponent(typeof(SpriteRenderer))]
	public class AnimationController2d : AbstractAnimationProvider
	{
		/// <summary>
		/// Entries are keyed by their sprite's name, both for lookups and in GetAnimations.
		/// </summary>
		public List<AnimationItem2d> animations;
		public List<Sprite> visualStates;
		private SpriteRenderer _renderer;
		private Animator _animator;
		private string _currentVisualState;
		private EventUtil<VisualStateChangedEventHandler> _visualStateChanged = new EventUtil<VisualStateChangedEventHandler>();

		public void Awake()
		{
			_renderer = GetComponent<SpriteRenderer>();
			_animator = GetComponent<Animator>();
		}

		public override void PrepareAnimation(string name, bool playTransitionAnimation = true)
		{
		}

		/// <summary>
		/// This returns true for any name, even one with no entry. PlayAnimation then reports
		/// Failed.
		/// </summary>
		public override bool CanPlayAnimation(string name)
		{
			return true;
		}

		public override void PlayAnimation(string name, bool force = false, ApplicationActionCompleteCallback onComplete = null)
		{
			// Find returns the first entry whose sprite name matches, so duplicate names shadow
			// later entries.
			var item = animations.Find(a => a.sprite.name == name);
			if (item != null)
			{
				StartCoroutine(ShowSprite(item.sprite, item.duration, item.flipped, onComplete));
			}
			else
			{
				// With no match, Failed is reported at once and no coroutine is started.
				if (onComplete != null)
					onComplete(ApplicationActionResult.Failed);
			}
		}

		private System.Collections.IEnumerator ShowSprite(Sprite sprite, float duration, bool flip, ApplicationActionCompleteCallback onComplete = null)
		{
			// The Animator is optional here. If one exists it is paused so it does not overwrite
			// the one-shot sprite during the wait.
			var animator = GetComponent<Animator>();
			if (animator != null)
				animator.enabled = false;

			_renderer.sprite = sprite;
			yield return new WaitForSeconds(duration);

			if (animator != null)
				animator.enabled = true;

			// The state used is the one current when the wait ends. If a state change happened
			// during the wait, that later state is restored. For "default" a sprite is applied
			// only if one happens to have that name; otherwise the re-enabled Animator drives the
			// sprite.
			var s = visualStates.Find(a => a.name == _currentVisualState);
			if (s != null)
				_renderer.sprite = s;

			if (onComplete != null)
				onComplete(ApplicationActionResult.Success);
		}

		public override bool GetAnimationOrigin(string animationName, out Vector3 pos, out Quaternion rot)
		{
			pos = Vector3.zero;
			rot = Quaternion.identity;
			return false;
		}

		public override bool HasAnimation(string animationName)
		{
			return animations.Exists(item => item.sprite.name == animationName);
		}

		public override bool IsPlaying(string name)
		{
			return false;
		}

		public override float GetTime(string name)
		{
			return 0f;
		}

		public override void ForceTime(string name, float t)
		{
		}

		public override IEnumerable<string> GetAnimations()
		{
			foreach (var animation in animations)
			{
				yield return animation.sprite.name;
			}
		}

		public override void SetVisualState(string name, bool force = false, ApplicationActionCompleteCallback onComplete = null)
		{
			_currentVisualState = name;
			// The "default" path does not raise the visual-state-changed event. Only a named
			// sprite state does.
			if (name == "default")
			{
				_animator.enabled = true;
				if (onComplete != null)
					onComplete(ApplicationActionResult.Success);
			}
			else
			{
				var s = visualStates.Find(a => a.name == name);
				if (s != null)
				{
					_animator.enabled = false;
					_renderer.sprite = s;
					if (onComplete != null)
						onComplete(ApplicationActionResult.Success);

					// Handlers are invoked after onComplete has already run.
					_visualStateChanged.Invoke(this, name);
				}
				else if (onComplete != null)
					onComplete(ApplicationActionResult.Failed);
			}
		}

		public override string[] GetVisualStatesInfo()
		{
			List<string> states = new List<string>();
			// "default" comes first, followed by every visual state sprite name in list order.
			states.Add("default");
			foreach (var visualState in visualStates)
				states.Add(visualState.name);

			return states.ToArray();
		}

		public override void RegisterVisualStateChangedEvent(VisualStateChangedEventHandler handler)
		{
			_visualStateChanged += handler;
		}
	}
}
