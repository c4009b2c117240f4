/*
 * Sequence action that fades the music pitch from 1 down to 0 over the action's Time, then stops
 * all music and completes.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    /// <summary>
    /// Provides functionality to lower the pitch of the current music and stop it afterwards.
    /// </summary>
    public class UnityPitchMusicAction : PitchMusicAction, IUnityAction
    {
        private AbstractGameApplication _application;
        private float _currentTime;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        /// <summary>
        /// Performs the action.
        /// </summary>
        protected override void Start()
        {
            _currentTime = base.Time;
        }

        public override void Update(int milliseconds)
        {
            base.Update(milliseconds);

            // The countdown uses Unity's frame delta rather than the milliseconds argument.
            _currentTime -= UnityEngine.Time.deltaTime;
            
            if (_currentTime > 0)
            {
                // Equals remaining time over total time: with a Time of 2 and 0.5 left, the pitch
                // is 0.25. A Time of 0 goes straight to the stop branch, so this never divides by
                // zero.
                float pitch = Mathf.Lerp(1.0f, 0, 1 - (_currentTime / base.Time));
                _application.SoundManager.SetMusicPitch(pitch);
            }
            
            else
            {
                _application.SoundManager.StopAllMusic(0);
                base.Done = true;
            }
        }
    }
}
