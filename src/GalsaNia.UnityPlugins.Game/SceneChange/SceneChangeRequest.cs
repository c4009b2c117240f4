/*
 * Holds the settings of a single scene change as plain properties: source and target scene, target
 * shot, avatar spawning and placement, and curtain fading. GuiSystem reads UseCurtain together
 * with ExitFadeTime and EnterFadeTime, fading only when the curtain is used and the time is above
 * zero; otherwise the curtain switches at once.
 */
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.SceneChange
{
    public class SceneChangeRequest
    {
        private bool _restorePlacementOfAvatar;

        private string _fromScene;
        private string _targetScene;
        private string _targetShot;

        private float _exitFadeTime;
        private float _enterFadeTime;

        private bool _spawnAvatar;
        private bool _useCurtain;

        private ISpawnPoint _spawnPoint;

        public bool RestorePlacementOfAvatar
        {
            get { return _restorePlacementOfAvatar; }
            set { _restorePlacementOfAvatar = value; }
        }

        public string FromSceneId
        {
            get { return _fromScene; }
            set { _fromScene = value; }
        }

        public string TargetSceneId
        {
            get { return _targetScene; }
            set { _targetScene = value; }
        }

        public string TargetShot
        {
            get { return _targetShot; }
            set { _targetShot = value; }
        }

        /// <summary>
        /// Seconds for the curtain to come down before the switch; zero or less means no timed exit
        /// fade and no blocking action.
        /// </summary>
        public float ExitFadeTime
        {
            get { return _exitFadeTime; }
            set { _exitFadeTime = value; }
        }

        /// <summary>
        /// Seconds for the curtain to rise after the switch; zero or less raises it at once.
        /// </summary>
        public float EnterFadeTime
        {
            get { return _enterFadeTime; }
            set { _enterFadeTime = value; }
        }

        public bool SpawnAvatar
        {
            get { return _spawnAvatar; }
            set { _spawnAvatar = value; }
        }

        public bool UseCurtain
        {
            get { return _useCurtain; }
            set { _useCurtain = value; }
        }

        public ISpawnPoint SpawnPoint
        {
            get { return _spawnPoint; }
            set { _spawnPoint = value; }
        }
    }
}
