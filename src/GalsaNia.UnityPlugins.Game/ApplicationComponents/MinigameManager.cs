/*
 * Builds a registry of minigame implementations by reflection when Init runs, keyed by the
 * MinigameId of each MinigameAttribute on a subclass of AbstractMinigame, and then drives at most
 * one active instance. It listens to the current game context's MinigameSystem: a start event
 * activates the matching registered implementation if none is running, and a stop event stops and
 * clears it. State changes pause or resume the active minigame, and update and scene-change calls
 * reach it only while it is active. SendEvent goes back through the context's MinigameSystem, and
 * only while a minigame is active.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Minigames;
using GalsaNia.UnityPlugins.Game.SceneChange;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public class MinigameManager : AbstractApplicationComponent
    {
        /// <summary>
        /// Holds one instance per MinigameId; the first type that registers an ID keeps it.
        /// </summary>
        private Dictionary<string, AbstractMinigame> _minigames;
        /// <summary>
        /// Null means no minigame is running; every forwarding method checks this before calling
        /// into it.
        /// </summary>
        private AbstractMinigame _currentMinigame = null;
        public MinigameManager(AbstractGameApplication application)
            : base(application)
        {
        }

        public override void Init()
        {
            _minigames = new Dictionary<string, AbstractMinigame>();

            // Only types in the executing assembly are found, and IsSubclassOf leaves out
            // AbstractMinigame itself.
            var types = System.Reflection.Assembly.GetExecutingAssembly().GetTypes();
            foreach (var type in types)
            {
                if (type.IsSubclassOf(typeof(AbstractMinigame)))
                {
                    // Passing false ignores attributes inherited from base classes. A type with
                    // several attributes gets a separate instance for each distinct ID.
                    var attributes = type.GetCustomAttributes(typeof(MinigameAttribute), false);
                    foreach (MinigameAttribute attribute in attributes)
                    {
                        // A later type declaring an ID that is already registered is skipped
                        // without a message.
                        if (!_minigames.ContainsKey(attribute.MinigameId))
                        {
                            try
                            {
                                // The type needs a constructor that accepts this manager. A
                                // throwing constructor is logged and skipped, so one failing
                                // minigame does not stop the rest from registering.
                                var minigame = Activator.CreateInstance(type, this) as AbstractMinigame;
                                if (minigame != null)
                                    _minigames.Add(attribute.MinigameId, minigame);
                            }
                            catch(Exception ex)
                            {
                                Debug.LogWarning(string.Format("Unable to instaniate Minigame '{0}': {1}", attribute.MinigameId, ex.Message));
                            }
                        }
                    }
                }
            }

            base.Init();
        }

        public override void OnGameContextChanged(GalsaNia.Game.Core.Game.GameContext oldContext, GalsaNia.Game.Core.Game.GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

            // The handlers are removed from the old context before they are added to the new one,
            // so the old context can no longer start or stop minigames.
            if (oldContext != null)
            {
                oldContext.MinigameSystem.MinigameStarted -= MinigameStarted;
                oldContext.MinigameSystem.MinigameStopped -= MinigameStopped;
            }
            if (newContext != null)
            {
                newContext.MinigameSystem.MinigameStarted += MinigameStarted;
                newContext.MinigameSystem.MinigameStopped += MinigameStopped;
            }
        }

        /// <summary>
        /// called when application state changes, paused, ingame, etc.
        /// </summary>
        /// <param name="oldState"></param>
        /// <param name="newState"></param>
        public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
        {
            base.OnApplicationStateChanged(oldState, newState);

            if (_currentMinigame != null)
            {
                // Any state other than Ingame pauses the active minigame, and returning to Ingame
                // resumes it.
                if (newState == ApplicationState.Ingame)
                    _currentMinigame.Resume();
                else
                    _currentMinigame.Pause();
            }
        }

        private void MinigameStarted(Minigame minigame)
        {
            // A start event is ignored while another minigame is running or when its ID was never
            // registered.
            if (_currentMinigame == null && _minigames.ContainsKey(minigame.Id))
            {
                StartMinigame(minigame.Id);
            }
        }

        /// <summary>
        /// There is no check here: an unknown id throws KeyNotFoundException, and an already active
        /// minigame is replaced without StopMinigame being called on it.
        /// </summary>
        public void StartMinigame(string id)
        {
            _currentMinigame = _minigames[id];
            _currentMinigame.StartMinigame();
        }

        public void StopCurrentMinigame()
        {
            // Clearing the field after stopping makes repeated calls do nothing.
            if (_currentMinigame != null)
            {
                _currentMinigame.StopMinigame();
                _currentMinigame = null;
            }
        }

        private void MinigameStopped()
        {
            StopCurrentMinigame();
        }

        public override void OnUpdate()
        {
            if (_currentMinigame != null) _currentMinigame.Update();
        }

        public override void OnSceneChanged(SceneChangeRequest request)
        {
            if (_currentMinigame != null) _currentMinigame.OnSceneChanged(request);
        }

        public void SendEvent(string eventName)
        {
            if(_currentMinigame!=null && Context!=null)
                Context.MinigameSystem.SendEvent(eventName);
        }
    }
}
