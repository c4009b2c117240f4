/*
 * Drives a Unity Animator from an IMecaDriver through a per-frame state machine of Idle, Walk,
 * StandTurn, TurnAround, Stop and PlayAnimation. Update reads the driver's requests, switches
 * state, eases the Dir and Speed values and writes them to the animator. Single clips are played
 * by installing a fresh AnimatorOverrideController built on the controller captured when Animator
 * was assigned. The new clip goes in slot SpecialA and the previous clip in SpecialB, so
 * crossfades run between them. Update does nothing until Animator is set.
 */
using System;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
	using UnityPlugins.Game.Util;
	using UnityEngine;

	public class SimpleMecaWrapper : IMecaWrapper
	{
		/// <summary>
		/// Passed to _dir.Change only in Walk, StandTurn and TurnAround; the Idle and Stop calls
		/// leave it out.
		/// </summary>
		public float TurnDirChangePerSecond = 5;
		private MotionState _state = MotionState.Idle;
		private float _steerRatio = 1;

		public float SteerRatio
		{
			get { return _steerRatio; }
			set
			{ _steerRatio = value; }
		}

		private float _stepRatio = 8;

		public float StepRatio
		{
			get { return _stepRatio; }
			set
			{ _stepRatio = value; }
		}

		private AnimationClip _currentClip = null;
		private Animator _animator = null;
		private RuntimeAnimatorController _controller;
		/// <summary>
		/// Both eased values are written to the animator parameters Speed and Dir at the end of
		/// every Update that gets past the early returns.
		/// </summary>
		private ContinuousFloat _speed = new ContinuousFloat(0, 2);
		private ContinuousFloat _dir = new ContinuousFloat(0, 4);
		/// <summary>
		/// When false, a requested animation waits for CanLeaveIdle, which lets it start only once
		/// the current state has run to the end of its first loop.
		/// </summary>
		private bool _idleIsAbortable = true;

		public bool IdleIsAbortable
		{
			get { return _idleIsAbortable; }
			set { _idleIsAbortable = value; }
		}

		public Animator Animator
		{
			get { return _animator; }
			set
			{
				// Init runs only for a different animator, so _controller stays the original
				// controller, not a later override.
				if (_animator != value)
				{
					_animator = value;
					Init();
				}
			}
		}

		void Init()
		{
			_controller = _animator.runtimeAnimatorController;
		}

		/// <summary>
		/// Only clears references; the animator keeps whatever override controller PlayClip
		/// installed last.
		/// </summary>
		public void Destroy()
		{
			_animator = null;
			_currentClip = null;
			_controller = null;
		}

		public MotionState MotionState
		{
			get { return _state; }
			set
			{
				_state = value;

			}
		}


		public void Update(IMecaDriver driver)
		{
			float deltaTime = Time.deltaTime;
			// A paused frame (zero deltaTime) skips everything, including writing the floats.
			if (deltaTime == 0) return;
			if (_animator == null)
				return;

			// Requests are checked in priority order, and only the first match acts this frame.
			if (_state == MotionState.Idle)
			{
				if (driver.IsStandTurnRequested())
				{
					_state = MotionState.StandTurn;
				}
				else if (driver.IsWalkRequested())
				{
					_state = MotionState.Walk;
				}
				else if (driver.IsStepRequested())
				{
					Vector3? pos;
					Quaternion? rot;
					// A step request keeps Idle and only nudges the root toward the match target
					// at 0.1 units/s and 30 degrees/s; at deltaTime 0.02 that is 0.002 units and
					// 0.6 degrees.
					if (driver.IsMatchRequired(out pos, out rot))
					{
						Transform root = _animator.gameObject.transform;
						if (pos.HasValue)
						{
							float dist = Vector3.Distance(root.position, pos.Value);
							if (!Mathf.Approximately(dist, 0))
								root.position = Vector3.MoveTowards(root.position, pos.Value, deltaTime * 0.1f);
						}
						if (rot.HasValue)
						{
							float angle = Quaternion.Angle(root.rotation, rot.Value);
							if (!Mathf.Approximately(angle, 0))
								root.rotation = Quaternion.RotateTowards(root.rotation, rot.Value, deltaTime * 30);
						}
					}
				}
				else if (driver.IsAnimationRequested() && CanLeaveIdle(deltaTime))
				{
					_state = MotionState.PlayAnimation;
					PlayClip(driver.CurrentClip, driver.CurrentClipFadeTime);
				}
				else
				{
					_dir.Change(0, deltaTime);
					_speed.Change(0, deltaTime);
				}
			}
			else if (_state == MotionState.Walk)
			{
				if (driver.IsStopRequested())
				{
					_state = MotionState.Stop;
				}
				else if (driver.IsTurnAroundRequested())
				{
					_state = MotionState.TurnAround;
				}
				else
				{
					// Maps MoveAngle in degrees to about -1..1 at ±180, times SteerRatio: 90
					// degrees with ratio 1 gives a target of 0.5.
					_dir.Change(_steerRatio * driver.MoveAngle / 180.0f, deltaTime, TurnDirChangePerSecond);
					_speed.Change(driver.MoveSpeed, deltaTime);
				}
			}
			else if (_state == MotionState.StandTurn)
			{
				// Above 30 degrees Dir aims at full ±1; from 10 to 30 it scales by 6/180, so 20
				// degrees gives 0.667; at 10 or below it returns to Idle.
				if (Math.Abs(driver.MoveAngle) > 30)
				{
					float dir = Mathf.Sign(driver.MoveAngle);
					_dir.Change(dir, deltaTime, TurnDirChangePerSecond);
					_speed.Change(0, deltaTime);
				}
				else if (Math.Abs(driver.MoveAngle) > 10)
				{
					_dir.Change(6 * driver.MoveAngle / 180.0f, deltaTime, TurnDirChangePerSecond);
					_speed.Change(0, deltaTime);
				}
				else
					_state = MotionState.Idle;
			}
			else if (_state == MotionState.TurnAround)
			{
				// Above 60 degrees Dir aims at full ±1 with Speed held at zero; from 25 to 60 it
				// scales by 3/180 (45 gives 0.75) while Speed resumes; at 25 or below it goes back
				// to Walk.
				if (Math.Abs(driver.MoveAngle) > 60)
				{
					float dir = Mathf.Sign(driver.MoveAngle);
					_dir.Change(dir, deltaTime, TurnDirChangePerSecond);
					_speed.Change(0, deltaTime);
				}
				else if (Math.Abs(driver.MoveAngle) > 25)
				{
					_dir.Change(3 * driver.MoveAngle / 180.0f, deltaTime, TurnDirChangePerSecond);
					_speed.Change(driver.MoveSpeed, deltaTime);
				}
				else
					_state = MotionState.Walk;
			}
			else if (_state == MotionState.Stop)
			{
				_dir.Change(0, deltaTime);
				_speed.Change(0, deltaTime);
				float dist;
				Vector3? pos;
				Quaternion? rot;
				// MoveTowards lands exactly on the target once within one step of 0.5 units/s, so
				// the exact zero test ends the slide; with no match position, Stop ends when the
				// eased speed drops below 0.001.
				if (driver.IsMatchRequired(out pos, out rot) && pos.HasValue)
				{
					Transform root = _animator.gameObject.transform;

					dist = Vector3.Distance(root.position, pos.Value);
					if (dist == 0)
						_state = MotionState.Idle;
					else
						root.position = Vector3.MoveTowards(root.position, pos.Value, deltaTime * 0.5f);

				}
				else if (_speed.Value < 0.001f)
					_state = MotionState.Idle;
			}

			else if (_state == MotionState.PlayAnimation)
			{

				if (!driver.IsAnimationRequested())
				{
					_state = MotionState.Idle;

					// CrossFade takes its duration as a fraction of the current state, so 0.25 s
					// on a 2 s state becomes 0.125.
					float transition = (0.25f) / _animator.GetCurrentAnimatorStateInfo(0).length;
					_animator.CrossFade("Idle", transition, 0, 0);

					_currentClip = null;

				}
				else if (driver.CurrentClip != _currentClip || driver.NextClip())
				{
					PlayClip(driver.CurrentClip, driver.CurrentClipFadeTime);
				}
				else
				{
					Vector3? pos;
					Quaternion? rot;
					if (driver.IsMatchRequired(out pos, out rot))
					{
						Transform root = _animator.gameObject.transform;
						if (pos.HasValue)
						{
							float dist = Vector3.Distance(root.position, pos.Value);
							// Gaps over 0.1 units or 30 degrees snap at once; smaller ones ease in
							// at 0.1 units/s and 30 degrees/s.
							if (dist > 0.1)
								root.position = pos.Value;
							else if (!Mathf.Approximately(dist, 0))
								root.position = Vector3.MoveTowards(root.position, pos.Value, deltaTime * 0.1f);
						}
						if (rot.HasValue)
						{
							float angle = Quaternion.Angle(root.rotation, rot.Value);
							if (angle > 30)
								root.rotation = rot.Value;
							else if (!Mathf.Approximately(angle, 0))
								root.rotation = Quaternion.RotateTowards(root.rotation, rot.Value, deltaTime * 30);
						}
					}
				}
			}
			SetContinousFloats();
		}

		private bool CanLeaveIdle(float deltaTime)
		{
			if (_idleIsAbortable)
				return true;

			AnimatorStateInfo currInfo = _animator.GetCurrentAnimatorStateInfo(0);
			// True when this frame's step carries normalizedTime past 1: length 2 s and deltaTime
			// 0.02 add 0.01, so 0.995 passes. normalizedTime counts finished loops, so after one
			// full loop this stays true.
			float normalized = deltaTime / currInfo.length;

			return (currInfo.normalizedTime + normalized > 1.0f);
		}

		private void SetContinousFloats()
		{
			_animator.SetFloat("Dir", _dir.Value);
			_animator.SetFloat("Speed", _speed.Value);
		}

		public bool IsStateActive(String stateName)
		{
			return _animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
		}

		public float GetCurrentActiveStateNormalizedTime()
		{
			return _animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
		}

		public void PlayClip(AnimationClip clip, float fade = 0)
		{
			// Turns fade from seconds into a fraction of the current state. If less of the current
			// loop is left than the fade, it is cut to the remaining fraction: length 2 and
			// normalizedTime 1.6 leave 0.8 s, so a fade of 0.5 becomes 0.25 and a fade of 1.0
			// becomes 0.4.
			AnimatorStateInfo info = _animator.GetCurrentAnimatorStateInfo(0);
			if (fade > 0)
			{
				float length = info.length;
				float percent = Mathf.Repeat(info.normalizedTime, 1.0f);
				float timeLeft = length - percent * length;
				if (timeLeft < fade)
				{
					fade = 1.0f - percent;
				}
				else
					fade /= length;

			}

			// Building on _controller rather than on the active override stops overrides from
			// stacking, and the replaced override is destroyed once it is swapped out.
			AnimatorOverrideController old = _animator.runtimeAnimatorController as AnimatorOverrideController;
			AnimatorOverrideController animatorOverrideController = new AnimatorOverrideController();
			animatorOverrideController.runtimeAnimatorController = _controller;
			animatorOverrideController["SpecialA"] = clip;
			if (_currentClip != null)
				animatorOverrideController["SpecialB"] = _currentClip;

			_animator.runtimeAnimatorController = animatorOverrideController;

			if (old != null)
				GameObject.Destroy(old);
			if (fade == 0)
				_animator.Play("SpecialA", 0, 0);
			else
			{
				// Puts the outgoing state back at its former normalized time after the controller
				// swap, so the crossfade starts where playback was; Update(0) evaluates the
				// animator without advancing time.
				if (_currentClip != null)
					_animator.Play("SpecialB", 0, info.normalizedTime);
				else
					_animator.Play(info.nameHash, 0, info.normalizedTime);
				_animator.Update(0);
				_animator.Update(0);
				_animator.CrossFade("SpecialA", fade);
			}


			_animator.Update(0);
			_animator.Update(0);


			_currentClip = clip;

		}

		/// <summary>
		/// Returns 0 unless this clip is the one playing in PlayAnimation; during a transition it
		/// reads the incoming state, which holds the new clip.
		/// </summary>
		public float GetNormalizedTime(AnimationClip clip)
		{
			if (_state != MotionState.PlayAnimation)
				return 0;
			if (_currentClip != clip)
				return 0;
			AnimatorStateInfo info;
			if (_animator.IsInTransition(0))
				info = _animator.GetNextAnimatorStateInfo(0);
			else
				info = _animator.GetCurrentAnimatorStateInfo(0);
			return info.normalizedTime;
		}

		public float GetTime(AnimationClip clip)
		{
			if (_state != MotionState.PlayAnimation)
				return 0;
			if (_currentClip != clip)
				return 0;

			AnimatorStateInfo info;
			if (_animator.IsInTransition(0))
				info = _animator.GetNextAnimatorStateInfo(0);
			else
				info = _animator.GetCurrentAnimatorStateInfo(0);
			// normalizedTime includes finished loops, so this is total seconds played, not the
			// position within one loop.
			return info.normalizedTime * info.length;
		}


		#region IMecaWrapper Members


		public void SetPosture(String posture)
		{

		}

		#endregion
	}
}
