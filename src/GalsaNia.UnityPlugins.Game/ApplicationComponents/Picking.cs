/*
 * Forwards picking to a single provider object that matches the configured input type, controller
 * or classic, and rebuilds it whenever the input setting changes. The enabled flag is kept here so
 * that a provider created later starts in the same enabled state. Update, context and scene-change
 * callbacks, as well as position queries, are passed on to the current provider, and with no
 * provider they do nothing or return null.
 */
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.PickingProvider;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    /// <summary>
    /// Picks the scene object under the cursor (or in front of the avatar with a controller) and the position to walk to.
    /// The work is done by the picking provider matching the configured input type.
    /// </summary>
    [RequireApplicationComponent(typeof(InputManager))]
    public class Picking : AbstractApplicationComponent
    {
        private AbstractPickingProvider _provider;
        private bool _enabled = true;

        public Picking(AbstractGameApplication application) : base(application) { }

        public override void Init()
        {
            // The provider is created before base.Init, so it exists before the base class's init
            // logic runs.
            SetInputType(Application.Config.Data.Input);
            base.Init();
        }

        public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig)
        {
            // A null old config means this is the first configuration, so a provider is built.
            // Otherwise it is rebuilt only when the input type actually changed.
            if (oldConfig == null || oldConfig.Input != newConfig.Input)
                SetInputType(newConfig.Input);
        }

        private void SetInputType(Config.InputType type)
        {
            // The old provider is disabled before it is replaced, so only one provider stays
            // active at a time.
            if (_provider != null)
                _provider.Disable();

            if (type == Config.InputType.Controller)
                _provider = new ControllerPickingProvider(this, _enabled);
            else
                _provider = new ClassicPickingProvider(this, _enabled);
        }

        public void Enable()
        {
            // The flag is stored even when no provider exists yet, so the next provider starts
            // enabled.
            _enabled = true;
            if (_provider != null)
                _provider.Enable();
        }

        public void Disable()
        {
            // The flag is stored even when no provider exists yet, so the next provider starts
            // disabled.
            _enabled = false;
            if (_provider != null)
                _provider.Disable();
        }

        /// <summary>
        /// The point in the scene under the cursor, null if there is none.
        /// </summary>
        public Vector3? PickPosition()
        {
            // Null when no provider has been created yet, or when the provider finds no position.
            return _provider != null ? _provider.GetPosition() : null;
        }

        public override void OnUpdate()
        {
            if (_provider != null)
                _provider.Update();
        }

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            // The base runs first, so the component's Context is already switched when the
            // provider is told about the change.
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
            if (_provider != null)
                _provider.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
        }

        public override void OnSceneChange(SceneChangeRequest request)
        {
            if (_provider != null)
                _provider.OnSceneChange(request);
        }

        public override void OnSceneChanged(SceneChangeRequest request)
        {
            if (_provider != null)
                _provider.OnSceneChanged(request);
        }

        public override void OnShotChanged(SceneCamera newShot)
        {
            if (_provider != null)
                _provider.OnShotChanged(newShot);
        }
    }
}
