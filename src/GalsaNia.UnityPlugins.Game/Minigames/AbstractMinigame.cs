/*
 * Base for minigames. It keeps the MinigameManager it was built with and exposes that manager, its
 * Application and SendEvent, which passes event names on to the manager. The start, stop, update,
 * pause, resume and scene-change methods are empty virtual hooks for subclasses to override, and
 * this class calls none of them itself.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneChange;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Minigames
{
    /// <summary>
    /// Base class for all minigames.
    /// </summary>
    public abstract class AbstractMinigame
    {
        #region Fields

        private MinigameManager _manager;

        #endregion

        #region Properties

        protected MinigameManager Manager { get { return _manager; } }

        /// <summary>
        /// Each access reads the Application through the manager.
        /// </summary>
        protected AbstractGameApplication Application { get { return _manager.Application; } }

        #endregion

        #region Constructor

        public AbstractMinigame(MinigameManager manager)
        {
            _manager = manager;
        }

        #endregion

        #region Helper

        protected void SendEvent(string eventName)
        {
            _manager.SendEvent(eventName);
        }

        #endregion

        #region Update methods

        public virtual void StartMinigame() { }
        public virtual void StopMinigame() { }
        public virtual void Update() { }
        public virtual void Pause() { }
        public virtual void Resume() { }
        public virtual void OnSceneChanged(SceneChangeRequest request) { }

        #endregion
    }
}
