/*
 * Wraps one AudioSource made by SoundManager and holds its volume as a fraction of a ceiling: the
 * source's own starting volume times the manager's effect volume. Fade and SetVolume scale their
 * target by that ceiling. Damp and Undamp switch between half and full level through Fade, and a
 * flag makes repeated calls do nothing. UpdateVolume recomputes the ceiling and moves the source
 * to it only when the ceiling changed.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Audio
{
    /// <summary>
    /// Base object that handles the sources created by the Sound Manager.
    /// </summary>
    public class SoundItem
    {
        SoundManager _manager;
        AudioSource _source;
        float _defaultVolume;
        float _maxVolume;
        bool _damped = false;

        /// <summary>
        /// The original volume is read before it is scaled. For a source at 0.8 and an effect
        /// volume of 0.5, _defaultVolume is 0.8 and _maxVolume is 0.4, so Damp later fades to 0.2.
        /// </summary>
        public SoundItem(SoundManager manager, AudioSource source)
        {
            _manager = manager;
            _source = source;
            _defaultVolume = source.volume;
            source.volume *= manager.GetEffectVolume(false);
            _maxVolume = source.volume;
        }

        public void Enable()
        {
            _source.enabled = true;
        }

        public void Disable()
        {
            _source.enabled = false;
        }

        /// <summary>
        /// The fade starts at the current volume, so a fade that is interrupted continues from
        /// wherever the level is.
        /// </summary>
        public void Fade(float target, float time, ApplicationActionCompleteCallback callback = null)
        {
            _manager.Fade(_source, _source.volume, _maxVolume * target, time, callback);
        }

        public void SetVolume(float volume)
        {
            _source.volume = _maxVolume * volume;
        }

        public void UpdateVolume(float time)
        {
            float prevMaxVolume = _maxVolume;
            _maxVolume = _defaultVolume * _manager.GetEffectVolume(false);
            // With time 0 the new ceiling is applied at once; otherwise it fades there. Both go to
            // full level (1).
            if (prevMaxVolume != _maxVolume)
            {
                // Aktualieseren
                if (time == 0) SetVolume(1);
                else Fade(1, time, null);
            }
        }

        public void Damp(float time)
        {
            if (!_damped)
            {
                _damped = true;
                Fade(0.5f, time);
            }
        }

        public void Undamp(float time)
        {
            if (_damped)
            {
                _damped = false;
                Fade(1, time);
            }
        }
    }
}
