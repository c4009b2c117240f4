using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Audio
{
    /// <summary>
    /// This class provides functionality to smoothly change a float value over a time.
    /// </summary>
    public class GlobalFade
    {
        private float _currentVolume;

        private float _startVolume;
        private float _targetVolume;
        private float _time;
        private float _currentTime;
        private bool _enabled;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="start">the start value</param>
        public GlobalFade(float start)
        {
            _currentVolume = start;

            _startVolume = start;
            _currentTime = 0;
            _enabled = false;
        }

        /// <summary>
        /// sets the current value to a specific value
        /// </summary>
        /// <param name="value"></param>
        public void Set(float value)
        {
            // Set cancels any running fade, so a later AddTime cannot overwrite the value just
            // set.
            _currentVolume = value;
            _enabled = false;
        }

        /// <summary>
        /// sets a target value to reach in a certain time
        /// </summary>
        /// <param name="value">The target value</param>
        /// <param name="time">time in seconds</param>
        public void Move(float value, float time)
        {
            // The fade starts from the current value, not the old target, so a Move issued
            // mid-fade carries on from where it is.
            _startVolume = _currentVolume;
            _targetVolume = value;
            _time = time;
            _currentTime = 0;
            _enabled = true;
        }

        /// <summary>
        /// updates the current fading ammount
        /// </summary>
        /// <param name="deltaTime">the timettep</param>
        public void AddTime(float deltaTime)
        {
            // Without an active Move, the value changes only through Set.
            if (_enabled)
            {
                _currentTime += deltaTime;

                // Strict comparison means a step that lands exactly on _time takes the lerp branch
                // with t = 1, which already gives the target. Example: Move(1, 2) from 0 gives
                // 0.25 after 0.5 s and exactly 1 once more than 2 s have passed.
                if (_currentTime > _time)
                {
                    // if the time is over, set it to the target value
                    _currentVolume = _targetVolume;
                    _enabled = false;
                }
                else
                {
                    // do the "fading" with linear interpolation:
                    _currentVolume = Mathf.Lerp(_startVolume, _targetVolume, (_currentTime / _time));
                }
            }
        }

        /// <summary>
        /// Returns the current value
        /// </summary>
        public float CurrentVolume
        {
            get
            {
                return _currentVolume;
            }
        }
    }
}
