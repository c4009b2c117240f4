/*
 * Drives a character's movement each frame by choosing one motion source and passing it to a
 * wrapper around the Animator. Start builds the wrapper and four drivers: animation playback,
 * manual steering, path steering and target matching. The Move and SetTarget methods start one
 * driver and abort or clear the competing ones. Update runs them in a fixed priority, then pulls
 * the transform toward the navmesh and strips pitch and roll. Start must run before any Move call
 * or Update, since both use the objects it creates.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneObjects.Pathing;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
	public class AvatarController : CharacterBehaviour, IAvatarController, ISpeachBehaviour, IApplicationComponentBehaviour<CameraManager>
	{
		public delegate void MotionErrorEventHandler(AvatarController sender, Vector3 posError, float rotError);
		public EventUtil<MotionErrorEventHandler> OnTargetMatching = new EventUtil<MotionErrorEventHandler>();

		/// <summary>
		/// Despite the name, this scales the animator's per-frame root displacement in
		/// ConstrainPathY; e.g. a 0.05 step allows 0.025 of correction.
		/// </summary>
		protected const float CONSTRAIN_YDIST_PER_SECOND = 0.5f;
		/// <summary>
		/// Time-based cap on correction for path and idle frames: at 50 fps it allows 2 × 0.02 =
		/// 0.04 units per frame.
		/// </summary>
		protected const float CONSTRAIN_DISTANCE_PER_SECOND = 2f;
		protected const float CONSTRAIN_DISTANCE_PER_SECOND_MANUAL_MOVE = 5f;

        private CameraManager _cameraManager = null;
		public float TurnThreshold = 60f;
		/// <summary>
		/// SteerRatio, StepRatio and StopDistance are copied into the wrapper or path driver on
		/// each Update only when above zero, so the default -1 leaves the driver's own values in
		/// place.
		/// </summary>
		public float SteerRatio = 1f;
		public float StepRatio = -1f;
		public float StopDistance = -1f;
		public bool ForcePathY = true;
		public bool ForceUpright = true;

		private IMecaWrapper _mecaWrapper = null;
		private Animator _animator = null;
        protected AnimationPlayback _animationDriver = null;
		protected TargetMatching _tgtMatching = null;
		protected ManualSteering _manualSteering = null;
		protected PathSteering _pathSteering = null;

		/// <summary>
		/// Set after a frame of manual steering so the full navmesh correction keeps running until
		/// the wrapper reports Idle; a path steering frame clears it.
		/// </summary>
		private bool _constrainMM = false;
		/// <summary>
		/// Lets OnTargetMatching fire only on the first target-matching frame; a path steering
		/// frame resets it so the next matching phase fires again.
		/// </summary>
		private bool _stepEventSend = false;

		public ISpeachProvider Speaker;
		
        public virtual void Start()
		{
            // The wrapper comes from an overridable factory so subclasses can swap the animation
            // backend; each driver receives this controller.
            _mecaWrapper = CreateMecaWrapper();
            _animationDriver = new AnimationPlayback(this);
			_manualSteering = new ManualSteering(this);
			_pathSteering = new PathSteering(this);
			_tgtMatching = new TargetMatching(this);
        }

		public virtual IMecaWrapper CreateMecaWrapper()
		{
			return new MecanimWrapper();
		}

		public void OnDestroy()
		{
			if (_mecaWrapper != null)
				_mecaWrapper.Destroy();
			_mecaWrapper = null;
			_animationDriver = null;
			_manualSteering = null;
			_pathSteering = null;
			_tgtMatching = null;
		}

		public void SetComponent(CameraManager component)
		{
			_cameraManager = component;
		}

        public void SetSpeechProvider(ISpeachProvider provider)
        {
            Speaker = provider;
        }

        public void SetEnabled(bool value)
        {
            enabled = value;
        }

		/// <summary>
		/// Hands control to the input axis: path steering and target matching stop, and the
		/// animation queue is cleared unless a clip is playing.
		/// </summary>
		public void MovePlayerDriven(IControllerAxisProvider axis, ApplicationActionCompleteCallback callback = null)
		{
			_pathSteering.Abort();
			_tgtMatching.Clear();
			if (_mecaWrapper.MotionState != MotionState.PlayAnimation)
				_animationDriver.Clear();
            _manualSteering.Start(axis, callback);
		}

		public void MoveOnPath(Path path, float posTolerance, ApplicationActionCompleteCallback callback = null)
		{
			// If the path driver judges the path already within posTolerance, nothing moves and
			// the callback reports Success at once; otherwise the path starts with posTolerance as
			// its stop distance.
			if (!_pathSteering.IsPathWithinSkipTolerance(path, posTolerance))
			{
				_manualSteering.Abort();
				_tgtMatching.Clear();
				if (_mecaWrapper.MotionState != MotionState.PlayAnimation)
					_animationDriver.Clear();
				_pathSteering.Start(path, callback);
				_pathSteering.SetStopDistance(posTolerance, false);
			}
			else
			{
				_pathSteering.IsPathWithinSkipTolerance(path, posTolerance);
				if (callback != null)
					callback(ApplicationActionResult.Success);
			}
		}

		public void MoveOnPathForceMotion(Path path)
		{
			_manualSteering.Abort();
			_tgtMatching.Clear();
			if (_mecaWrapper.MotionState != MotionState.PlayAnimation)
				_animationDriver.Clear();
			_pathSteering.Start(path, null);
			_pathSteering.SetStopDistance(0, true);
		}

		public void SetTargetRotation(Quaternion targetRotation, float tolerance = 0f)
		{
			// The rotation goes to both drivers, so it applies at the end of a path and during a
			// later target match.
			_pathSteering.SetTargetRotation(targetRotation);
			_tgtMatching.SetRotation(targetRotation);
            _tgtMatching.SetRotationTolerance(tolerance);
		}

		public void SetTargetPosition(Vector3 targetPosition)
		{
			_tgtMatching.SetPosition(targetPosition);
		}

		public void SetTargetOrientation(Vector3 targetPosition, float tolerance = 0f)
		{
			_tgtMatching.SetOrientationTarget(targetPosition);
			_tgtMatching.SetRotationTolerance(tolerance);
		}

		public virtual void Update()
        {
            // The Animator is fetched on the first Update and handed to the wrapper;
            // ConstrainPathY reads it afterwards.
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
                _mecaWrapper.Animator = _animator;
            }

            if (_animationDriver != null)
                _animationDriver.Speaker = Speaker;

			if (StopDistance > 0 && _pathSteering != null)
				_pathSteering.StopDistance = StopDistance;

			if (SteerRatio > 0)
                _mecaWrapper.SteerRatio = SteerRatio;

            if (StepRatio > 0)
                _mecaWrapper.StepRatio = StepRatio;

            // A playing animation wins only when the path driver has no clip of its own; otherwise
            // only the first requested driver below runs this frame.
            if (_mecaWrapper.MotionState == MotionState.PlayAnimation && _pathSteering.CurrentClip == null)
			{
				_mecaWrapper.Update(_animationDriver);
			}
			else if (_manualSteering.IsRequested)
			{
				_manualSteering.Update();			
				_mecaWrapper.Update(_manualSteering);
				_constrainMM = true;
			}
			else if (_pathSteering.IsRequested)
			{
				_pathSteering.Update();
				_mecaWrapper.Update(_pathSteering);
				ConstrainPathY();
				_stepEventSend = false;
				_constrainMM = false;
			}
			else if (_tgtMatching.IsRequested)
			{
				if (!_stepEventSend)
				{
					_stepEventSend = true;
					// Reported with the starting errors, before the first matching Update moves
					// toward the target.
					OnTargetMatching.Invoke(new object[] { this, _tgtMatching.DeltaPos, _tgtMatching.DeltaRotationAngle });
				}
				_tgtMatching.Update();
				_mecaWrapper.Update(_tgtMatching);
			}
			else
			{
				_mecaWrapper.Update(_animationDriver);
				// With nothing requested, vertical correction still runs while the character
				// moves, unless manual correction is pending or an animation is queued.
				if (!_constrainMM && GetMotionState() != MotionState.Idle && !_animationDriver.IsAnimationRequested())
	                ConstrainPathY();
			}

			// Manual-move correction on X, Z and, with ForcePathY, Y continues each frame until
			// Idle, even on frames where animation or target matching ran.
			if (_constrainMM)
			{
				float distance = CONSTRAIN_DISTANCE_PER_SECOND_MANUAL_MOVE * Time.deltaTime;
				ConstrainToNavmesh(true, ForcePathY, true, distance);
				if (GetMotionState() == MotionState.Idle)
					_constrainMM = false;
			}

			if (ForceUpright)
				ConstrainUpright();
        }
		/// <summary>
		/// Takes the smaller of the time cap and half the animator's root displacement, so a
		/// standing character is barely pulled; only Y is corrected, and nothing when ForcePathY is
		/// false.
		/// </summary>
		private void ConstrainPathY()
		{
			float deltaDistance = CONSTRAIN_DISTANCE_PER_SECOND * Time.deltaTime;
			float distance = Math.Min(deltaDistance, CONSTRAIN_YDIST_PER_SECOND * _animator.deltaPosition.magnitude);
			ConstrainToNavmesh(false, ForcePathY, false, distance);
		}

		private void ConstrainUpright()
		{
			Vector3 eulerAngles = transform.rotation.eulerAngles;
			if (eulerAngles.x != 0.0 || eulerAngles.z != 0.0)
			{
				transform.rotation = Quaternion.Euler(0, eulerAngles.y, 0);
			}

		}

        public Vector3 GetCameraOrientation()
        {
            // Returns the current camera's forward, or world forward with a warning when its
            // Camera is null; needs SetComponent to have supplied the camera manager.
            Camera cam = _cameraManager.CurrentCamera.Camera;
            if (cam != null)
                return cam.transform.rotation * Vector3.forward;
            Debug.LogWarning("Reference Cam missing!");
            return Vector3.forward;
        }

		public Vector3 GetAvatarOrientation()
        {
            return transform.rotation * Vector3.forward;
        }
        
		public MotionState GetMotionState()
		{
			return _mecaWrapper.MotionState;
		}

		/// <summary>
		/// Returns camera heading minus avatar heading on the XZ plane in radians, unwrapped, so in
		/// (-2π, 2π); e.g. camera along +X and avatar along +Z give -π/2.
		/// </summary>
		public float GetAvatarAngleViewSpace()
		{
			Vector3 vAvatarView = GetAvatarOrientation();
			vAvatarView.y = 0;
			vAvatarView.Normalize();
			Vector3 vCameraView = GetCameraOrientation();
			vCameraView.y = 0;
			vCameraView.Normalize();

			return (float)(Math.Atan2(vCameraView.z, vCameraView.x) - Math.Atan2(vAvatarView.z, vAvatarView.x));
		}

		public Vector3 GetPosition()
		{
			return gameObject.transform.position;
		}

        public Quaternion GetRotation()
        {
            return gameObject.transform.rotation;
        }

        public Vector3 GetForwardDir()
        {
            return gameObject.transform.forward;
        }

		public void StopMove()
		{
			if (_pathSteering.IsRequested)
				_pathSteering.Abort();
			if (_tgtMatching.IsRequested)
				_tgtMatching.Clear();
		}

		public bool IsMobile
		{
            get { return true; }
		}
        
		public bool IsIdle
		{
			// Idle means no driver or animation request is pending, whatever the wrapper's
			// MotionState.
			get { return !(_manualSteering.IsRequested || _pathSteering.IsRequested || _tgtMatching.IsRequested || _animationDriver.IsAnimationRequested()); }
		}

		public bool IsWalking
		{
			get { return _manualSteering.IsRequested || _pathSteering.IsRequested; }
		}

		public void Reset()
		{
		}

		public float GetDistanceToTarget()
		{
			return _pathSteering.GetDistanceToGoal();
		}
		
		internal Vector3 GetAheadPosition(float aheadDistance)
		{
			return _pathSteering.GetPathPosition(aheadDistance);
		}

		public float GetTurnThreshold()
		{
			return TurnThreshold;
		}

		internal void PlayAnimation(AnimationClip clip, AnimationReference reference)
		{
            String name = (clip != null) ? (clip.name) : ("NULL");
			_animationDriver.Queue(clip, reference);
		}

		internal void CrossfadeAnimation(AnimationClip clip, float fadeLength, AnimationReference reference)
		{
			 String name = (clip != null) ? (clip.name) : ("NULL");
			_animationDriver.Queue(clip, reference, fadeLength);
		}

		public float GetAnimationNormalizedTime(AnimationClip clip = null)
		{ 
			if (clip != null)
				return _mecaWrapper.GetNormalizedTime(clip);
			else
				return _mecaWrapper.GetCurrentActiveStateNormalizedTime();
		}

		public float GetAnimationTime(AnimationClip clip)
		{
			return _mecaWrapper.GetTime(clip);
		}

		internal void SpecialAnimationDone()
		{
			_animationDriver.Clear();
		}

		public void SetPosture(string posture)
		{
			_mecaWrapper.SetPosture(posture);
		}

        private void ConstrainToNavmesh(bool xAxis, bool yAxis, bool zAxis, float deltaDistance)
        {
            if (!xAxis && !yAxis && !zAxis)
                return;

            // Samples around the path driver's position, not the transform, within 500 units on
            // the owner's nav layers; if sampling fails the transform is left alone.
            Vector3 adjustedPosition = GetAheadPosition(0);
            NavMeshHit navMeshHit;
            if (NavMesh.SamplePosition(adjustedPosition, out navMeshHit, 500f, Owner.GetNavLayerMask()))
            {
                Vector3 closestNavmeshPosition = navMeshHit.position;
                Vector3 currentPosition = transform.position;
                // Unselected axes keep their current value and MoveTowards caps the step; e.g. Y
                // 1.3, navmesh Y 1.0, cap 0.04 gives Y 1.26.
                Vector3 movementTargetPosition = new Vector3(xAxis ? closestNavmeshPosition.x : currentPosition.x, yAxis ? closestNavmeshPosition.y : currentPosition.y, zAxis ? closestNavmeshPosition.z : currentPosition.z);
                Vector3 movementTarget = Vector3.MoveTowards(currentPosition, movementTargetPosition, deltaDistance);
                transform.position = movementTarget;
            }
        }

		/// <summary>
		/// Editor gizmos: target-match error in white with its step and strafe split in black, path
		/// segments colored by node type, and a red line to the nearest navmesh point.
		/// </summary>
		void OnDrawGizmos()
		{
			Vector3? pos;
			Quaternion? rot;
			if (_tgtMatching != null && _tgtMatching.IsMatchRequired(out pos, out rot))
			{
				if (pos.HasValue)
				{
					Gizmos.color = Color.white;
					Vector3 currentPosition = GetPosition();
					Gizmos.DrawLine(currentPosition, pos.Value);

					Gizmos.color = Color.black;
					Vector3 forw = currentPosition + (GetForwardDir() * _tgtMatching.Step);
					Vector3 side = forw + (Quaternion.AngleAxis(90, Vector3.up) * GetForwardDir() * _tgtMatching.Strafe);

					Gizmos.DrawLine(currentPosition, forw);
					Gizmos.DrawLine(forw, side);
				}
			}

			if (_pathSteering != null && _pathSteering.Path != null)
			{
				IList<IPathNode> nodes = _pathSteering.Path.Nodes;
				int nodesCount = nodes.Count;
				if (nodesCount < 2)
					return;

				IPathNode last = nodes.First();
				int i = 1;
				for ( ; i < nodesCount; ++i)
				{
					IPathNode node = nodes[i];
					if (node is WalkNode)
					{
						Gizmos.color = Color.yellow;
						Gizmos.DrawLine(last.TargetPosition, node.TargetPosition);
					}
					else if (node is TeleportNode)
					{
						TeleportNode tp = node as TeleportNode;
						Gizmos.color = Color.magenta;
						Gizmos.DrawLine(last.TargetPosition, tp.FromPosition);
						Gizmos.color = Color.red;
						Gizmos.DrawLine(tp.FromPosition, tp.ToPosition);
					}
					else if (node is AnimationNode)
					{
						AnimationNode an = node as AnimationNode;
						Gizmos.color = Color.magenta;
						Gizmos.DrawLine(last.TargetPosition, an.AnimoPosition);
						Gizmos.color = Color.green;
						Gizmos.DrawLine(an.AnimoPosition, an.TargetPosition);
					}
					
					last = node;
				}

                Vector3 adjustedPosition = GetAheadPosition(0);
                NavMeshHit navMeshHit;
                if (NavMesh.SamplePosition(adjustedPosition, out navMeshHit, 500f, Owner.GetNavLayerMask()))
                {
                    Gizmos.color = Color.red;
                    Vector3 closestNavmeshPosition = navMeshHit.position;
                    Gizmos.DrawLine(adjustedPosition, closestNavmeshPosition);
                    Gizmos.DrawWireSphere(closestNavmeshPosition, 0.1f);
                }
			}
		}
	}
}
