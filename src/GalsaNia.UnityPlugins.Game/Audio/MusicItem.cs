/*
 * MusicItem plays one music clip on an AudioSource that it is handed, built either from a
 * MusicRequest or from explicit parameters. Play stores the source and then either starts the clip
 * or waits out a delay. Each call to Update with elapsed seconds moves the item through Idle,
 * Playing, Paused and Canceled: it restarts loops, schedules random pauses, fades out after Stop
 * and finally unloads the clip. Loudness is the item's own volume times the SoundManager music
 * volume, also scaled by a damp factor, and fades are handed to SoundManager.Fade. Play must run
 * before Stop completes, Fade or UpdateVolume, because they use the stored source.
 */
namespace GalsaNia.UnityPlugins.Game.Audio
{
    using System;
    using UnityEngine;

    using GalsaNia.UnityPlugins.Game.ApplicationComponents;
    using GalsaNia.UnityPlugins.Game.Behaviours.Audio;

    public class MusicItem
    {
        public enum MusicPlayMode
        {
            Once,
            Loop,
            LoopDelayed
        }

        public enum MusicState
        {
            Idle,
            Playing,
            Paused,
            Canceled
        }

        private SoundManager _sndManager;
        private ResourceManager _resManager;

        private string _musicId;             // id of the audio clip
        private int _priority;               // priority of the clip (higher priority != better chance to be played)
        private float _minDelay, _maxDelay;  // if LoopDelayed then delay until the next playback
        private float _fadeTime;             // seconds to fade in and out
        private float _volume;
        private float _maxVolume;
        /// <summary>
        /// Damp sets this to 0.5 and Undamp sets it back to 1; StartPlayback multiplies it into the
        /// starting volume, so a loop restart while damped starts at half.
        /// </summary>
        private float _dampFactor = 1f;      // volume factor while damped

        private MusicState _state;           // current state of the clip
        private MusicPlayMode _playMode;

        private AudioSource _source;

        /// <summary>
        /// It is counted down only in the Paused and Canceled states.
        /// </summary>
        private float _currentDelay = 0;     // delay until next playback or amount of seconds until the clip stops

        public string MusicId
        {
            get
            {
                return _musicId;
            }
        }
        
        public int Priority
        {
            get
            {
                return _priority;
            }
            set
            {
                _priority = value;
            }
        }
        
        public float FadeTime
        {
            get
            {
                return _fadeTime;
            }
        }

        public float Volume
        {
            get
            {
                return _volume;
            }
        }

        public MusicItem(SoundManager sndManager, ResourceManager resManager, MusicRequest requester)
        {
            _sndManager = sndManager;
            _resManager = resManager;

            _musicId = requester.musicId;
            _priority = requester.priority;
            _minDelay = requester.minDelay;
            _maxDelay = requester.maxDelay;
            _playMode = requester.playMode;
            _fadeTime = requester.fadeTime;
            _volume = requester.volume;
            // For example, a request volume of 0.8 with a music volume of 0.5 gives 0.4. The value
            // is computed again in Play and UpdateVolume.
            _maxVolume = _volume * _sndManager.GetMusicVolume();

            _state = MusicState.Idle;
        }

        /// <summary>
        /// This constructor leaves _minDelay and _maxDelay at 0 and cannot choose LoopDelayed: loop
        /// true gives Loop and anything else gives Once.
        /// </summary>
        public MusicItem(SoundManager sndManager, ResourceManager resManager, string musicId, int priority, float volume = 1f, float fade = 1f, bool loop = false)
        {
            _sndManager = sndManager;
            _resManager = resManager;

            _musicId = musicId;
            _priority = priority;
            _playMode = loop == true ? MusicPlayMode.Loop : MusicPlayMode.Once;
            _fadeTime = fade;
            _volume = volume;
            _maxVolume = _volume * _sndManager.GetMusicVolume();

            _state = MusicState.Idle;
        }

        /// <summary>
        /// Copies the playback settings but not the id, state, source or countdown, so an item that
        /// is running keeps going with the new parameters. The source volume changes only on the
        /// next StartPlayback, Fade or UpdateVolume.
        /// </summary>
        public void Apply(MusicItem item)
        {
            _priority = item._priority;
            _playMode = item._playMode;
            _fadeTime = item._fadeTime;
            _volume = item._volume;
            _maxVolume = item._maxVolume;
        }

