/*
 * Moves a 2D sprite avatar along the x axis only and picks its walk, talk and idle animations.
 * Movement requests store a target position, a tolerance and a completion callback, then switch to
 * Walk. Update steps x toward the target at movementSpeed units per second. On arrival it returns
 * to Idle, applies any pending facing rotation and reports Success. Facing is shown by mirroring
 * localScale x according to _fliped. While idle, the speech provider's audio level chooses between
 * the Talk and Idle animations.
 */
using System;
using System.Linq;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.SceneObjects.Pathing;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character._2d
{
  public class AvatarController2d : MonoBehaviour, IAvatarController, ISpeachBehaviour
  {
		#region Private fields
		private const float MOVEMENT_SPEED = 1.6f;
        private ISpeachProvider _speechProvider;
        private Animator        _animator;
        #endregion

        #region Interface IAvatarController
        public bool IsMobile { get { return true; } }

        public bool IsIdle { get { return _currentState == MotionState.Idle; } }

        public bool IsWalking { get { return _currentState == MotionState.Walk; } }

        public void SetSpeechProvider(ISpeachProvider provider)
        {
            _speechProvider = provider;
        }

        public void SetEnabled(bool value)
        {
            enabled = value;
        }

        public void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public void Reset()
        {
        }

        public void StopMove()
        {
        }

        public float GetAvatarAngleViewSpace()
        {
            throw new NotImplementedException();
        }

        public float GetAnimationNormalizedTime(AnimationClip clip = null)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Interface IAvatarMotor
        public float GetDistanceToTarget()
        {
            // Only horizontal distance counts, e.g. avatar at x 1 and target at x 3.5 gives 2.5;
            // with no target it returns 0.
            if (_targetPosition != null)
                return Mathf.Abs(transform.position.x - _targetPosition.Value.x);
            else
                return 0;
        }

        public float GetTurnThreshold()
        {
            return 0;
        }

        public void MoveOnPath(Path path, float posTolerance,
            ApplicationActionCompleteCallback callback = null)
        {
            // Only the last node's position is used, so the avatar walks straight there; an empty
            // node list makes Last throw.
            _targetPosition = path.Nodes.Last().TargetPosition;
            _targetTolerance = posTolerance;
            _moveTargetCallback = callback;
            // A target at the same x counts as to the left and flips the sprite.
            if (_targetPosition.Value.x > transform.position.x)
                _fliped = false;
            else
                _fliped = true;

            _currentState = MotionState.Walk;
        }

        public void MoveOnPathForceMotion(Path path)
        {
            throw new NotImplementedException();
        }

        public void SetTargetRotation(Quaternion rot, float tolerance = 0)
        {
            // Stored only; Update applies it when the current walk ends, and tolerance is ignored.
            _targetRotation = rot;
        }

        public void SetTargetPosition(Vector3 pos)
        {
            // Does not change the motion state, so this alone does not start a walk.
            _targetPosition = pos;
        }

        public void SetTargetOrientation(Vector3 targetPosition, float tolerance = 0)
        {
            // Turns immediately, unlike SetTargetRotation, which waits for a walk to end.
            if (targetPosition.x > transform.position.x)
                _fliped = false;
            else
                _fliped = true;
        }

        public void MovePlayerDriven(IControllerAxisProvider axis, ApplicationActionCompleteCallback callback = null)
        {
            // Stick values within ±0.3 are a dead zone. Outside it, each call aims 0.1 units
            // ahead, so walking continues only while this is called repeatedly, e.g. x 2.0 with
            // stick 0.5 targets 2.1, clamped to minX..maxX.
            if (axis.QueryLeftStick().X > 0.30 )
            {
                _targetPosition = Clamp(new Vector3(transform.position.x + 0.1f, transform.position.y, transform.position.z));
                _targetTolerance = 0;
                _currentState = MotionState.Walk;
                _fliped = false;
                _moveTargetCallback = callback;

            }
            else if (axis.QueryLeftStick().X < -0.30 )
            {
                _targetPosition = Clamp(new Vector3(transform.position.x - 0.1f, transform.position.y, transform.position.z));
                _targetTolerance = 0;
                _currentState = MotionState.Walk;
                _fliped = true;
                _moveTargetCallback = callback;
            }
            else
                if(callback != null)
                    callback(ApplicationActionResult.Failed);
        }

        private Vector3 Clamp(Vector3 pos)
        {
            // Only x is limited; y and z pass through unchanged.
            return new Vector3(Mathf.Clamp(pos.x, minX, maxX), pos.y, pos.z);
        }

        public void SetPosture(string posture)
        {
            // Toggles the named animator bool, so two calls restore the original value.
            var p = _animator.GetBool(posture);
            _animator.SetBool(posture,!p);
        }
        #endregion

        #region Interface IMobileBehaviour
        public MotionState GetMotionState()
        {
            return MotionState.Idle;
        }

        public Vector3 GetPosition()
        {
            throw new NotImplementedException();
        }

        public Quaternion GetRotation()
        {
            throw new NotImplementedException();
        }

        public Vector3 GetForwardDir()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Private fields
        private MotionState                     _currentState       = MotionState.Idle;

        private Vector3?                        _targetPosition     = null;
        private Quaternion?                     _targetRotation     = null;
        private float                           _targetTolerance    = 0;
        private ApplicationActionCompleteCallback _moveTargetCallback = null;
       
        #endregion

        #region Update override

        public float movementSpeed = 0.8f;
        public bool adjustSpeechSpeed = true;
        public float minSpeechLevel = 0.025f;
        /// <summary>
        /// These bounds apply only to player-driven steps through Clamp; path and SetTargetPosition
        /// targets are not clamped.
        /// </summary>
        public float minX;
        public float maxX;
        bool _fliped = false;

        public void Update()
        {
            // Overwrites the whole local scale every frame, so any other scale on this transform
            // is replaced by ±1 on x and 1 on y and z.
            if(_fliped)
                transform.localScale = new Vector3(-1,1,1);
            else
                transform.localScale = new Vector3(1, 1, 1);


            if(_currentState == MotionState.Walk)
            {
                // Arrival is tested on x alone against the request's tolerance; a tolerance of 0
                // means walking until x matches exactly.
                if(Mathf.Abs((transform.position-_targetPosition.Value).x) >_targetTolerance)
                {

                    // MoveTowards never overshoots the target, e.g. speed 0.8 at 0.02 s per frame
                    // moves 0.016 units.
                    transform.position = new Vector3(Mathf.MoveTowards(transform.position.x, _targetPosition.Value.x, movementSpeed * Time.deltaTime), transform.position.y, transform.position.z);
                    _animator.Play("Walk", 0);
                    _animator.speed = 1;
                }
                else
                {
                    // State is cleared before the callback runs, so a callback that starts a new
                    // move is not undone afterwards.
                    _currentState = MotionState.Idle;
                    _targetPosition = null;
                    if (_targetRotation != null)
                    {
                        // Rotates the right vector; a negative x means the rotation faces left, so
                        // the sprite is flipped.
                        if((_targetRotation.Value*Vector3.right).x < 0)
                            _fliped = true;
                        else
                            _fliped = false;
                        _targetRotation = null;
                    }
                    if (_moveTargetCallback != null)
                    {
                        _moveTargetCallback(ApplicationActionResult.Success);
                    }
                }
            }
            // actual animation states idle/talk
            else if (_currentState == MotionState.Idle)
            {
                // Talking needs a provider, IsTalking and an audio level above minSpeechLevel;
                // otherwise the idle branch runs.
                if ( _speechProvider != null 
                    &&_speechProvider.IsTalking
                    && _speechProvider.GetCurrentAudioLevel() > minSpeechLevel)
                {
                    // Plays only when not already in the state, so the animation is not restarted
                    // every frame.
                    if(!_animator.GetCurrentAnimatorStateInfo(0).IsName("Talk"))
                        _animator.Play("Talk");

                    if (adjustSpeechSpeed)
                        _animator.speed = _speechProvider.GetCurrentAudioLevel()*15;
                }
                else
                {
                    if(!_animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                        _animator.Play("Idle");
                    _animator.speed = 1;
                }
            }

        }
        #endregion


  }
  /// <summary>
  /// Serializable so Unity can store it in inspector fields and lists.
  /// </summary>
  [Serializable]
  public class AnimationItem2d
  {
      public Sprite sprite;
      public float duration;
      public bool flipped = false;
  }

}
