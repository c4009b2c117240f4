/*
 * Runs one speech request at a time through a small state machine. PlaySpeech resets the state and
 * asks the ResourceManager for the clip, and OnSpeechLoaded stores that clip. Update, which the
 * owner must call every frame, counts down the delay, starts the source, keeps its volume current
 * and notices when playback ends. Finish is the single exit for success, failure and cancel: it
 * empties the source and then hands the result to the caller's callback. Pause and Resume hold
 * both the countdown and the playback.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Audio
{
    /// <summary>
    /// Plays the spoken texts of one character on its speech source, one at a time.
    /// The source holds a clip only while the character speaks.
    /// </summary>
    public class CharacterSpeechPlayer
    {
        /// <summary>
        /// Chosen per request and passed to SoundManager.GetSpeechVolume when playback starts and
        /// on each playing frame.
        /// </summary>
        public bool IsBackgroundSpeech { get; private set; }

        private AudioSource _source;
        private SoundManager _manager;
        private ResourceManager _resources;

        private SpokenTextAsset _text;
        private ApplicationActionCompleteCallback _onComplete;
        private AudioClip _clip;
        private float _delay;
        private bool _started;
        private bool _paused;

        public CharacterSpeechPlayer(AudioSource source, SoundManager manager, ResourceManager resources)
        {
            _source = source;
            _manager = manager;
            _resources = resources;
        }

        public void PlaySpeech(SpokenTextAsset text, float delay, bool backgroundSpeech, ApplicationActionCompleteCallback onComplete)
        {
            // Replacing a running request ends it first, so its caller still receives Canceled
            // before the new request begins.
            if (_text != null)
                CancelSpeech();

            _text = text;
            _onComplete = onComplete;
            _delay = delay;
            // Clearing the clip and the started flag makes Update wait until this request's clip
            // has arrived.
            _clip = null;
            _started = false;
            IsBackgroundSpeech = backgroundSpeech;

            _resources.GetSpeech(text.SpeechFileId, OnSpeechLoaded);
        }

        private void OnSpeechLoaded(string speechFileId, AudioClip clip)
        {
            // A load that arrives after its request was canceled, or after it was replaced by one
            // for another file, is ignored, so it cannot start or fail the current speech.
            if (_text == null || _text.SpeechFileId != speechFileId)
                return;

            if (clip == null)
            {
                Debug.LogWarning("No speech for spoken text '" + _text.Id + "' (" + speechFileId + ")");
                // Ending as Failed here matters, because otherwise Update would keep returning
                // early while waiting for a clip.
                Finish(ApplicationActionResult.Failed);
                return;
            }

            _clip = clip;
        }

        public void CancelSpeech()
        {
            if (_text != null)
                Finish(ApplicationActionResult.Canceled);
        }

        public bool IsSpeaking()
        {
            return _text != null;
        }

        public bool IsSpeaking(SpokenTextAsset text)
        {
            // Reference comparison: true only for this exact asset object.
            return _text != null && _text == text;
        }

        public void Pause()
        {
            if (_paused)
                return;

            _paused = true;
            if (_started)
                _source.Pause();
        }

        public void Resume()
        {
            if (!_paused)
                return;

            _paused = false;
            if (_started)
                _source.Play();
        }

        public void Update()
        {
            // The delay only counts down once the clip is loaded. Pausing freezes both the
            // countdown and the end check; a paused source reports not playing, which would
            // otherwise read as finished.
            if (_text == null || _paused || _clip == null)
                return;

            if (!_started)
            {
                // Example: a delay of 0.5 s at 0.02 s per frame starts playback on the 25th frame
                // after loading.
                _delay -= Time.deltaTime;
                if (_delay > 0)
                    return;

                _source.clip = _clip;
                _source.volume = _manager.GetSpeechVolume(IsBackgroundSpeech);
                _source.Play();
                _started = true;
                Debug.Log("Speaking '" + _text.Id + "' (" + _clip.name + ", " + _clip.length + " s)");
            }
            else if (_source.isPlaying)
            {
                // Re-read on every frame, so changes to the speech volume setting apply during
                // playback.
                _source.volume = _manager.GetSpeechVolume(IsBackgroundSpeech);
            }
            else
            {
                Finish(ApplicationActionResult.Success);
            }
        }

        private void Finish(ApplicationActionResult result)
        {
            // The callback is taken and the state cleared before it is called, so a callback that
            // starts a new speech at once keeps that new state intact.
            ApplicationActionCompleteCallback onComplete = _onComplete;

            if (_started)
                _source.Stop();
            _source.clip = null;

            _text = null;
            _onComplete = null;
            _clip = null;
            _started = false;

            if (onComplete != null)
                onComplete(result);
        }
    }
}