        // play this music at the assigned audio source
        public void Play(AudioSource source, float delay)
        {
            _source = source;
            _maxVolume = _volume * _sndManager.GetMusicVolume();
            Debug.Log("Music '" + _musicId + "' plays");

            // A positive delay enters Paused with a countdown; zero or a negative delay starts at
            // once.
            if (delay > 0)
            {
                PausePlayback(delay);
            }
            else
            {
                StartPlayback();
            }
        }

        // when play music instantly
        private void StartPlayback()
        {
            // The clip is fetched from the ResourceManager on every start, including each loop
            // restart.
            _source.clip = _resManager.GetMusic(_musicId);
            // For example, a max volume of 0.4 while damped gives 0.4 * 0.5 = 0.2.
            _source.volume = _maxVolume * _dampFactor;
            _source.pitch = 1.0f;
            _source.Play();

            _state = MusicState.Playing;
        }

        // play the music after some delay
        private void PausePlayback(float delay)
        {
            _state = MusicState.Paused;
            _currentDelay = delay;
        }

        public void Stop(float fadeTime)
        {
            Debug.Log("Music '" + _musicId + "' fades out");
            _state = MusicState.Canceled;
            _currentDelay = fadeTime;
        }

        // returns whether the item is finished and may be disposed
        public bool Update(float deltaTime)
        {
            // While Playing, a source that has stopped means the clip has run out, so the play
            // mode decides what comes next.
            if (_state == MusicState.Playing && !_source.isPlaying)
            {
                switch (_playMode)
                {
                    case MusicPlayMode.Loop:
                        StartPlayback();
                        break;
                    case MusicPlayMode.LoopDelayed:
                        // Picks a random pause between the two delay bounds; the Paused branch
                        // then restarts the clip when it runs out.
                        PausePlayback(UnityEngine.Random.Range(_minDelay, _maxDelay));
                        break;
                    // Once mode unloads the clip and reports the item as finished.
                    default:
                        Unload();
                        return true;
                }
            }
            else if (_state == MusicState.Paused)
            {
                // The start happens on the first call after the countdown reaches zero or below.
                // For example, a delay of 1.0 with steps of 0.4 goes 0.6, 0.2, -0.2 and starts on
                // the fourth call.
                if (_currentDelay > 0)
                    _currentDelay -= deltaTime;
                else
                    StartPlayback();
            }
            else if (_state == MusicState.Canceled)
            {
                if (_currentDelay > 0)
                {
                    // Each step removes the share deltaTime/remaining of the current volume, which
                    // gives a linear fade. For example, 0.6 with 1.0 s left and a 0.25 s step
                    // gives 0.45 with 0.75 s left, then 0.30.
                    _source.volume -= _source.volume / _currentDelay * deltaTime;
                    _currentDelay -= deltaTime;
                }
                else
                {
                    // A Stop with a fade time of zero ends on the next Update.
                    _source.Stop();
                    Unload();
                    return true;
                }
            }
            return false;
        }

        private void Unload()
        {
            // The clip is detached from the source before it is handed to the ResourceManager for
            // unloading.
            if (_source != null && _source.clip != null)
            {
                AudioClip clip = _source.clip;
                _source.clip = null;
                _resManager.UnloadResource(clip);
            }
        }

        /// <summary>
        /// Reads the global music volume again and acts only if _maxVolume changed. It fades to the
        /// new value over time seconds, or sets it at once when time is zero or less.
        /// </summary>
        public void UpdateVolume(float time)
        {
            float maxVolume = _maxVolume;
            _maxVolume = _volume * _sndManager.GetMusicVolume();

            if (maxVolume != _maxVolume)
            {
                if (time > 0)
                    Fade(1f, time);
                else
                    _source.volume = _maxVolume;
            }
        }

        /// <summary>
        /// Fades to half of _maxVolume and records the factor for later restarts.
        /// </summary>
        public void Damp(float time)
        {
            _dampFactor = 0.5f;
            Fade(0.5f, time);
        }

        public void Undamp(float time)
        {
            _dampFactor = 1f;
            Fade(1f, time);
        }

        /// <summary>
        /// targetValue is a fraction of _maxVolume, and the fade starts from the source's current
        /// volume.
        /// </summary>
        public void Fade(float targetValue, float time)
        {
            _sndManager.Fade(_source, _source.volume, _maxVolume * targetValue, time, null);
        }

        /// <summary>
        /// Each StartPlayback resets the pitch to 1.
        /// </summary>
        internal void Pitch(float pitch)
        {
            if(_source != null)
                _source.pitch = pitch;
        }

        /// <summary>
        /// An item that is Paused during its delay reports false.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return _state == MusicState.Playing;
            }
        }
    }
}
