/*
 * Turns per-frame requests (speed, walk angle, stand turn, speaking, focus) into Mecanim
 * parameters when Update runs, smoothing speed and direction over time. It answers questions about
 * the character's motion by checking the base layer's current state. Callers set the public fields
 * and call Update once per frame. A stand turn is a two-step handshake that keeps IsIdle false
 * until the animator has entered the StandTurn state.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Motion
{
    // Drives a character's Mecanim controller: the requests become animator parameters on Update, the motion state is read
    // back from the base layer's states.
    public class MecanimFacade
    {
        /// <summary>
        /// Change in focus weight per second: a full blend from 0 to 1 takes 0.5 s.
        /// </summary>
        private const float FOCUS_BLEND_PER_SECOND = 2.0f;

        public enum Gestures
        {
            None
        }

        public enum Postures
        {
            Default
        }

        public Animator Animator = null;
        public Gestures Gesture = Gestures.None;
        public Postures Posture = Postures.Default;
        public float Speed = 0.0f;
        public float WalkAngle = 0.0f;
        public float SpeedDamping = 0.2f;
        public float MoveDirDamping = 0.2f;
        public float TurnAroundThreshold = 0.8f;
        public float MoveUndersteerGradient = 0.5f;
        public bool ForcePreciseMatch = true;
        public bool Speaking = false;

        private float _speed = 0.0f;
        private float _moveDir = 0.0f;
        private float _standTurnAngle = 0.0f;
        private bool _standTurnRequested = false;
        private Vector3? _focusTarget = null;
        private float _focusWeight = 0.0f;

        // radians, turns the standing character on the spot
        public float StandTurnAngle
        {
            get { return _standTurnAngle; }
            set
            {
                _standTurnAngle = value;
                // The request stays pending until Update sees the StandTurn state, and IsIdle
                // reports false meanwhile.
                _standTurnRequested = true;
            }
        }

        public bool IsIdle
        {
            get { return !_standTurnRequested && IsStateActive("Base Layer.Idle"); }
        }

        // idle only once the legs have finished turning as well
        public bool IsIdleStrict
        {
            get { return IsIdle && !Animator.IsInTransition(0); }
        }

        public bool IsStopping
        {
            get { return IsStateActive("Base Layer.Stop Left Foot") || IsStateActive("Base Layer.Stop Right Foot"); }
        }

        public bool IsStandTurning
        {
            get { return IsStateActive("Base Layer.StandTurn"); }
        }

        public float MotionPerFrame
        {
            // Root-motion displacement of the last evaluated frame, in world units.
            get { return Animator.deltaPosition.magnitude; }
        }

        public float FocusWeight
        {
            get { return _focusWeight; }
        }

        public void SetFocusTarget(Vector3 target)
        {
            _focusTarget = target;
        }

        public void ClearFocusTarget()
        {
            _focusTarget = null;
        }

        public void Reset()
        {
            Speed = 0.0f;
            WalkAngle = 0.0f;
            // The damped _speed and _moveDir are kept, so the animator parameters fall back to
            // zero gradually over the next updates.
            _standTurnRequested = false;
        }

        public void Update()
        {
            float deltaTime = Time.deltaTime;
            // With no elapsed time (for instance at a time scale of zero), nothing is written and
            // the focus weight holds.
            if (Animator == null || deltaTime == 0)
                return;

            if (_standTurnRequested && IsStateActive("Base Layer.Idle"))
            {
                // Maps the angle to TurnDir in units of half turns: π/2 gives 0.5, and -π gives
                // -1.
                Animator.SetFloat("TurnDir", _standTurnAngle / Mathf.PI);
                Animator.SetBool("StandTurn", true);
            }
            else if (_standTurnRequested && IsStandTurning)
            {
                // Once the turn state is running, the bool is reset and the request counts as
                // served.
                Animator.SetBool("StandTurn", false);
                _standTurnRequested = false;
            }

            _speed = Damp(_speed, Speed, SpeedDamping, deltaTime);
            // Reduces the direction at higher speed: WalkAngle π/2, gradient 0.5 and damped speed
            // 1 give 0.5 × 0.5 = 0.25.
            float moveDir = WalkAngle / Mathf.PI * (1.0f - MoveUndersteerGradient * _speed);
            _moveDir = Damp(_moveDir, moveDir, MoveDirDamping, deltaTime);
            Animator.SetFloat("Speed", _speed);
            Animator.SetFloat("Dir", _moveDir);
            // Uses the raw Speed and WalkAngle, not the damped values; with the default threshold
            // of 0.8 the angle must exceed 144 degrees.
            Animator.SetBool("TurnAround", Speed > 0.0f && Mathf.Abs(WalkAngle) > TurnAroundThreshold * Mathf.PI);
            Animator.SetBool("Speaking", Speaking);

            _focusWeight = Mathf.MoveTowards(_focusWeight, _focusTarget.HasValue ? 1.0f : 0.0f, FOCUS_BLEND_PER_SECOND * deltaTime);
        }

        // moves the character towards the target over the rest of the current state
        public void MatchTarget(Vector3 position, Quaternion rotation, MatchTargetWeightMask mask)
        {
            Transform transform = Animator.transform;
            AnimatorStateInfo state = Animator.GetCurrentAnimatorStateInfo(0);
            // Time left in the base layer's current state; for a 2 s state at normalizedTime 0.5
            // this is 1 s.
            float remaining = (1.0f - state.normalizedTime) * state.length;
            // Fraction of the remaining gap to cover this frame: 0.02 s of 1 s gives 0.02. When
            // remaining is at most deltaTime or negative (normalizedTime above 1), r is 1 and the
            // target is reached at once.
            float r = remaining > Time.deltaTime ? Time.deltaTime / remaining : 1.0f;
            // ForcePreciseMatch ignores the mask and matches all axes and the rotation fully.
            Vector3 weight = ForcePreciseMatch ? Vector3.one : mask.positionXYZWeight;
            Vector3 delta = position - transform.position;
            transform.position += new Vector3(delta.x * weight.x, delta.y * weight.y, delta.z * weight.z) * r;
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, (ForcePreciseMatch ? 1.0f : mask.rotationWeight) * r);
        }

        private bool IsStateActive(string stateName)
        {
            // Checks only the current state of layer 0, so during a transition the state being
            // entered does not count yet.
            return Animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
        }

        private static float Damp(float current, float target, float damping, float deltaTime)
        {
            // Mathf.Lerp clamps its factor to 1. With deltaTime 0.02 and damping 0.2, the value
            // moves 10% of the way each frame; a damping of 0 or less snaps to the target.
            return damping > 0.0f ? Mathf.Lerp(current, target, deltaTime / damping) : target;
        }
    }
}
