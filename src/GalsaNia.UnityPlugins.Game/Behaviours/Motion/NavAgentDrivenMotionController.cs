/*
 * Moves the character by copying the transform of a NavMeshAgent that lives on a separate NavProbe
 * object. Start fetches that agent. While a job exists, Update first mirrors the agent's position
 * and rotation as long as it moves, then turns toward the job's target rotation, and finally marks
 * the job done, with a warning if the target position was missed.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Motion
{
    // This class was designed to use NavMeshAgents as underlying motion controller in order to realize motions. The motion controller becomes
    // disabled once the job has been completed.
    [AddComponentMenu("GalsaNia/Character/NavAgent based Motion")]
    class NavAgentDrivenMotionController : MotionController
    {
        public GameObject NavProbe = null;

        public override bool IsIdle { get { return !IsAgentMoving; } }

        public override bool IsAgentMoving
        {
            get
            {
                // Counts the agent as moving while a path is still being computed or while
                // distance remains on the path it has.
                return _agent.pathPending || (_agent.hasPath && _agent.remainingDistance > 0.0f);
            }
        }

        public override void Start()
        {
            base.Start();
            // NavProbe has to be assigned in the inspector; an error is logged when it has no
            // NavMeshAgent.
            _agent = NavProbe.GetComponent<UnityEngine.NavMeshAgent>();
            if (!_agent) Debug.LogError("No valid NavProbe found!");
        }

        public void Update()
        {
            if (HasJob())
            {
                if (IsAgentMoving)
                {
                    transform.position = _agent.transform.position;
                    transform.rotation = _agent.transform.rotation;
                }
                else if (!_job.IsRotationWithinTolerance(transform))
                {
                    // Turns at up to 360 degrees per second, so a half turn takes about half a
                    // second.
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, _job.TargetRotation, 360.0f * Time.deltaTime);
                }
                else
                {
                    if (!_job.IsPositionWithinTolerance(transform))
                    {
                        Vector3 diff = transform.position - _job.TargetPosition;
                        Debug.LogWarning("Target position was MISSED by " + diff + ". Please correct the NavMesh to make make this movement possible!");
                    }

                    // This is reached only once the agent has stopped and the rotation is within
                    // tolerance.
                    JobDone();
                }
            }

            if (IsFocusRequired())
            {
            }
        }
    }
}
