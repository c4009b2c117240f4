/*
 * Plays named Mecanim states on this object's Animator, accepting only names listed in
 * animationNames. PlayAnimation starts a coroutine that jumps to the state, marks it as current
 * while it runs, and reports Success to the callback once layer 0 finishes one cycle. IsPlaying
 * and GetTime read that mark and layer 0. Awake caches the Animator, so it must run before any
 * playback. Visual states, preparation, origins and time forcing do nothing here.
 */
using System;
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	[RequireComponent( typeof( Animator ) )]
	public class SimpleMecanimAnimationController : AbstractAnimationProvider
	{
		private Animator _animator;
		private string _currentAnimation;
		public string[] animationNames;
		
		public void Awake()
		{
			_animator = GetComponent<Animator>();
		}
		
		#region IAnimationProvider Interface		
		
		public override void PrepareAnimation(string name, bool playTransitionAnimation = true)
		{
		}

		public override bool CanPlayAnimation(string name)
		{
			return HasAnimation(name);
		}
		
		public override void PlayAnimation(string name, bool force = false, ApplicationActionCompleteCallback onComplete = null)
		{
			if (HasAnimation(name))
				StartCoroutine(PlayAnimationAsync(name, onComplete));
		}

		/// <summary>
		/// Restarts the state on layer 0 at time 0. The zero-length updates apply it without
		/// advancing time, so the loop below checks the new state and not the previous one. A
		/// looping clip also ends the wait once normalizedTime reaches 1.
		/// </summary>
		IEnumerator PlayAnimationAsync(string name, ApplicationActionCompleteCallback onComplete = null)
		{
			_animator.Play(name, 0, 0f);
			_animator.Update(0f);
			_animator.Update(0f);
			_currentAnimation = name;
			while (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
				yield return null;
			_currentAnimation = null;
			if (onComplete != null)
				onComplete(ApplicationActionResult.Success);
		}

		public override bool GetAnimationOrigin(string animationName, out Vector3 pos, out Quaternion rot)
		{
			pos = Vector3.zero;
			rot = Quaternion.identity;
			return false;
		}
		
		#endregion
		
		#region IAnimation Interface
		
		public override bool HasAnimation(string animationName)
		{
			return Array.Exists(animationNames, n => n == animationName);
		}
		
		public override bool IsPlaying(string name)
		{
			return _currentAnimation == name;
		}
		
		public override float GetTime(string name)
		{
			// Gives seconds into layer 0's current state, whatever name is passed: a 2 s clip at
			// normalizedTime 0.25 gives 0.5.
			return _animator.GetCurrentAnimatorStateInfo(0).length * _animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
		}
		
		public override void ForceTime(string name, float t)
		{
		}

		public override IEnumerable<String> GetAnimations()
		{
			// Null entries in animationNames are skipped.
			foreach (var animationName in animationNames)
			{
				if (animationName != null)
				{
					yield return animationName;
				}
			}
		}

		public override void SetVisualState(string name, bool force, ApplicationActionCompleteCallback onComplete)
		{
		}

		public override string[] GetVisualStatesInfo()
		{
			return new string[0];
		}

		public override void RegisterVisualStateChangedEvent(VisualStateChangedEventHandler handler)
		{
		}
		#endregion
	}
}
