/*
 * Smooths a value over time with cubic eases that can overlap. EaserBase runs one ease from a
 * start value to an end value over a duration. ContinuesEaser keeps a list of these, adds each
 * one's change per update to its running value, calls its listener after each update while easing
 * and fires OnEaseDone when the last ease ends. A target requested mid-ease starts a further ease
 * from the previous target instead of restarting, so the running value reaches the newest target
 * once all eases finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public static class EaseUtil
    {
        /// <summary>
        /// _time holds progress from 0 to 1, and is set to -1 once the ease has finished.
        /// </summary>
        private class EaserBase
        {
            float _from = -1;
            float _to = -1;
            float _duration = -1;
            float _current = -1;
            float _last = -1;
            float _time = -1;

            public EaserBase(float from, float to, float duration)
            {
                _from = from;
                _to = to;
                _duration = duration;
                _current = _last = _from;
                _time = 0;
            }

            public float From { get { return _from; } }
            public float To { get { return _to; } }
            public float Current { get { return _current; } }

            /// <summary>
            /// Reading this resets the baseline, so a second read with no Update in between returns
            /// 0.
            /// </summary>
            public float Delta
            {
                get
                {
                    var delta = _current - _last;
                    _last = _current;
                    return delta;
                }
            }

            /// <summary>
            /// Progress grows by deltaTime / duration and is clamped to 1; for example, duration 2
            /// and deltaTime 0.5 give t = 0.25 and current = from + (to - from) * 0.15625. The
            /// update that reaches 1 sets current exactly to the target and still returns true;
            /// later calls return false.
            /// </summary>
            public bool Update(float deltaTime)
            {
                if (_time != -1)
                {
                    _time += (deltaTime) * (1 / _duration);
                    _time = Math.Min(_time, 1);
                    if (_time <= 1)
                    {
                        _current = cubicInOut(_from, _to, _time);
                        if (_time == 1)
                        {
                            _time = -1;
                        }
                        return true;
                    }
                }
                return false;
            }

            private float cubicInOut(float a, float b, float t)
            {
                // 3t² - 2t³ has zero slope at both ends and gives the midpoint of a and b at t =
                // 0.5.
                return a + (b - a) * ((-2) * t * t * t + 3 * t * t);
            }
        }

        public class ContinuesEaser
        {
            float _current = 0;
            float _last_to = 0;

            public float Current { get { return _current; } }

            public float To { get { return _last_to; } }

            List<EaserBase> _easers = new List<EaserBase>();

            Action<ContinuesEaser> _easerListener = null;

            public bool IsEasing()
            {
                return _easers.Count > 0;
            }

            public EventUtil<Action<ContinuesEaser>> OnEaseDone = new EventUtil<Action<ContinuesEaser>>();
            public EventUtil<Action<ContinuesEaser>> OnEaseCanceled = new EventUtil<Action<ContinuesEaser>>();

            /// <summary>
            /// Listeners run while the easers are still in the list, and the running value stays
            /// where it stopped.
            /// </summary>
            public void Cancel()
            {
                OnEaseCanceled.Invoke(this);
                _easers.Clear();
            }

            public ContinuesEaser(Action<ContinuesEaser> easerListener)
            {
                _easerListener = easerListener;
            }

            /// <summary>
            /// Will update all easers, call _easerListener and fire OnEaseDone if applicable
            /// </summary>
            /// <param name="deltaTime"></param>
            /// <returns>true if it was easing now</returns>
            public bool Update(float deltaTime)
            {
                // The easers run side by side, not in sequence. Easing 0→10 and then requesting 20
                // adds a 10→20 easer, and the two deltas add up until the value reaches 20. When
                // the list empties, the value is snapped to the last target.
                if (_easers.Count > 0)
                {
                    for (int i = 0; i < _easers.Count; i++)
                    {
                        var easer = _easers[i];

                        if (easer.Update(deltaTime))
                        {
                            _current += easer.Delta;
                        }
                        else
                        {
                            _easers.Remove(easer);
                            if (_easers.Count == 0)
                                _current = _last_to;
                        }
                    }

                    _easerListener.Invoke(this);
                    if (_easers.Count == 0)
                        OnEaseDone.Invoke(this);

                    return true;
                }
                else
                    return false;
            }

            /// <summary>
            /// Starts from 0 when no ease is running.
            /// </summary>
            public void Ease(float to, float duration)
            {
                Ease(0, to, duration);
            }

            /// <summary>
            /// While easing, from is ignored and the new ease starts at the previous target; when
            /// idle, the running value jumps to from.
            /// </summary>
            public void Ease(float from, float to, float duration)
            {
                if (_easers.Count > 0)
                {
                    _easers.Add(new EaserBase(_last_to, to, duration));
                }
                else
                {
                    _current = from;
                    _easers.Add(new EaserBase(from, to, duration));

                }
                _last_to = to;
            }
        }
    }
}
