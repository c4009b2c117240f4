/*
 * Plays one music item at a time on a shared audio source and keeps a queue of pending items that
 * priority decides. Play refreshes, replaces or ignores an item compared with the current one;
 * replacing clears the queue, enqueues the new item and fades the current one out. Update must run
 * each frame: it advances the current item and drops it once its Update returns true. It then
 * dequeues the next item and starts it with half that item's fade time. The damped flag is kept on
 * the player, not the item, so a newly started item is damped again.
 */
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Audio
{
    public class MusicPlayer
    {
        public MusicItem CurrentMusic { get { return _currentMusic; } }

        private SoundManager _manager;
        private AudioSource _source;
        private MusicItem _currentMusic;
        private Queue<MusicItem> _musicQueue;

        public MusicPlayer(SoundManager manager, AudioSource source)
        {
            _manager = manager;
            _source = source;
            _source.volume = manager.GetMusicVolume();
            _musicQueue = new Queue<MusicItem>();
        }

        public void Play(MusicItem item, bool force = false)
        {
            if (item == null)
                return;

            //no running music; queue it so the next update starts it
            if (_currentMusic == null)
            {
                // With nothing playing, the queue is replaced only if it is empty, the item's
                // priority is at least the head item's, or force is set; otherwise the item is
                // dropped. Example: head priority 5, item priority 3, no force: ignored.
                if (_musicQueue.Count == 0 || item.Priority >= _musicQueue.Peek().Priority || force)
                {
                    _musicQueue.Clear();
                    Enqueue(item);
                }
            }
            else if (_currentMusic != null)
            {
                //if target state is current state, update and stop everything else
                if (_currentMusic.MusicId == item.MusicId && _currentMusic.IsPlaying)
                {
                    _currentMusic.Apply(item);
                }
                else if (item.Priority >= _currentMusic.Priority || force)
                {
                    _musicQueue.Clear();
                    Enqueue(item);
                    // The queued item is not started here; Update starts it only after the current
                    // item reports it has finished, so the fade-out plays before the switch.
                    _currentMusic.Stop(item.FadeTime);
                }
                //else ignore because lower priority is not allowed to overwrite higher priority
            }
        }

        public void Enqueue(MusicItem item)
        {
            if (item == null)
                return;

            _musicQueue.Enqueue(item);
        }

        /// <summary>
        /// The queue is left intact, so any queued item starts as soon as the current one finishes
        /// fading.
        /// </summary>
        public void Stop(float fadeTime)
        {
            //don't instantly stop but fade
            if (_currentMusic != null)
                _currentMusic.Stop(fadeTime);
        }

        public void StopAll(float fadeTime)
        {
            _musicQueue.Clear();
            Stop(fadeTime);
        }

        public void Fade(float targetValue, float time)
        {
            if (_currentMusic != null)
                _currentMusic.Fade(targetValue, time);
        }

        internal void UpdateVolume(float time)
        {
            // With no current item, the source volume is reset directly from the manager's music
            // volume.
            if (_currentMusic != null)
                _currentMusic.UpdateVolume(time);
            else
                _source.volume = _manager.GetMusicVolume();
        }

        public void Update(float deltaTime)
        {
            // A finished item is cleared and the next queued one is started in the same call.
            if (_currentMusic != null && _currentMusic.Update(deltaTime))
                _currentMusic = null;

            if (_currentMusic == null && _musicQueue.Count > 0)
            {
                _currentMusic = _musicQueue.Dequeue();
                _currentMusic.Play(_source, _currentMusic.FadeTime * 0.5f);
                // Damping is re-applied to the fresh item because _damped outlives the item it was
                // set on.
                if (_damped)
                    _currentMusic.Damp(_currentMusic.FadeTime * 0.5f);
            }
        }

        private bool _damped = false;

        public void Damp(float time)
        {
            // Damp and Undamp do nothing when no item is playing, so the flag changes only while
            // something plays.
            if (!_damped && _currentMusic != null)
            {
                _damped = true;
                _currentMusic.Damp(time);
            }
        }

        public void Undamp(float time)
        {
            if (_damped && _currentMusic != null)
            {
                _damped = false;
                _currentMusic.Undamp(time);
            }
        }

        internal void Pitch(float pitch)
        {
            if(_currentMusic != null)
            {
                _currentMusic.Pitch(pitch);
            }
        }

        internal void ResetPriority()
        {
            // Priority 0 lets any later Play with a non-negative priority replace the current
            // item.
            if (_currentMusic != null)
                _currentMusic.Priority = 0;
        }
    }
}
