/*
 * Plays the action's music through the application's sound manager when the action starts, then
 * runs the base start; SetApplication must come first.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityPlayMusicAction : PlayMusicAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            _application.SoundManager.PlayMusic(MusicId, Priority, Volume, Fade, Loop, false);
            base.Start();
        }
    }
}
