using GalsaNia.Game.Core.Game;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.Config;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game
{
    /// <summary>
    /// Base for every application component. The application creates each one with itself as the
    /// only constructor argument. It calls Init once MayInitialize returns true, and it counts the
    /// component as ready only after SetInitialized.
    /// </summary>
    public abstract class AbstractApplicationComponent
    {
        private bool _isInitialized = false;
        private AbstractGameApplication _application;
        private GameContext _context;
        private UnityGameControl _control;

        public AbstractGameApplication Application { get { return _application; } }
        public GameContext Context { get { return _context; } }
        public UnityGameControl Control { get { return _control; } }
        public bool IsInitialized { get { return _isInitialized; } }

        public AbstractApplicationComponent(AbstractGameApplication application)
        {
            _application = application;
        }

        /// <summary>
        /// Checks if all object requirements are satisfied for initializing this object.
        /// </summary>
        /// <returns></returns>
        public bool MayInitialize()
        {
            // The attribute lookup includes inherited attributes, so requirements declared on a
            // base class also apply. A component with no requirements may always initialize.
            foreach (RequireApplicationComponent requirement in 
                this.GetType().GetCustomAttributes(typeof(RequireApplicationComponent), true))
            {
                // An initialized component of the required type or of any subclass of it satisfies
                // the requirement. Components that are only pending do not count.
                if (!Application.InitializedComponents.Exists(
                    (comp) => comp.GetType() == requirement.RequiredComponent 
                        || comp.GetType().IsSubclassOf(requirement.RequiredComponent)))
                {
                    return false;
                }
            }
            return true;
        }

        protected void SetInitialized()
        {
            // Repeated calls are no-ops, so the application is told only once about this
            // component.
            if (!_isInitialized)
            {
                Debug.Log(this.ToString() + " initialized");
                _isInitialized = true;
                Application.ComponentInitialized(this);
            }
        }

        /// <summary>
        /// Initialize the component. Called after MayInitialize() returns true.
        /// Per default this sets the component initialized immediately.
        /// Override this method to add initialization code.
        /// Make shure your overwritten methods call SetInitialized() so the component is seen as initialized.
        /// </summary>
        public virtual void Init()
        {
            SetInitialized();
        }

        ///
        /// Events which can be overwritten
        public virtual void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            // Overrides must call this base method, or Context and Control keep their old values.
            // Both are null before the first game starts and after a game is unloaded.
            _context = newContext;
            _control = newControl;
        }

        public virtual void OnConfigChanged(ConfigData oldConfig, ConfigData newConfig) { }

        public virtual void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState) { }

        /// <summary>
        /// Raised when the screen resolution changes.
        /// </summary>
        /// <param name="oldResotion">Previous Screen resolution. Will be same as newResolution when this is raised on startup before Init.</param>
        /// <param name="newResolution">The new resolution.</param>
        public virtual void OnScreenResolutionChanged(Resolution oldResotion, Resolution newResolution) { }

        public virtual void OnSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions) { }

        public virtual void OnSceneChange(SceneChangeRequest request) { }

        public virtual void OnSceneChanged(SceneChangeRequest request) { }

        public virtual void OnSceneChangeComplete(SceneChangeRequest request, SceneChangeActions actions) { }

        public virtual void OnShotChanged(SceneCamera newShot) { }

        public virtual void OnUpdate() { }

        public virtual void OnLateUpdate() { }

        public virtual void OnApplicationPause(Boolean paused) { }

        public virtual void OnQuit() { }

        ///
        /// Helper
        ///

        /// <summary>
        /// Search for all Behaviours with the IApplicationComponentBehaviour interface and hookup their implementation of the component to the given component reference.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="component"></param>
        protected void SetComponentBehaviours<T>(T component) where T : AbstractApplicationComponent
        {
            // Only behaviours on active objects are found, so objects enabled later are never
            // hooked up by this call.
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in GameObject.FindObjectsOfType<MonoBehaviour>())
            {
                if (HasInterface(behaviour, typeof(IApplicationComponentBehaviour<T>)))
                {
                    behaviours.Add(behaviour);
                }
            }

            foreach (MonoBehaviour behaviour in behaviours)
            {
                // The lookup needs a public SetComponent taking exactly T. A behaviour without one
                // is skipped silently.
                MethodInfo methodInfo = behaviour.GetType().GetMethod("SetComponent", new Type[] { typeof(T) });
                if (methodInfo != null)
                {
                    methodInfo.Invoke(behaviour, new object[] { component });
                }
            }
        }

        private Boolean HasInterface(MonoBehaviour behaviour, Type inf)
        {
            // Interfaces are compared exactly, so a behaviour declared for a base type of T does
            // not match.
            Type[] inactiveBehaviourInterfaces = behaviour.GetType().GetInterfaces();
            foreach (Type bInf in inactiveBehaviourInterfaces)
            {
                if (bInf == inf) return true;
            }
            return false;
        }
    }
}
