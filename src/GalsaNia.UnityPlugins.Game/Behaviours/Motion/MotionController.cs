using GalsaNia.Game.Core.Game;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Motion
{
    // Base of the character motion controllers: holds the current motion job (a walk to a target, done with a NavMeshAgent
    // probe) or the direct input of a controller stick, and the position the character shall look at.
    public abstract class MotionController : MonoBehaviour
    {
        public Transform FocusTarget = null;

        /// <summary>
        /// Not assigned in this class; derived controllers must set it before StartJob,
        /// MoveDirectly or Stop.
        /// </summary>
        protected NavMeshAgent _agent = null;
        protected MotionJob _job = null;
        protected DirectMotion _directInput = null;
        protected float _initialDistanceToTarget = 0.0f;

        public abstract bool IsIdle { get; }

        public virtual bool IsAgentMoving
        {
            get { return _agent.velocity.sqrMagnitude > 0.0f; }
        }

        public virtual void Start()
        {
        }

        public void StartJob(MotionJob job)
        {
            // Cancels any running job and direct input, so only one job exists at a time.
            Stop();
            _job = job;
            // Straight-line distance, not path length.
            _initialDistanceToTarget = Vector3.Distance(transform.position, job.TargetPosition);
            _agent.SetDestination(job.TargetPosition);
        }

        public void MoveDirectly(IControllerAxisProvider axis)
        {
            Stop();
            _directInput = new DirectMotion(axis);
        }

        public virtual void Stop()
        {
            // Warping to the current position clears the agent's path without moving the
            // character.
            _agent.Warp(transform.position);
            _directInput = null;
            if (HasJob())
            {
                MotionJob job = _job;
                // The job is cleared before the callback runs, so a callback may start a new job.
                _job = null;
                job.InvokeCallback(ApplicationActionResult.Canceled);
            }
        }

        public virtual void SetPosture(string posture)
        {
        }

        // puts the probe and the character at the target at once; the controller completes the job
        public virtual void FinishJob()
        {
            // Requires a current job; it is not completed here.
            _agent.Warp(_job.TargetPosition);
            transform.position = _job.TargetPosition;
            if (_job.HasTargetRotation)
                transform.rotation = _job.TargetRotation;
        }

        public virtual void DirectInputDone()
        {
            _directInput = null;
        }

        protected virtual void JobDone()
        {
            MotionJob job = _job;
            _job = null;
            job.InvokeCallback(ApplicationActionResult.Success);
        }

        protected bool HasJob()
        {
            return _job != null;
        }

        protected bool HasDirectInput()
        {
            return _directInput != null;
        }

        protected bool IsFocusRequired()
        {
            return FocusTarget != null;
        }

        protected Vector3 GetFocusPosition()
        {
            return FocusTarget.position;
        }

        protected static string Vector3ToString(Vector3 v)
        {
            // Three decimals, e.g. "(1.000, 2.500, 0.000)".
            return string.Format("({0:0.000}, {1:0.000}, {2:0.000})", v.x, v.y, v.z);
        }
    }
}
