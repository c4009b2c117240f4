/*
 * Pulses two joints' uniform scale around 1 with a sine wave, and shifts the second joint's wave
 * by PhaseOffset.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    public class BonePulse : MonoBehaviour
    {
        public Transform JointA = null;
        private Transform _myJointA = null;

        public Transform JointB = null;
        private Transform _myJointB = null;

        private float _T = 0;
        public float Speed = 0;
        public float PhaseOffset = 0;
        public float Strength = 0;

        void Awake()
        {
            _myJointA = Instantiate(JointA) as Transform;
            _myJointB = Instantiate(JointB) as Transform;
        }

        public void LateUpdate()
        {
            float dt = Time.deltaTime;
            // The phase advances by Speed radians per second and wraps at 2π to keep the float
            // small. For example, with Strength 0.1 and _T at π/2 the first joint's scale becomes
            // 1.1.
            _T = (_T + dt * Speed) % (2 * Mathf.PI);


            // The clones made in Awake supply these scales.
            JointA.localScale = _myJointA.localScale;
            JointB.localScale = _myJointB.localScale;


            float oSin = Mathf.Sin(_T) * Strength;
            // LateUpdate runs after the frame's Update calls and animation, so this scale is the
            // one that gets rendered.
            JointA.localScale = new Vector3(1 + oSin, 1 + oSin, 1 + oSin);

            float oCos = Mathf.Sin(_T + PhaseOffset) * Strength;
            JointB.localScale = new Vector3(1 + oCos, 1 + oCos, 1 + oCos);

        }
    }
}
