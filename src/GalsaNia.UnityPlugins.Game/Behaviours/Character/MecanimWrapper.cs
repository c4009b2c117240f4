/*
 * Drives a Unity Animator from an IMecaDriver, one Update call per frame. Update runs a
 * MotionState machine in which each state sets request bools and floats on the animator, then
 * waits until base layer 0 reports the matching state as active before clearing the bool and
 * moving on. After the state step it pushes the Dir and Speed values, the active posture bool and
 * the random idle and talk variation floats. PlayClip plays arbitrary clips by building an
 * AnimatorOverrideController over the controller captured when Animator was assigned. Update does
 * nothing until Animator is set.
 */
using System;
using System.Linq;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    public class MecanimWrapper : IMecaWrapper
    {
        /// <summary>
        /// Scales the driver's MoveAngle into the Dir parameter; with 1, an angle of 90 degrees
        /// gives 0.5.
        /// </summary>
        private float _steerRatio = 1;
        public float SteerRatio
        {
            get { return _steerRatio; }
            set { _steerRatio = value; }
        }

        /// <summary>
        /// Multiplies the driver's Strafe and Step before they are clamped to -1..1, so with 8 a
        /// step of 0.05 becomes 0.4 and anything from 0.125 up saturates at 1.
        /// </summary>
        private float _stepRatio = 8;
        public float StepRatio
        {
            get { return _stepRatio; }
            set { _stepRatio = value; }
        }

        private MotionState _state = MotionState.Idle;
        /// <summary>
        /// Base controller read when the animator is assigned; PlayClip always builds its override
        /// on this one, not on the override currently installed, so overrides never nest.
        /// </summary>
        private RuntimeAnimatorController _controller;
		/// <summary>
		/// Clip last passed to PlayClip and bound to SpecialA; the next PlayClip rebinds it to
		/// SpecialB so the outgoing animation keeps playing during the crossfade. Cleared when
		/// leaving PlayAnimation.
		/// </summary>
		private AnimationClip _currentClip = null;
        private Animator _animator = null;

        public Animator Animator
        {
            get { return _animator; }
            set
            {
                // Init runs only when a different animator is assigned, and re-reads the base
                // controller.
                if (_animator != value)
                {
                    _animator = value;
                    Init();
                }
            }
        }
        private void Init()
        {
            _controller = _animator.runtimeAnimatorController;
        }

        public void Destroy()
        {
            _animator = null;
            _controller = null;
            _currentClip = null;
        }

        /// <summary>
        /// Sources for Dir and Speed: transitions call Set to assign a value outright, and steady
        /// frames call Change with deltaTime.
        /// </summary>
        ContinuousFloat _speed = new ContinuousFloat(0, 1);
        ContinuousFloat _moveDir = new ContinuousFloat(0, 1.5f);

        /// <summary>
        /// Seconds until the next random idle weight shift, counted down only while the shift is
        /// enabled.
        /// </summary>
        float _nextWeightShiftRoll = 4;
        WeightShift _standWeight = new WeightShift(1f);

        /// <summary>
        /// Seconds until the next talk gesture roll, counted down the same way.
        /// </summary>
        float _nextTalkGestureRoll = 4;
        WeightShift _talkGesture = new WeightShift(4f);

        public MotionState MotionState
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// Name of the animator bool for the current posture; "" means none.
        /// </summary>
        string _currentActivePosture = "";

        /// <summary>
        /// Clears the previous posture bool before setting the new one, so at most one posture bool
        /// set here is true; passing "" only clears.
        /// </summary>
        public void SetPosture(string postureName)
        {
            if (_currentActivePosture != "")
                _animator.SetBool(_currentActivePosture, false);

            _currentActivePosture = postureName;
            if (_currentActivePosture != "")
                _animator.SetBool(_currentActivePosture, true);
        }

        public void Update(IMecaDriver driver)
        {
            // A zero deltaTime, as when time is paused, skips the whole frame, so no state changes
            // and no parameters are written.
            float deltaTime = Time.deltaTime;
            if (deltaTime == 0)
                return;

            if (_animator == null)
                return;

            // Read once before the state step, so talk gestures run in every state.
            bool talkGesture = driver.IsTalkGestureRequested();

            // Only the Idle branch with no transition requested can enable the idle weight shift,
            // and it follows the talk-gesture request.
            bool standWeightShift = false;
            // Idle checks requests in priority order: stand turn, walk, small step, then clip
            // playback.
            if (_state == MotionState.Idle)
            {
                if (driver.IsStandTurnRequested()) // Transition to StandTurn
                {
                    _state = MotionState.StartStandTurn;
                    _animator.SetBool("StandTurn", true);
                    // TurnDir is the angle as a fraction of 180 degrees, so -90 gives -0.5.
                    _animator.SetFloat("TurnDir", driver.MoveAngle / 180.0f);
                    _speed.Set(0);
                }
                else if (driver.IsWalkRequested()) // Transition to StartWalk
                {
                    _state = MotionState.StartWalk;
                    _animator.SetBool("StartWalk", true);
                    _animator.SetBool("StopWalk", false);
                    _animator.SetFloat("TurnDir", driver.MoveAngle / 180.0f);
                    _speed.Set(0);
                }
                else if (driver.IsStepRequested()) // Transition to SmallStep
                {
                    _state = MotionState.StartSmallStep;
                    UpdateStepStrafe(driver);

                    _animator.SetBool("SmallStep", true);
                }
                else if (driver.IsAnimationRequested()) // Transition to Animate
                {
                    _state = MotionState.PlayAnimation;
                    PlayClip(driver.CurrentClip, driver.CurrentClipFadeTime);
                }
                else
                {
                    standWeightShift = driver.IsTalkGestureRequested();
                    _moveDir.Change(_steerRatio * driver.MoveAngle / 180.0f, deltaTime);
                }

            }
            else if (_state == MotionState.StartSmallStep)
            {
                // Strafe and Step keep tracking the driver until a small-step state is entered;
                // SmallStep is then cleared so it does not retrigger once the animator is back in
                // Idle.
                UpdateStepStrafe(driver);

                if (IsStateActive("Base Layer.SmallStepLeft") || IsStateActive("Base Layer.SmallStepRight"))
                {
                    _state = MotionState.SmallStep;
                    _animator.SetBool("SmallStep", false);
                }
            }
            else if (_state == MotionState.SmallStep)
            {
                if (IsStateActive("Base Layer.Idle"))
                    _state = MotionState.Idle;
            }
            else if (_state == MotionState.StartStandTurn)
            {
                // The StandTurn bool stays set until the StandTurn state is actually active, so
                // the request cannot be lost before the animator acts on it.
                if (IsStateActive("Base Layer.StandTurn"))
                {
                    _state = MotionState.StandTurn; //something wrong with GetNextAnimatorStateInfo, IsInTransition
                    _animator.SetBool("StandTurn", false);
                }
            }
            else if (_state == MotionState.StandTurn)
            {
                if (IsStateActive("Base Layer.Idle"))
                {
                    _state = MotionState.Idle;
                }
            }
            else if (_state == MotionState.StartWalk)
            {
                //StartWalk is used to transition from idle into movement.
                _moveDir.Change(_steerRatio * driver.MoveAngle / 180.0f, deltaTime);
                // Speed is assigned directly, not eased, while the walk starts.
                _speed.Set(driver.MoveSpeed);

                if (IsStateActive("Base Layer.Move"))
                {
                    _state = MotionState.Walk;
                    _animator.SetBool("StartWalk", false);
                }
            }
            else if (_state == MotionState.Walk)
            {
                Vector3? position;
                Quaternion? rotation;

                // While a match is requested and no stop is, the transform snaps straight to the
                // target, and steering and speed are not updated that frame.
                if (!driver.IsStopRequested() && driver.IsMatchRequired(out position, out rotation))
                {
                    if (position.HasValue) _animator.transform.position = position.Value;
                    if (rotation.HasValue) _animator.transform.rotation = rotation.Value;
                }
                else if (IsStateActive("Base Layer.Move") && driver.IsTurnAroundRequested())
                {
                    _state = MotionState.StartTurnAround;
                    _animator.SetBool("TurnAround", true);
                }
                else if (IsStateActive("Base Layer.Stop Left Foot") || IsStateActive("Base Layer.Stop Right Foot"))
                {
                    _state = MotionState.Stop;
                    _animator.SetBool("StopWalk", false);
                }
                else
                {
                    _moveDir.Change(_steerRatio * driver.MoveAngle / 180.0f, deltaTime);
                    _speed.Change(driver.MoveSpeed, deltaTime);

                    bool stop = driver.IsStopRequested();
                    _animator.SetBool("StopWalk", stop);
                    // TurnDir is non-zero only while stopping, so the stop animation can use the
                    // final facing; during a walk it is held at 0.
                    _animator.SetFloat("TurnDir", stop ? driver.MoveAngle / 180.0f : 0);
                }
            }
            else if (_state == MotionState.Stop)
            {
                // Speed and Dir ease toward zero for the whole stop.
                _speed.Change(0, deltaTime);
                _moveDir.Change(0, deltaTime);

                float normalizedTime;
                if (driver.IsAnimationRequested())
                {
                    _state = MotionState.PlayAnimation;
                    PlayClip(driver.CurrentClip, driver.CurrentClipFadeTime);
                }
                else
                {
                    Vector3? position;
                    Quaternion? rotation;
                    if (driver.IsMatchRequired(out position, out rotation) && !driver.IsStepRequested())
                    {
                        normalizedTime = GetCurrentActiveStateNormalizedTime();
                        // The weight peaks at mid-animation and falls off as a parabola.
                        // Normalized time 0.5 gives 1 and 0.2 gives 1 - 6 * 0.09 = 0.46; beyond
                        // about 0.41 from the middle it clamps to 0, so matching happens only
                        // between about 0.09 and 0.91. MatchScale scales the result.
                        float match_weight = driver.MatchScale * Mathf.Clamp01(1 - 6 * Mathf.Pow(Math.Abs(normalizedTime - 0.5f), 2));
                        if (match_weight > 0)
                        {
                            var parent_transform = _animator.transform;
                            // At full weight the transform moves at most 0.3 units and 45 degrees
                            // per second toward the match target.
                            if (position.HasValue) parent_transform.position = Vector3.MoveTowards(parent_transform.position, position.Value, deltaTime * match_weight * 0.3f);
                            if (rotation.HasValue) parent_transform.rotation = Quaternion.RotateTowards(parent_transform.rotation, rotation.Value, deltaTime * match_weight * 45.0f);
                        }
                    }
                }

                // A walk request leaves Stop. A MoveAngle over 120 degrees either way turns around
                // first, so 150 turns around while 90 restarts the walk.
                if (driver.IsWalkRequested()) // Transition back to start walk
                {
                    if (Math.Abs(driver.MoveAngle) > 120)
                    {
                        _state = MotionState.StartTurnAround;
                        _animator.SetBool("TurnAround", true);
                    }
                    else
                    {
                        _state = MotionState.StartWalk;
                        _animator.SetBool("StartWalk", true);
                    }
                }
                else if (IsStateActive("Base Layer.Idle"))
                {
                    _state = MotionState.Idle;
                }
            }
            else if (_state == MotionState.StartTurnAround)
            {
                // Leaving the Move state is taken as the turn-around animation having begun.
                if (!IsStateActive("Base Layer.Move")) // something wrong with IsInTransition
                {
                    _state = MotionState.TurnAround;
                    _animator.SetBool("TurnAround", false);
                }
            }
            else if (_state == MotionState.TurnAround)
            {
                bool stop = driver.IsStopRequested();
                // Speed eases toward 0.6 throughout the turn.
                _speed.Change(0.6f, deltaTime);

                _animator.SetBool("StopWalk", stop);
                // The turn resolves by whichever base-layer state comes next: Move resumes
                // walking, Idle zeroes speed, and a stop-foot state hands over to Stop.
                if (IsStateActive("Base Layer.Move")) _state = MotionState.Walk;
                else if (IsStateActive("Base Layer.Idle"))
                {
                    _speed.Set(0);
                    _state = MotionState.Idle;
                }
                else if ((stop && IsStateActive("Base Layer.Stop Left Foot")) || IsStateActive("Base Layer.Stop Right Foot"))
                {
                    _state = MotionState.Stop;
                    _animator.SetBool("StopWalk", true);
                }
            }
            else if (_state == MotionState.PlayAnimation)
            {
                // When clip playback is no longer requested, the animator crossfades to Move or
                // Idle and forgets the clip.
                if (!driver.IsAnimationRequested())
                {
                    if (driver.IsWalkRequested())
                    {
                        _state = MotionState.StartWalk;
                        _animator.SetBool("StartWalk", true);
                        _animator.SetBool("StopWalk", false);
                        _animator.SetFloat("TurnDir", driver.MoveAngle / 180.0f);

                        // CrossFade takes a duration normalized to the current state's length, so
                        // 0.5 seconds over a 2-second state is 0.25.
                        float transition_duration = 0.5f / _animator.GetCurrentAnimatorStateInfo(0).length;

                        _animator.CrossFade("Move", transition_duration, 0, 0f);
                        _currentClip = null;
                        // Speed jumps straight to 1 instead of easing up from 0.
                        _speed.Set(1f);
                    }
                    else
                    {
                        _state = MotionState.Idle;

                        float transition_duration = 0.25f / _animator.GetCurrentAnimatorStateInfo(0).length;

                        _animator.CrossFade("Idle", transition_duration, 0, 0f);
                        _currentClip = null;
                    }
                }
                else if (driver.CurrentClip != _currentClip || driver.NextClip())
                {
                    PlayClip(driver.CurrentClip, driver.CurrentClipFadeTime);
                }
                else
                {
                    Vector3? position;
                    Quaternion? rotation;
                    // Position snaps when more than 0.2 units away and otherwise moves at 0.4 *
                    // MatchScale units per second. Rotation snaps beyond 30 degrees and otherwise
                    // turns at 30 * MatchScale degrees per second.
                    if (driver.IsMatchRequired(out position, out rotation))
                    {
                        var parent_transform = _animator.gameObject.transform;
                        if (position.HasValue)
                        {
                            float distance = Vector3.Distance(parent_transform.position, position.Value);

                            if (distance > .2f)
                                parent_transform.position = position.Value;
                            else if (!Mathf.Approximately(distance, 0))
                                parent_transform.position = Vector3.MoveTowards(parent_transform.position, position.Value, deltaTime * 0.4f * driver.MatchScale);
                        }
                        if (rotation.HasValue)
                        {
                            float diff = Quaternion.Angle(parent_transform.rotation, rotation.Value);

                            if (diff > 30)
                                parent_transform.rotation = rotation.Value;
                            else if (!Mathf.Approximately(diff, 0))
                                parent_transform.rotation = Quaternion.RotateTowards(parent_transform.rotation, rotation.Value, deltaTime * 30.0f * driver.MatchScale);
                        }
                    }
                }
            }


            // Runs after the state step in every state, so the parameters reflect this frame's
            // changes.
            SetContinousProperties();
            UpdateWeightShift(standWeightShift, deltaTime);
            UpdateTalkGestures(talkGesture, deltaTime);
        }

        /// <summary>
        /// When the countdown expires, rolls a gesture with intensity 0.25 to 1 and random sign, a
        /// delay of 3 to 5 and a speed of 0.75 to 1.5 for Shift. The next roll comes speed plus
        /// 0.75 to 1.5 seconds later.
        /// </summary>
        private void UpdateTalkGestures(bool enabled, float dt)
        {
            if (enabled)
            {
                _nextTalkGestureRoll -= dt;
                if (_nextTalkGestureRoll < 0)
                {
                    float delay = UnityEngine.Random.Range(3, 5f); // After this delay, talk gesture will roll again

                    float value;
                    if (UnityEngine.Random.value > 0.5) value = UnityEngine.Random.Range(0.25f, 1f);
                    else value = UnityEngine.Random.Range(-0.25f, -1f);

                    float speed = UnityEngine.Random.Range(.75f, 1.5f);

                    _talkGesture.Shift(value, delay, speed);

                    _nextTalkGestureRoll = speed + UnityEngine.Random.Range(.75f, 1.5f);
                }
            }
            else
            {
                // Resetting to 0 makes the first roll happen on the next enabled frame with a
                // positive deltaTime.
                _nextTalkGestureRoll = 0;
                _talkGesture.Relax(5f);
            }

            _talkGesture.Update(dt);

            _animator.SetFloat("SpeachIntensity", _talkGesture.Value);
        }

        /// <summary>
        /// Same scheme as talk gestures, with a value of -1 to 1, a delay of 1 to 3, a speed of 3
        /// to 5, and the next roll after speed plus 3 to 6 seconds.
        /// </summary>
        private void UpdateWeightShift(bool enabled, float dt)
        {
            if (enabled)
            {
                _nextWeightShiftRoll -= dt;
                if (_nextWeightShiftRoll < 0)
                {
                    float delay = UnityEngine.Random.Range(1f, 3); // After this delay, weight shift will roll again

                    float value = UnityEngine.Random.Range(-1f, 1f);
                    float speed = UnityEngine.Random.Range(3f, 5f);

                    _standWeight.Shift(value, delay, speed);
                    _nextWeightShiftRoll = speed + UnityEngine.Random.Range(3f, 6f);
                }
            }
            else
            {
                // Reset to 4, so no shift starts within the first 4 seconds after re-enabling.
                _nextWeightShiftRoll = 4;
                _standWeight.Relax(5);
            }

            _standWeight.Update(dt);

            _animator.SetFloat("IdleVariation", _standWeight.Value);
        }

        private void UpdateStepStrafe(IMecaDriver driver)
        {
            // For example, a Strafe of 0.2 times 8 is 1.6, clamped to 1.
            float strafe = Mathf.Clamp(driver.Strafe * _stepRatio, -1, 1);
            float step = Mathf.Clamp(driver.Step * _stepRatio, -1, 1);
            _animator.SetFloat("Strafe", strafe);
            _animator.SetFloat("Step", step);
        }

        private void SetContinousProperties()
        {
            _animator.SetFloat("Dir", _moveDir.Value);
            _animator.SetFloat("Speed", _speed.Value);

            // The posture bool is reasserted every frame, not only when SetPosture runs.
            if (_currentActivePosture != "")
                _animator.SetBool(_currentActivePosture, true);
        }

        /// <summary>
        /// Both helpers look only at base layer 0.
        /// </summary>
        public bool IsStateActive(string stateName) => _animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
        public float GetCurrentActiveStateNormalizedTime() => _animator.GetCurrentAnimatorStateInfo(0).normalizedTime;

		/// <summary>
		/// Plays clip on layer 0 through an override controller, optionally crossfading from
		/// whatever is playing; fade is given in seconds.
		/// </summary>
		public void PlayClip(AnimationClip clip, float fade=0)
		{
			var activeStateInfoBase=_animator.GetCurrentAnimatorStateInfo(0);
			// Layer 1 is captured only when there is a second layer and a posture is active;
			// otherwise the default info has nameHash 0 and the restore below is skipped.
			var activeStateInfoLayer=(_animator.layerCount>1 && _currentActivePosture!="")?_animator.GetCurrentAnimatorStateInfo(1):new AnimatorStateInfo();

			if (fade>0)
			{
				float length=activeStateInfoBase.length;
				float timeFraction=UnityEngine.Mathf.Repeat(activeStateInfoBase.normalizedTime, 1);
				if (length - timeFraction * length < fade) fade = 1 - timeFraction;
				else fade /= length;
			}

            var oldOverride = _animator.runtimeAnimatorController as AnimatorOverrideController;
			
            // The new override maps clip onto SpecialA and the previous clip onto SpecialB, so the
            // outgoing animation can keep playing from SpecialB.
            var newOverride = new AnimatorOverrideController() { runtimeAnimatorController = _controller };
			newOverride["SpecialA"] = clip;
			
            if (_currentClip != null) newOverride["SpecialB"] = _currentClip;
            
            _animator.runtimeAnimatorController = newOverride;
            
            // The replaced override is destroyed once the new one is installed.
            if (oldOverride != null) UnityEngine.GameObject.Destroy(oldOverride);

			// Without a fade the clip starts from its beginning at once.
			if (fade==0) _animator.Play("SpecialA", 0, 0);
			else
			{
				// Re-enters the outgoing animation at the normalized time captured before the
				// controller swap; the two zero-length updates apply that before the crossfade to
				// SpecialA starts.
				if (_currentClip!=null) _animator.Play("SpecialB", 0, activeStateInfoBase.normalizedTime);
				else _animator.Play(activeStateInfoBase.nameHash, 0, activeStateInfoBase.normalizedTime);
				_animator.Update(0);
				_animator.Update(0);
				_animator.CrossFade("SpecialA", fade);
			}

			// Restores the posture layer's state and time, so the controller swap does not restart
			// it.
			if (activeStateInfoLayer.nameHash!=0)
				_animator.Play(activeStateInfoLayer.nameHash, 1, activeStateInfoLayer.normalizedTime);
			_animator.Update(0);
			_animator.Update(0);

            // Recorded last, so the SpecialB binding above still used the previous clip.
            _currentClip = clip;
         
        }
        /// <summary>
        /// Returns 0 unless the given clip is the one playing. During a transition it reads the
        /// incoming state, and values above 1 count completed loops.
        /// </summary>
        public float GetNormalizedTime(AnimationClip clip)
		{
			if (_state != MotionState.PlayAnimation) return 0;
			if (_currentClip!=clip) return 0;
			AnimatorStateInfo stateInfo;
			if (_animator.IsInTransition(0)) stateInfo=_animator.GetNextAnimatorStateInfo(0);
			else stateInfo=_animator.GetCurrentAnimatorStateInfo(0);
			return stateInfo.normalizedTime;
        }
 		/// <summary>
 		/// Seconds into the clip; for example, normalized time 0.5 on a 4-second state gives 2.
 		/// </summary>
 		public float GetTime(AnimationClip clip)
		{
			if (_state != MotionState.PlayAnimation) return 0;
			if (_currentClip!=clip) return 0;
			AnimatorStateInfo stateInfo;
			if (_animator.IsInTransition(0)) stateInfo=_animator.GetNextAnimatorStateInfo(0);
			else stateInfo=_animator.GetCurrentAnimatorStateInfo(0);
			return stateInfo.normalizedTime*stateInfo.length;
		}
	}
}
