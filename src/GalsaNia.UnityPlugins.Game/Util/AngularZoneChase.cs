using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
    /// <summary>
    /// Angular Zone Chase dynamic springy chasing of targets.
    /// </summary>
    public class AngularZoneChase 
    {
        /// <summary>
        /// Viewer is the pivot: both the current and the target direction are measured from it.
        /// </summary>
        public Vector3 Viewer;

        /**< The target dead zone angle, no movement if closer than this */
        public float DeadZone = 2.5f;
        /**< The target cap zone angle, no acceleration if closer than this */
        public float CapZone = 10.0f;
        /**< The maximum speed at which this object can travel */
        public float CapSpeed = 10.0f;
        
        /** The current value */
        protected Vector3 _value = Vector3.zero;
	    protected ContinuousFloat _chaseSpeedAngle = new ContinuousFloat(0.0f, 1.0f);

        /** Gets the current value */
        public Vector3 Value { get { return _value; }
            set
            {
                _value = value;
                // Assigning Value resets the angular speed, so a jump does not carry the old
                // momentum.
                _chaseSpeedAngle.Set(0);
            }
        }

        /// <summary>
        /// Chase towards the specified target with a given speed and agility.
        /// </summary>
        /// <param name="target">The target to chase after.</param>
        /// <param name="deltaTime">Time passed since last update.</param>
        public void Chase(Vector3 target, float deltaTime)
        {
            Vector3 chaseVector;

            chaseVector = CalculateChaseSpeed(target, deltaTime);

            _value += chaseVector * deltaTime;
        }

        protected Vector3 CalculateChaseSpeed(Vector3 target, float deltaTime)
        {
	        Vector3 destinyDirection = (target - Viewer).normalized;

            Vector3 currentDirection = (Value - Viewer).normalized;

	        float angle = Vector3.Angle(currentDirection, destinyDirection);

            // The zone factor is 0 within DeadZone degrees and 1 beyond CapZone. With the defaults
            // 2.5 and 10, an angle of 6.25 gives 0.5.
            float zone = SmoothStep(DeadZone, CapZone, angle);

            // Acceleration shrinks as speed grows. With CapSpeed 10 it is 15 at rest and 5 at full
            // speed.
            float acceleration = 1.5f * CapSpeed - _chaseSpeedAngle.Value;

            _chaseSpeedAngle.Change(zone*CapSpeed, deltaTime, acceleration);

	        Vector3 directionDelta = target - Value;

	        float p;

	        // No movement below 0.05 speed or with zero distance or angle. This also keeps the
	        // division below from dividing by zero.
	        if(directionDelta.magnitude > 0.0f && angle > 0.0f && _chaseSpeedAngle.Value > 0.05f)
	        {
		        // The result is speed per degree scaled by distance. For example, speed 5,
		        // distance 2 and angle 10 give 1 unit per second.
		        p = _chaseSpeedAngle.Value * (directionDelta.magnitude / angle);

		        return directionDelta.normalized * p;
	        }
	        else
	        {
		        return Vector3.zero;
	        }
        }

        protected float SmoothStep(float min, float max, float value)
        {
            // CapZone must be larger than DeadZone, otherwise this divides by zero.
            float t = Mathf.Clamp01((value - min) / (max - min));

            // This evaluates 6t^5 - 15t^4 + 10t^3, which has zero slope at both ends. For example,
            // t = 0.5 gives 0.5.
            return t * t * t * (t * (t * 6.0f - 15.0f) + 10.0f);
        }
    }
}
