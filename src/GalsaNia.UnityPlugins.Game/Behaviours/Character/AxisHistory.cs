namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    /// <summary>
    /// Manages all stick-position data.
    /// </summary>
    public class AxisHistory
    {
        public float _retentionPeriod = 1;

        /// <summary>
        /// Oldest entry first: DropObsoleteEntries only ever inspects the front, so recording times
        /// must not decrease.
        /// </summary>
        private Queue<AxisData> _recordings = new Queue<AxisData>();

        public AxisHistory(float retentionPeriod)
        {
            this._retentionPeriod = retentionPeriod;
        }

        /// <summary>
        /// Return the mean direction in the time frame (so [t to t], excluding data before time t)
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public Vector2 GetDir(float t)
        {
            return this.GetDir(t, t);
        }

        /// <summary>
        /// For the given angle, tries to return the time difference to reach half the angle difference - considering
        /// that changing the throttle direction would lead to lesser relative nudge.
        /// </summary>
        /// <param name="t1">starting time (corresponds to angle input)</param>
        /// <param name="t2">current time</param>
        /// <returns></returns>
        public float GetNudge(float t1, float t2)
        {
            Vector2 curDir = this.GetDir(t1, t2);
            float len = curDir.magnitude;
            // -1 means no result: the mean direction is too short to give a direction, or the
            // window is reversed.
            if (len < 0.05f || t2 < t1)
                return -1.0f;

            AxisData lastData = null;
            Vector2 signal = new Vector2();
            foreach (AxisData data in _recordings)
            {
                if (lastData != null)
                {
                    if (data.Time < t1 || lastData.Time > t2)
                    {
                        lastData = data;
                        continue;
                    }

                    float l = Math.Max(lastData.Time, t1);
                    float r = Math.Min(data.Time, t2);

                    Vector2 v1 = lastData.Direction;
                    Vector2 d = data.Direction - lastData.Direction;
                    float m = (((l + r) * 0.5f) - lastData.Time) / (data.Time - lastData.Time);

                    Vector2 m1 = v1 + m * d;

                    float k = (r - l) / (t2 - t1);
                    Vector2 s = k * m1;
                    // Stops in the segment where the running sum would pass half the mean length.
                    if ((signal + s).magnitude > len * 0.5f)
                    {
                        float rem = len * 0.5f - signal.magnitude;
                        // Linear within the segment: with rem 0.1, a contribution of 0.4 and a
                        // segment from 1 to 2, the answer is 1.25.
                        float t = l + (r - l) * (rem / s.magnitude);
                        return t;
                    }

                    signal = signal + s;
                }

                lastData = data;
            }

            return -1.0f;
        }

        public Vector2 GetDir(float t1, float t2)
        {
            // Each step uses a pair of neighbouring samples, so fewer than two recordings give a
            // zero vector.
            AxisData lastData = null;
            Vector2 result = new Vector2();
            foreach (AxisData data in this._recordings)
            {
                if (lastData != null)
                {
                    // Skips segments lying wholly outside [t1, t2].
                    if (data.Time < t1 || lastData.Time > t2)
                    {
                        lastData = data;
                        continue;
                    }

                    float l = Math.Max(lastData.Time, t1);
                    float r = Math.Min(data.Time, t2);

                    Vector2 v1 = lastData.Direction;
                    Vector2 d = data.Direction - lastData.Direction;
                    // Fraction of the way from lastData to data at the midpoint of the overlap [l,
                    // r]. For samples at 0 and 1 and a window of 0.5 to 1, m is 0.75.
                    float m = (((l + r) * 0.5f) - lastData.Time) / (data.Time - lastData.Time);

                    Vector2 m1 = v1 + m * d;

                    if (t2 > t1)
                    {
                        // Weights each segment by its share of the window, so the sum is a
                        // time-weighted mean. For a window of 0 to 2, a 0.5-long overlap gets k =
                        // 0.25.
                        float k = (r - l) / (t2 - t1);
                        result += k * m1;
                    }
                    else
                        return m1; // l and r are equal, we just want m1 for the current data.
                }

                lastData = data;
            }

            return result;
        }

        public float GetAngle(float t)
        {
            Vector2 dir = this.GetDir(t);
            // Angle in radians measured from +y towards +x. A zero direction yields 0.
            return Mathf.Atan2(dir.x, dir.y);
        }

        public float GetAngle(float t1, float t2)
        {
            Vector2 dir = this.GetDir(t1, t2);
            return Mathf.Atan2(dir.x, dir.y);
        }

        /// <summary>
        /// Removes all Recorded directions.
        /// </summary>
        public void Clear()
        {
            this._recordings.Clear();
        }

        /// <summary>
        /// Adds a new entry into the recordings.
        /// </summary>
        /// <param name="stick">raw stick direction</param>
        /// <param name="time">timestamp</param>
        public void Record(Vector2 stick, float time)
        {
            this._recordings.Enqueue(new AxisData(stick, time));
            this.DropObsoleteEntries(time);
        }

        private void DropObsoleteEntries(float time)
        {
            // Keeps entries no older than the retention period before the newest time, e.g. a
            // period of 1 at time 5.3 drops anything before 4.3.
            while (this._recordings.Count > 0 && this._recordings.Peek().Time < (time - this._retentionPeriod))
                this._recordings.Dequeue();
        }

        private class AxisData
        {
            public float Time;
            public Vector2 Direction;

            public AxisData(Vector2 dir, float time)
            {
                this.Time = time;
                this.Direction = dir;
            }
        }
    }
}
