/*
 * Drives a Mecanim avatar through a MecanimFacade, either by following a navigation job or by
 * turning direct stick input into moves relative to the active camera. Each Update first copies
 * the inspector settings into the facade. It then serves the inherited job if one exists and
 * otherwise the direct input, eases the look-at target, and updates the facade last. For a job, a
 * separate NavProbe with a NavMeshAgent runs ahead along the path and the avatar walks toward it.
 * The agent's speed is tuned to keep the probe between MinAheadDistance and MaxAheadDistance from
 * the avatar. Job ends use stand turns or stops with optional target matching, and every
 * completion path resets the facade.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Motion
{
    [RequireComponent(typeof(Animator))]
    [Obsolete("DEPRECATED - DO NOT USE IN BOUT2")]
    public class JoypadMotionController : MotionController, IApplicationComponentBehaviour<ApplicationComponents.CameraManager>
    {
        /// <summary>
        /// Agent speed when the probe is exactly MinAheadDistance away. Closer in, the speed blends
        /// from this value toward the base probe speed.
        /// </summary>
        private const float PROBE_START_SPEED = 6.5f;

        /// <summary>
        /// Set through SetComponent. When it is null or has no current camera,
        /// GetCamToAvatarAngleRad falls back to Camera.main.
        /// </summary>
        ApplicationComponents.CameraManager _cameraManager = null;

        #region private fields
        // mecanim animation control interface
        MecanimFacade _meca = new MecanimFacade();
        FacialExpressionController _facial = null;
        /// <summary>
        /// Eased look-at point, moved toward the real focus position by about FocusAnglePerSecond
        /// degrees each second.
        /// </summary>
        Vector3 _focusTargetCurrent = Vector3.zero;
        #endregion

        #region public properties
        public MecanimFacade Meca { get { return _meca; } }
        #endregion

        #region public fields
        public GameObject NavProbe = null;
        public float TurnAroundThreshold = 0.8f;
        public float MoveUndersteerGradient = 0.5f;
        public float MoveDirDamping = 0.2f;
        public float SpeedDamping = 0.2f;
        /// <summary>
        /// Lower end of the probe distance band. UpdateJob also uses it as the start distance below
        /// which a job is finished by a stand turn only.
        /// </summary>
        public float MinAheadDistance = 0.4f;
        public float MaxAheadDistance = 0.6f;
        /// <summary>
        /// Remaining path length at which walking ends. It also sets the slow-down ramp in
        /// UpdateJob.
        /// </summary>
        public float StopDistance = 0.4f;
        public float FocusAnglePerSecond = 180f;

        /// <summary>
        /// Use strict idle check, which is also let avatar idle
        /// if it is still legs are turning.
        /// Use this option, in case you see some sliging(nasty sliding in idle)
        /// </summary>
        public bool ForceStrictIdleCheck = true;
        public bool ForcePreciseMatch = true;

        /// <summary>
        /// Overwritten every frame from the FacialExpressionController when one is present.
        /// </summary>
        public bool Speaking = false;
        /// <summary>
        /// Base agent speed; the facade's MotionPerFrame is used instead when that is larger.
        /// </summary>
        public float ProbeSpeed = 10f;

        public MecanimFacade.Gestures Gesture = MecanimFacade.Gestures.None;
        public MecanimFacade.Postures Posture = MecanimFacade.Postures.Default;
        #endregion

        public override bool IsIdle
        {
            get { return ForceStrictIdleCheck ? _meca.IsIdleStrict : _meca.IsIdle; }
        }

        public override void Stop()
        {
            base.Stop();
            ClearMeca();
        }

        void ClearMeca()
        {
            if (_meca != null)
                _meca.Reset();
        }

        public override void Start()
        {
            base.Start();
            // NavProbe must be assigned before Start. If it has no NavMeshAgent, the problem is
            // only logged.
            _agent = NavProbe.GetComponent<NavMeshAgent>();
            if (!_agent) Debug.LogError("No valid NavProbe found!");
            _meca.Animator = GetComponent<Animator>();
            _facial = GetComponent<FacialExpressionController>();
        }

        public void SetComponent(ApplicationComponents.CameraManager camMgr)
        {
            _cameraManager = camMgr;
        }

        /// <summary>
        /// Signed difference in radians between the horizontal headings of the camera and the
        /// avatar, each found with atan2 over (x, z). It is not wrapped, so the range is (-2π, 2π).
        /// Example: camera facing +Z gives π/2 and avatar facing +X gives 0, so the result is π/2.
        /// It returns 0 when no camera exists.
        /// </summary>
        public float GetCamToAvatarAngleRad()
        {
            Camera cam = null;
            if (_cameraManager != null && _cameraManager.CurrentCamera != null)
                cam = _cameraManager.CurrentCamera.Camera;
            else
                 cam = Camera.main; 
            
            if (cam == null)
            {
                // if deactivated maybe handle with Scripted Cam
                Debug.LogWarning("Reference Cam missing!");
                return 0f;
            }

            Vector3 cf = cam.transform.rotation * Vector3.forward;
            Vector2 camDir = new Vector2(cf.x, cf.z); camDir.Normalize();

            Vector3 af = transform.rotation * Vector3.forward;
            Vector2 avatarDir = new Vector2(af.x, af.z); avatarDir.Normalize();

            return (float)(Math.Atan2(camDir.y, camDir.x) - Math.Atan2(avatarDir.y, avatarDir.x));
        }

        /**
* Used by GraphXml SetPostureAction 
*/
        public override void SetPosture(string posture)
        {
            Debug.Log("Setting Posture to " + posture);

            // The string must match an enum name exactly, with the same case; any other value
            // falls back to Default.
            if (Enum.IsDefined(typeof(MecanimFacade.Postures), posture))
                Posture = (MecanimFacade.Postures)Enum.Parse(typeof(MecanimFacade.Postures), posture);
            else
                Posture = MecanimFacade.Postures.Default;
        
            Debug.Log("Posture is "+Posture);
        }

        #region Update and respond to motion interface

        /**
         * If there is an autonomous job, this controller listens to it.
         * If there is no autonomous job, this controller serves the direct input.
         */
        public void Update()
        {
            // Copying the properties first makes this frame's commands see the current inspector
            // values.
            UpdateProperties();

            // A job takes priority over direct input; direct input is ignored while a job runs.
            if (HasJob())
                UpdateJob();
            else if (HasDirectInput())
                UpdateDirectInput();

            UpdateFocusTarget();

            // The facade is updated last, so it applies every setter from this frame.
            _meca.Update();
        }

        void UpdateFocusTarget()
        {
            if (IsFocusRequired())
            {
                // When nothing is being looked at yet, the point snaps to the target so the head
                // does not sweep in from a stale point.
                if (_meca.FocusWeight == 0)
                {
                    _focusTargetCurrent = GetFocusPosition();
                }
                else if (_focusTargetCurrent != GetFocusPosition())
                {
                    Vector3 targetPos = GetFocusPosition();
                    Vector3 currentVec = _focusTargetCurrent - transform.position;
                    Vector3 targetVec = targetPos - transform.position;
                    float angle = Vector3.Angle(currentVec, targetVec);
                    // Fraction of the gap to close this frame. At 180°/s, 0.02 s and 90° off, r is
                    // 0.04. If the points differ but lie on one line from the avatar, the angle is
                    // 0, the ratio is infinite and the clamp to 1 snaps the point.
                    float r = Mathf.Clamp01(FocusAnglePerSecond * Time.deltaTime / angle);
                    _focusTargetCurrent = Vector3.Lerp(_focusTargetCurrent, targetPos, r);
                }
                _meca.SetFocusTarget(_focusTargetCurrent);
            }
            else
                _meca.ClearFocusTarget();
        }

        void UpdateProperties()
        {
            _meca.Gesture = Gesture;
            _meca.Posture = Posture;
            _meca.MoveDirDamping = MoveDirDamping;
            _meca.SpeedDamping = SpeedDamping;
            _meca.TurnAroundThreshold = TurnAroundThreshold;
            _meca.MoveUndersteerGradient = MoveUndersteerGradient;
            _meca.ForcePreciseMatch = ForcePreciseMatch;

            // override manual adjustments with facial
            if(_facial!=null)
                Speaking = _facial.IsTalking;
            
            _meca.Speaking = Speaking;


        }

        void UpdateDirectInput()
        {
            // A successful Evaluate uses up the frame, which also skips the idle completion check
            // below.
            if (_directInput.command == DirectMotion.InputCommand.Evaluate && _directInput.Evaluate())
                return;

            if (_directInput.command == DirectMotion.InputCommand.Turn && !_directInput.isCommandHandled)
            {
                // Stick angle measured from stick-up toward stick-right. Subtracting the camera
                // angle turns it into a turn relative to the avatar.
                float dirAngle = Mathf.Atan2(_directInput.commandVector.x, _directInput.commandVector.y);
                _meca.StandTurnAngle = dirAngle - GetCamToAvatarAngleRad();
                // Marks the command so each Turn command issues one stand turn only.
                _directInput.isCommandHandled = true;
            }
            else if (_directInput.command == DirectMotion.InputCommand.Move)
            {

                if (_directInput.Vector.magnitude > 0f)
                {
                    float dirAngle = Mathf.Atan2(_directInput.Vector.x, _directInput.Vector.y);
                    // Speed is the raw stick magnitude; it is not clamped here.
                    _meca.Speed = _directInput.Vector.magnitude;
                    _meca.WalkAngle = dirAngle - GetCamToAvatarAngleRad();
                }
                else ClearMeca();
            }
            
            // complete direct input job when idle
            if (_meca.IsIdle)
                DirectInputDone();
        }

        /// <summary>
        /// _initialDistanceToTarget is compared with MinAheadDistance and with the job's position
        /// tolerance. A short job goes straight to a stand turn without using the probe.
        /// </summary>
        void UpdateJob()
        {
            // close to origin, do small transistion and face orientation.
            if (_initialDistanceToTarget <= MinAheadDistance)
                FinalizeJobByStandTurn();
            // close to target, do small transition and face orientation
            else if (_initialDistanceToTarget <= _job.TargetPositionTolerance)
                FinalizeJobByStandTurn();
            // plan move
            else
            {
                ProbeState probeState = UpdateNavProbe();
                switch (probeState)
                {
                    // Starting sends no walk commands, so the probe gets ahead before the avatar
                    // moves.
                    default: break;

                    case ProbeState.Moving:
                    case ProbeState.Finished:

                        // check remaining distance
                        float distanceLeft = _agent.remainingDistance + GetDistanceToNavProbe();

                        // The distance left is the agent's remaining path plus the gap from the
                        // avatar to the probe.
                        if (distanceLeft <= StopDistance || _job.IsWithinTolerance(transform))
                        {
                            FinalizeJob();
                        }
                        else
                        {
                            // there is still far to go: keep moving
                            float speed = Mathf.Clamp((distanceLeft - StopDistance) / StopDistance, 0.1f, 1.0f);

                            // The speed above is clamped to 0.1–1. With StopDistance 0.4, 0.6 left
                            // gives 0.5, and 0.8 or more gives full speed.
                            _meca.WalkAngle = GetAngleToNavProbe();
                            _meca.Speed = speed;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// While idle and outside tolerance, it sets a stand turn again on each call: toward the
        /// target rotation if the job has one, otherwise toward the target position. Once idle and
        /// within tolerance, the job completes. During the turn it matches the target when the job
        /// asks for that.
        /// </summary>
        void FinalizeJobByStandTurn()
        {
            float distance = Vector3.Distance(transform.position, _job.TargetPosition);
            float angleToTargetRotation = _job.HasTargetRotation ? GetAngleToTargetRotation() : GetAngleToJobTarget();
            bool withinTarget = _job.IsWithinTolerance(transform);
            if (_meca.IsIdle)
            {
                if (!withinTarget)
                    _meca.StandTurnAngle = angleToTargetRotation;
                else
                    JobDone();
            }

            if (_meca.IsStandTurning && _job.IsMatchRequired)
            {
                _meca.MatchTarget(_job.TargetPosition, _job.TargetRotation, _job.MatchMask);
            }


        }

        void FinalizeJob()
        {
            // Zero speed starts the stop. Until the facade is stopping, the walk angle aims at the
            // target rotation so the stop ends facing it.
            _meca.Speed = 0f;

            if (_job.HasTargetRotation && !_meca.IsStopping)
                _meca.WalkAngle = GetAngleToTargetRotation();

            if (_meca.IsStopping && _job.IsMatchRequired)
                _meca.MatchTarget(_job.TargetPosition, _job.TargetRotation, _job.MatchMask);

            // The job completes only once the stop has settled into idle.
            if (_meca.IsIdle)
                JobDone();
        }

        protected override void JobDone()
        {
            // Misses are only logged; the job still completes.
            if (!_job.IsPositionWithinTolerance(transform))
            {
                Vector3 diff = (transform.position - _job.TargetPosition);
                Debug.LogWarning("Target position was MISSED by " + Vector3ToString(diff) + ". Please correct the NavMesh to make make this movement possible!");
            }

            if (!_job.IsRotationWithinTolerance(transform))
            {
                float diff = Quaternion.Angle(transform.rotation, _job.TargetRotation);
                Debug.LogWarning("Target rotation was MISSED by " + diff + ".");
            }

            ClearMeca();

            base.JobDone();
        }

        /// <summary>
        /// Forced completion puts the avatar at the agent's destination and the job's rotation. It
        /// calls base.JobDone directly, so the miss warnings in the override are skipped.
        /// </summary>
        public override void FinishJob()
        {
            base.FinishJob();

            // cmd finish job
            transform.position = _agent.destination;

            transform.rotation = _job.TargetRotation;

            ClearMeca();
            base.JobDone();
        }

        public override void DirectInputDone()
        {
            ClearMeca();
            base.DirectInputDone();
        }

        #region Helper

        /**
         * The NAV probe is a game object that is placed ahead of the character
         * and moves towards the target, whereas the character moves towards
         * the NAV probe. 
         */
        private ProbeState UpdateNavProbe()
        {
            float remainingDist = _agent.remainingDistance;

            // The speed is adjusted before the state is classified. Moving means the probe is
            // beyond MinAheadDistance; otherwise it is Starting while the agent moves and Finished
            // once it stops.
            SetAgentSpeed();

            // check transform between avatar and Nav probe
            float distAvatarToProbe = GetDistanceToNavProbe();

            // start of = There are still farther to go then MinAheadDistance
            if (distAvatarToProbe > MinAheadDistance)
                return ProbeState.Moving;
            // starting = We are close to origin
            else if (IsAgentMoving)
                return ProbeState.Starting;
            // finished = we are close to target
            else
                return ProbeState.Finished;
        }

        void SetAgentSpeed()
        {
            float distAvatarToProbe = GetDistanceToNavProbe();
            float remainingDist = _agent.remainingDistance;
            // The base speed is the larger of the facade's per-frame motion and ProbeSpeed.
            float moveSpeed = System.Math.Max(_meca.MotionPerFrame, ProbeSpeed);

            if (distAvatarToProbe > MinAheadDistance)
                // get nearer to target
                moveSpeed = Mathf.Lerp(moveSpeed, 0.01f, (distAvatarToProbe - MinAheadDistance) / (MaxAheadDistance - MinAheadDistance));
            else if (distAvatarToProbe <= MinAheadDistance)
                // get farther from the avatar (at the beginning)
                moveSpeed = Mathf.Lerp(PROBE_START_SPEED, moveSpeed, (MinAheadDistance - distAvatarToProbe) / MinAheadDistance);

            // Catches a NaN blend, for example MinAheadDistance 0 with the probe at the avatar,
            // which gives 0/0.
            if (float.IsNaN(moveSpeed)) moveSpeed = 0f;

            // Scales the speed by the remaining path, with t clamped: 1 m or more uses the full
            // speed, 0.5 m uses half and 0 stops the agent.
            _agent.speed = Mathf.Lerp(0, moveSpeed, remainingDist);


        }

        private float GetDistanceToNavProbe()
        {
            // Straight-line distance, height included.
            return (transform.position - NavProbe.transform.position).magnitude;
        }


        /// <summary>
        /// Angle from forward to the target dir in radians
        /// </summary>
        /// <returns></returns>
        private float GetAngleToTargetRotation()
        {
            return Mathf.Deg2Rad * AngleToTargetDeg(transform.rotation * Vector3.forward, _job.TargetRotation * Vector3.forward, transform.up);
        }

        private float GetAngleToJobTarget()
        {
            Vector3 targetDir = _job.TargetPosition - transform.position;
            return Mathf.Deg2Rad * AngleToTargetDeg(transform.forward, targetDir, _agent.transform.up);
        }

        private float GetAngleToNavProbe()
        {
            Vector3 targetDir = _agent.transform.position - transform.position;
            return Mathf.Deg2Rad * AngleToTargetDeg(transform.forward, targetDir, _agent.transform.up);
        }

        /// <summary>
        /// Angle in Degrees
        /// </summary>
        /// <param name="fwd"></param>
        /// <param name="targetDir"></param>
        /// <param name="upDir"></param>
        /// <returns></returns>
        private float AngleToTargetDeg(Vector3 fwd, Vector3 targetDir, Vector3 upDir)
        {
            // Vector3.Angle gives an unsigned angle; the sign comes from the cross product's side
            // of upDir, positive when the target lies clockwise as seen from above. Targets
            // directly ahead or directly behind both return 0.
            float angle = Vector3.Angle(fwd, targetDir);
            Vector3 cross = Vector3.Cross(fwd, targetDir);
            float dot = Vector3.Dot(cross, upDir);

            if (dot == 0)
                return 0f;
            else
                return ((dot) > 0.0f) ? angle : -angle;
        }

        private enum ProbeState
        {
            Starting, Moving, Finished
        }

        #endregion

        #endregion
    }
}
