/*
 * Plays a clip loaded by name from Resources through an AudioSource passed in. Init must run
 * before Play so the source has its clip, and the other members pass straight to the source.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Media
{
    /// <summary>
    /// 使用预置资源的音频播放器
    /// </summary>
    class DefaultAudio : IMedia
    {
        #region  Fields

        private string _resouce = null;
        private AudioSource _audio = null;

        #endregion

        #region  Constructors

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="audio">传入一个AudioSource组件对象</param>
        /// <param name="resouce">资源名称，资源需放置到Resource目录下</param>
        public DefaultAudio(AudioSource audio, string resouce)
        {
            this._resouce = resouce;
            this._audio = audio;
        }

        #endregion
        #region  Methods

        public void Init()
        {
            // If nothing is found, or the asset is not an AudioClip, the cast yields null and the
            // clip is left empty.
            _audio.clip = Resources.Load(_resouce) as AudioClip;
        }

        public void Play()
        {
            _audio.Play();
        }

        public void Pause()
        {
            _audio.Pause();
        }

        public void Stop()
        {
            _audio.Stop();
        }

        /// <summary>
        /// Mirrors the source's own state, including changes made to it from outside.
        /// </summary>
        public bool isPlaying
        {
            get
            {
                return _audio.isPlaying;
            }
        }

        #endregion
    }
}
