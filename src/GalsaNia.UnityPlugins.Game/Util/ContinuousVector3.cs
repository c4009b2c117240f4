/*
 * Moves a Vector3 toward a target by at most ChangePerSecond × deltaTime per Change call, and
 * never past the target. Set jumps straight to a value.
 */
using UnityEngine;
using System;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.Util {
    public class ContinuousVector3 {
        public Vector3 _value;

        /// <summary>
        /// The constructor's cps, which defaults to 1, replaces the field's initial 5.
        /// </summary>
        public ContinuousVector3(Vector3 value, float cps = 1) {
            _changePerSecond = cps;
            _value = value; 
        }
        private float _changePerSecond = 5;

        public float ChangePerSecond {
            get { return _changePerSecond; }
            set { _changePerSecond = value; }
        }

        public void Set(Vector3 value) {
            _value = value;
        }

        public void Change(Vector3 value, float deltaTime) {
            Change(value, deltaTime, _changePerSecond);
        }

        public void Change(Vector3 value, float deltaTime, float changePerSecond) {
            Vector3 delta = value - _value;
            if (delta.magnitude > 0) {
                float flen = delta.magnitude;
                // From (0,0,0) toward (3,4,0), with distance 5, deltaTime 2 and a rate of 1, the
                // step is 2 along the direction, giving (1.2,1.6,0).
                flen = Math.Min(deltaTime * changePerSecond, Math.Abs(flen));
                _value += delta.normalized * flen;
            }
        }

        public Vector3 Value {
            get { return _value; }
        }
    }
}
