/*
 * Steers an avatar toward a requested position, orientation or facing point, and reports the
 * chosen way to get there through the IMecaDriver queries. Callers set targets with SetPosition,
 * SetRotation or SetOrientationTarget. Each Update measures the horizontal distance and yaw error
 * against the AvatarController and picks StandTurn, SmallStep, Morph or None. None clears every
 * target, so later Updates return early until a new target is set. Step and Strafe give the
 * remaining offset in the avatar's local frame, and MoveAngle gives the yaw error captured by the
 * last Update.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    public class TargetMatching : IMecaDriver
    {

        /// <summary>
        /// Explicit target rotation. DeltaRotation uses it in preference to _rotTarget when both
        /// are set.
        /// </summary>
        private Quaternion? _rot=null;
        private Vector3? _pos=null;
        /// <summary>
        /// World point the avatar should face. Only its horizontal direction from the avatar is
        /// used.
        /// </summary>
        private Vector3? _rotTarget=null;
        private AvatarController _ctrl;
        /// <summary>
        /// Signed yaw error in degrees, from -180 to 180, written by Update and read through
        /// MoveAngle.
        /// </summary>
        private float _angle;

        public TargetMatching(AvatarController avatarController)
        {
            _ctrl = avatarController;
        }

        public bool IsRequested
        {
            get
            {
                return _rot.HasValue || _pos.HasValue || _rotTarget.HasValue;
            }
        }

        /// <summary>
        /// Resets the targets and the strategy. _targetAngleTolerance is left as it was.
        /// </summary>
        public void Clear()
        {
            _rot = null;
            _pos = null;
            _rotTarget = null;
            _strategy= MatchingStrategy.None;
        }

        private enum MatchingStrategy
        {
            None, Morph, StandTurn, SmallStep
        }

        private MatchingStrategy _strategy = MatchingStrategy.None;

        /// <summary>
        /// Rotates the world offset by the inverse of the current rotation, so z is the distance
        /// ahead of the avatar and x is the distance to its side.
        /// </summary>
        public Vector3 LocalDeltaPos
        {
            get
            {
                return Quaternion.Inverse(_ctrl.GetRotation()) * DeltaPos;
            }
        }

        public Vector3 DeltaPos
        {
            get
            {
                if (_pos.HasValue)
                {
                    Vector3 pos = _pos.Value - _ctrl.GetPosition();
                    // Height is dropped so that vertical differences never count toward
                    // PositionalError, Step or Strafe.
                    pos.y=0;
                    return pos;
                }
                else 
                    return Vector3.zero;
            }
        }

        public float DeltaRotationAngle
        {
            get
            {
                return Math.Abs(Mathf.DeltaAngle(0, DeltaRotation.eulerAngles.y));
            }
        }

        public Quaternion DeltaRotation
        {
            get
            {
                if (_rot.HasValue)
                {
                    // This is the world-space rotation that carries the current rotation onto
                    // _rot, because res * current = _rot.
                    var res = _rot.Value * Quaternion.Inverse(_ctrl.GetRotation());

                    return res;
                }
                else if (_rotTarget.HasValue)
                {
                    Vector3 fwdDir = _ctrl.GetForwardDir();
                    Vector3 targetDir = _rotTarget.Value - _ctrl.GetPosition();
                    targetDir.y=0;
                    // Yaw from the current forward toward the flattened direction to the target
                    // point.
                    Quaternion deltaRot = Quaternion.FromToRotation(fwdDir,targetDir);
                    return deltaRot;
                }
                else
                    return Quaternion.identity;
            }
        }


        public void SetOrientationTarget(Vector3 targetPosition)
        {
            _rotTarget = targetPosition;
            // A new facing target resets the tolerance, so SetRotationTolerance must be called
            // after it.
            _targetAngleTolerance = 0f;
        }

        /// <summary>
        /// Degrees. It only raises the 15° stand-turn threshold, and that threshold is used only
        /// once the position error is 0.15 or less.
        /// </summary>
        float _targetAngleTolerance;

        public void SetRotationTolerance(float angle)
        {
            _targetAngleTolerance =  angle;
        }

        public void SetRotation (Quaternion rot)
        {
            _rot = rot;
            _targetAngleTolerance = 0f;
        }

        public void SetPosition (Vector3 pos)
        {
            _pos = pos;
        }

        public void Update()
        {
            if (!IsRequested)
                return;
            
            
            // Example: 0.3 away and 40° off gives StandTurn. 0.3 away and 10° off gives SmallStep.
            // 0.1 away and 20° off, with a tolerance of 30, checks against 30 and so falls through
            // to the idle test; if the avatar is idle the strategy becomes None.
            if (PositionalError > 0.15f && RotationalError > 25)
                _strategy= MatchingStrategy.StandTurn;
            else if (PositionalError > 0.15f)
                _strategy = MatchingStrategy.SmallStep;
            else if (RotationalError > Math.Max(15f, _targetAngleTolerance))
                _strategy = MatchingStrategy.StandTurn;
            else if ((_ctrl.GetMotionState() == MotionState.Idle)
                || (_ctrl.GetMotionState() == MotionState.SmallStep && Math.Abs(Strafe) < 0.01f && Math.Abs(Step) < 0.01f))
                _strategy = MatchingStrategy.None;
            else
                _strategy = MatchingStrategy.Morph;

            if (_strategy == MatchingStrategy.None)
            {
                // Clearing makes IsRequested false, which ends the match.
                Clear();
            }
            else
                _angle = Mathf.DeltaAngle(0, DeltaRotation.eulerAngles.y);
        }

        float RotationalError
        {
            get
            {
                return Math.Abs(Mathf.DeltaAngle(0, DeltaRotation.eulerAngles.y));
            }
        }

        float PositionalError
        {
            get
            {
                return DeltaPos.magnitude;
            }
        }

        #region IMecaDriver implementation

        public float MatchScale
        {
            get
            {
                return 1f;
            }
        }

        /// <summary>
        /// Any nonzero error asks for a match, with no tolerance. pos is the raw _pos including its
        /// height, and rot is the current rotation composed with DeltaRotation.
        /// </summary>
        public bool IsMatchRequired(out Vector3? pos, out Quaternion? rot)
        {
            
            if (PositionalError>0)
                pos = _pos;
            else
                pos = null;

            if (RotationalError > 0)
                rot = _ctrl.GetRotation() * DeltaRotation;
                
            else
                rot = null;

            return pos.HasValue || rot.HasValue;
        }

        public bool IsStandTurnRequested()
        {
        
            return _strategy == MatchingStrategy.StandTurn;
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
            return _strategy == MatchingStrategy.SmallStep;
        }

        public bool IsStopRequested()
        {
            // Always asks for a stop, because this driver never supplies a walk speed; MoveSpeed
            // is 0.
            return true;
        }

        public bool IsAnimationRequested()
        {
            return false;
        }

        public bool NextClip()
        {
            return false;
        }

        public AnimationClip CurrentClip
        {
            get
            {
                return null;
            }
        }

        public float CurrentClipFadeTime
        {
            get
            {
                return 0f;
            }
        }

        /// <summary>
        /// Forward part of the remaining offset. Update also uses it: under 0.01 together with
        /// Strafe counts as arrived while in SmallStep.
        /// </summary>
        public float Step
        {
            get
            {
                return LocalDeltaPos.z;
            }
        }
        public float Strafe
        {
            get
            {
                return LocalDeltaPos.x;
            }
        }

        public float MoveSpeed
        {
            get
            {
                return 0f;
            }
        }

        /// <summary>
        /// Keeps the value from the last Update that did not clear. Clear does not reset it.
        /// </summary>
        public float MoveAngle
        {
            get
            {
                return _angle;
            }
        }

        public bool IsTalkGestureRequested()
        {
            return false;
        }

        #endregion
    }

}
