/*
 * Stores evenly spaced pose samples and returns an interpolated position or rotation for a time.
 * The time is given either in seconds, which are divided by Length, or already normalized to 0..1.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    /// <summary>
    /// World space placement of a character over an animation, sampled at even steps from start to end.
    /// </summary>
    public class AnimationReference : ScriptableObject
    {
        public float Length;
        public Vector3[] Positions = new Vector3[0];
        public Quaternion[] Rotations = new Quaternion[0];

        public Vector3 GetReferencePosition(float time)
        {
            return GetNormalizedReferencePosition(Normalize(time));
        }

        public Quaternion GetReferenceRotation(float time)
        {
            return GetNormalizedReferenceRotation(Normalize(time));
        }

        public Vector3 GetNormalizedReferencePosition(float normalizedTime)
        {
            if (Positions.Length == 0)
                return Vector3.zero;

            int index;
            float t = GetSample(normalizedTime, Positions.Length, out index);
            // The Min keeps the second sample in range when index is already the last one.
            return Vector3.Lerp(Positions[index], Positions[Mathf.Min(index + 1, Positions.Length - 1)], t);
        }

        public Quaternion GetNormalizedReferenceRotation(float normalizedTime)
        {
            if (Rotations.Length == 0)
                return Quaternion.identity;

            int index;
            float t = GetSample(normalizedTime, Rotations.Length, out index);
            return Quaternion.Slerp(Rotations[index], Rotations[Mathf.Min(index + 1, Rotations.Length - 1)], t);
        }

        private float Normalize(float time)
        {
            // A Length of zero or less maps every time to 0, which is the first sample.
            return Length > 0f ? time / Length : 0f;
        }

        private static float GetSample(float normalizedTime, int count, out int index)
        {
            // Example: with 5 samples, normalized 0.6 gives position 2.4, so index 2 and fraction
            // 0.4 between samples 2 and 3. At 1.0 the position is 4, giving index 4 and fraction
            // 0, so the last sample is returned. Times outside 0..1 clamp to the ends.
            float position = Mathf.Clamp01(normalizedTime) * (count - 1);
            index = Mathf.Min((int)position, count - 1);
            return position - index;
        }
    }
}
