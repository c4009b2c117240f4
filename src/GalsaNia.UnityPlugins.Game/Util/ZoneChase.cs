using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
    /// <summary>
    /// Zone Chase dynamic springy chasing of targets.
    /// </summary>
    public class ZoneChase
    {
        /** The current value. */
        protected Vector3 _value = Vector3.zero;
        private ContinuousVector3 _speed = new ContinuousVector3(Vector3.zero, 1.0f);

        /** Gets the current value. */
        public Vector3 Value { get { return _value; } 
            set 
            { 
                _value = value;
                // The speed is reset so an assigned position does not keep the old velocity.
                _speed.Set(Vector3.zero);
            } 
        }

        public Vector3 SpeedVector { get { return _speed.Value; } }

        /**< The target dead zone distance, no movement if closer than this. */
        public float DeadZone = 0.5f;
        /**< The target cap zone distance, no acceleration if closer than this. */
        public float CapZone = 1.0f;
        /**< The maximum speed at which this object can travel. */
        public float CapSpeed = 2.0f;
        /**< How quickly this object can change speed and direction. */
        public float Agility = 20.0f;

        /// <summary>
        /// Chase towards the specified target with a given speed and agility.
        /// </summary>
        /// <param name="target">The target to chase after.</param>
        /// <param name="deltaTime">Time passed since last update.</param>
        public void Chase(Vector3 target, float deltaTime)
        {
            // The velocity eases toward the chase speed at Agility per second, so changes of
            // direction are never instant.
            _speed.Change(CalculateChaseSpeed(target), deltaTime, Agility);
            _value += _speed.Value * deltaTime;
        }

        /// <summary>
        /// Moves object by given delta without overshooting.
        /// </summary>
        /// <param name="delta">Delta to move object by.</param>
        /// <param name="deltaTime">Time passed since last update.</param>
        public void DeltaChase(Vector3 delta, float deltaTime)
        {
            // A zero delta skips normalizing and sets a target speed of zero, so the object
            // decelerates to rest.
            if(delta.magnitude > 0)
            {
	            // With the defaults, a distance of 0.75 gives t = 0.5, which becomes 0.5 × 2 = 1
	            // unit per second.
	            float speed = SmoothStep(DeadZone, CapZone, delta.magnitude) * CapSpeed;

	            delta = delta.normalized * speed;
            }

            _speed.Change(delta, deltaTime, Agility);
            _value += _speed.Value * deltaTime;
        }

        protected Vector3 CalculateChaseSpeed(Vector3 target)
        {
	        Vector3 destiny = target - _value;

	        // A zero offset is returned unchanged, as a zero target speed.
	        if(destiny.magnitude > 0)
	        {
		        float speed = SmoothStep(DeadZone, CapZone, destiny.magnitude) * CapSpeed;

		        destiny = destiny.normalized * speed;
	        }

            return destiny;
        }

        protected float SmoothStep(float min, float max, float value)
        {
	        // CapZone must be larger than DeadZone, otherwise this divides by zero.
	        float t = Mathf.Clamp01((value - min) / (max - min));

	        return t * t * t * (t * (t * 6.0f - 15.0f) + 10.0f);
        }
    }
}
