/*
 * Serves a queue of requested animation clips as an IMecaDriver for an avatar. Queue appends
 * requests, and the head of the list supplies the current clip, fade time and reference. NextClip
 * drops the head only while another request waits, so the last clip stays current until Clear.
 * Every locomotion request reports false, stop is always requested and all movement values are
 * zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
	public class AnimationPlayback : IMecaDriver
	{
        public ISpeachProvider Speaker = null;

		private class AnimationRequest
		{
		    public AnimationClip Clip;
			public AnimationReference Reference;
			public float FadeTime;
			                       
			public AnimationRequest(AnimationClip clip, AnimationReference reference, float fadeTime)
			{
				Clip = clip;
				Reference = reference;
				FadeTime = fadeTime;
			}
		}
		
		private List<AnimationRequest> _queue = new List<AnimationRequest>();
        private AvatarController _ctrl = null;

        public AnimationPlayback(AvatarController avatarController)
        {
            _ctrl = avatarController;
        }

        public void Queue(AnimationClip clip, AnimationReference reference, float fadeTime = 0.0f)
		{
            _queue.Add(new AnimationRequest(clip, reference, fadeTime));
		}

        public void Clear()
        {
            _queue.Clear();
        }

        public AnimationClip CurrentClip
        {
            get { return _queue.Count > 0 ? _queue[0].Clip : null; }
        }

        public float CurrentClipFadeTime
		{
			get { return _queue.Count > 0 ? _queue[0].FadeTime : 0.0f; }
		}

        public AnimationReference Reference
        {
            get { return _queue.Count > 0 ? _queue[0].Reference : null; }
        }

		/// <summary>
		/// Queue state changes only through Queue, NextClip and Clear.
		/// </summary>
		public void Update()
		{
		}

        /// <summary>
        /// Returns false when zero or one request remains, leaving the queue unchanged.
        /// </summary>
        public bool NextClip()
        {
            if(_queue.Count > 1)
            {
                _queue.RemoveAt(0);
                return true;
            }
            return false;
        }
		
        /// <summary>
        /// A talk gesture is requested only when a speaker is set, no clip is queued and the
        /// speaker is talking.
        /// </summary>
        public bool IsTalkGestureRequested()
        {
            if (Speaker == null)
                return false;

			if(_queue.Count > 0)
				return false;
			
            // start talking gesture when necessary
            return Speaker.IsTalking;
        }
		
		public bool IsAnimationRequested()
        {
            return _queue.Count > 0;
        }
		
		public bool IsStandTurnRequested()
		{
			return false;
		}
		
		public bool IsTurnAroundRequested()
		{
			return false;
		}
		
		public bool IsWalkRequested()
		{
			return false;
		}
		
		public bool IsStepRequested()
		{
			return false;
		}
		
		public bool IsStopRequested()
		{
			return true;
		}
		
		public float MatchScale { get { return 1f; } }
		
		/// <summary>
		/// With a reference on the current request, the target pose is sampled at the avatar's
		/// normalized playback time of the current clip; otherwise both outputs are null.
		/// </summary>
		public bool IsMatchRequired(out Vector3? pos, out Quaternion? rot)
		{
			if(Reference != null)
			{
            	float normTime = _ctrl.GetAnimationNormalizedTime(CurrentClip);
				
				pos = Reference.GetNormalizedReferencePosition(normTime);
				rot = Reference.GetNormalizedReferenceRotation(normTime);
				return true;
			}
			pos = null;
			rot = null;
			return false;
		}
		
		public float Step { get { return 0; } }
		public float Strafe { get { return 0; } }
		public float MoveSpeed { get { return 0; } }
		public float MoveAngle { get { return 0; } }
    }
}
