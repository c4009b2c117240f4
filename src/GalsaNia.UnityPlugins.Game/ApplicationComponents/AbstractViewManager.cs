/*
 * Application component that keeps a list of views and passes lifecycle events on to them.
 * Subclasses call CreateView, which gets an instance from the abstract InstantiateView and
 * registers it. After that, update, config, game context and scene change events reach every
 * registered view once the base component has handled them. Init is the exception: the views are
 * initialized first, then the base component.
 */
using System.Collections.Generic;

using GalsaNia.Game.Core.Game;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.Config;
using GalsaNia.UnityPlugins.Game.View;
using GalsaNia.UnityPlugins.Game.SceneChange;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    [RequireApplicationComponent(typeof(GuiElementFactory))]
    public abstract class AbstractViewManager : AbstractApplicationComponent
    {
        /// <summary>
        /// Views are only ever added to this list, so every created view receives all later events.
        /// </summary>
        private List<AbstractView> _views = new List<AbstractView>();

        public AbstractViewManager(AbstractGameApplication application) : base(application)
        {
        }

        protected virtual T CreateView<T>() where T : AbstractView
        {
            T view = InstantiateView<T>();
            _views.Add(view);
            return view;
        }

        protected abstract T InstantiateView<T>() where T : AbstractView;

        protected void HideAllViews()
        {
            _views.ForEach(view => view.Hide());
        }

        public override void Init()
        {
            // Only views registered by this point receive Init from here.
            InitializeViews();
            base.Init();
        }

        private void InitializeViews()
        {
            _views.ForEach(view => view.Init());
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Each view advances by the GUI system's delta time.
            _views.ForEach(view => view.Update(Application.GuiSystem.DeltaTime));
        }

        public override void OnConfigChanged(ConfigData oldConfig, ConfigData newConfig)
        {
            base.OnConfigChanged(oldConfig, newConfig);
            _views.ForEach(view => view.OnConfigChanged(oldConfig, newConfig));
        }

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
            _views.ForEach(view => view.OnGameContextChanged(oldContext, newContext, oldControl, newControl));
        }

        public override void OnSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions)
        {
            base.OnSceneChangeRequested(request, actions);
            _views.ForEach(view => view.OnSceneChangeRequested(request, actions));
        }
    }
}
