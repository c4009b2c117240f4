/*
 * Describes one walk request and decides whether a transform has reached it; the callback reports
 * the outcome as an ApplicationActionResult.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Motion
{
    // A walk to a target position, optionally ending in a target rotation, within the given tolerances.
    public class MotionJob
    {
        public Vector3 TargetPosition;
        public Quaternion TargetRotation = Quaternion.identity;
        public bool HasTargetRotation = false;
        /// <summary>
        /// Distance in world units, compared inclusively: a transform at (0.05, 0, 0.05) from the
        /// target is about 0.07 away and passes the default of 0.1.
        /// </summary>
        public float TargetPositionTolerance = 0.1f;
        /// <summary>
        /// In degrees, as returned by Quaternion.Angle.
        /// </summary>
        public float TargetRotationTolerance = 5.0f;
        public bool IsMatchRequired = false;
        public MatchTargetWeightMask MatchMask = new MatchTargetWeightMask(Vector3.one, 1.0f);
        public ApplicationActionCompleteCallback Callback = null;

        public MotionJob(Vector3 targetPosition, ApplicationActionCompleteCallback callback)
        {
            TargetPosition = targetPosition;
            Callback = callback;
        }

        public bool IsPositionWithinTolerance(Transform transform)
        {
            return Vector3.Distance(transform.position, TargetPosition) <= TargetPositionTolerance;
        }

        public bool IsRotationWithinTolerance(Transform transform)
        {
            // Always passes when no target rotation was set.
            return !HasTargetRotation || Quaternion.Angle(transform.rotation, TargetRotation) <= TargetRotationTolerance;
        }

        public bool IsWithinTolerance(Transform transform)
        {
            return IsPositionWithinTolerance(transform) && IsRotationWithinTolerance(transform);
        }

        public void InvokeCallback(ApplicationActionResult result)
        {
            // A job without a callback completes silently.
            if (Callback != null)
                Callback(result);
        }
    }
}
