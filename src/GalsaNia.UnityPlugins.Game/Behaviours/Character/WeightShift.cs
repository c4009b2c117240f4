using System;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    /// <summary>
    /// Class that represents a weight shift on a character. Transitions between
    /// states based on variable speed control.
    /// </summary>
    public class WeightShift
    {
        float _time = 0.0f;
        float _baseSpeed = 0.0f;
        float _shiftTarget = 0.0f;
        float _duration = 0.0f;

        /// <summary>
        /// The shift value changes at a rate set each frame by _weightShiftSpeed. That speed itself
        /// ramps at Agility per second, so sudden target changes are smoothed twice.
        /// </summary>
        ContinuousFloat _weightShift = new ContinuousFloat(0.0f, 1.0f);
        ContinuousFloat _weightShiftSpeed = new ContinuousFloat(0.0f, 1.0f);

        public WeightShift(float agility)
        {
            _weightShiftSpeed.ChangePerSecond = agility;
        }

        /// <summary>
        /// Gets the current weight shift value.
        /// </summary>
        public float Value
        {
            get
            {
                return _weightShift.Value;
            }
        }

        /// <summary>
        /// Gets or sets agility of this shift.
        /// </summary>
        public float Agility
        {
            get
            {
                return _weightShiftSpeed.ChangePerSecond;
            }
            set
            {
                _weightShiftSpeed.ChangePerSecond = value;
            }
        }

        /// <summary>
        /// Updates the state of this shift after dt amount of seconds.
        /// </summary>
        /// <param name="dt">Time in seconds passed since last update.</param>
        public void Update(float dt)
        {
            _time += dt;
            float distance;

            // Within the duration the value is pulled toward the target. After it, the value
            // relaxes back toward 0.
            if (_time < _duration)
            {
                // The target speed is proportional to the remaining distance, so movement slows
                // near the goal. For example, speed 2, value 0.2 and target 1 give a target speed
                // of 1.6.
                distance = _baseSpeed * Math.Abs(_shiftTarget - _weightShift.Value);
                _weightShiftSpeed.Change(distance, dt);
                _weightShift.Change(_shiftTarget, dt, _weightShiftSpeed.Value);
            }
            else
            {
                distance = _baseSpeed * Math.Abs(_weightShift.Value);
                _weightShiftSpeed.Change(distance, dt);
                _weightShift.Change(0, dt, _weightShiftSpeed.Value);
            }
        }

        /// <summary>
        /// Applies a shift -> relax pattern with given speed and duration.
        /// </summary>
        /// <param name="target">The weight shift target point.</param>
        /// <param name="speed">The speed to use.</param>
        /// <param name="duration">The duration of the shift.</param>
        public void Shift(float target, float speed, float duration)
        {
            _time = 0.0f;
            _shiftTarget = target;
            _duration = duration;
            _baseSpeed = speed;
        }

        /// <summary>
        /// Eases up the shifting state towards normal, ignoring any
        /// set durations. 
        /// </summary>
        /// <param name="speed">The speed to use for relaxing timeframe.</param>
        public void Relax(float speed)
        {
            // A zero duration sends the next Update into the relax branch, because _time is only
            // ever increased by dt. _time is not reset here.
            _duration = 0.0f;
            _baseSpeed = speed;
        }
    }
}
