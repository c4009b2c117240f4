using UnityEngine;

using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;

namespace GalsaNia.UnityPlugins.Game.View
{
    /// <summary>
    /// 
    /// USAGE:
    /// 
    /// Notes:
    /// For each chapter included in the game you need to place a loadscreen texture in 
    /// Resources/gui/LoadingScreenView/<chaptername>.png (make sure to have it in the texture
    /// atlas list in the resource manager
    /// 
    /// Initialization
    /// Add this component to your startup scene and make sure it is added to the application subsystems
    /// 
    /// Show:
    /// To show and hide the loading screen simply change the applications main state to 
    /// Loading and back to Play.
    /// 
    /// To make the appropriate background get loaded you need to call 'SetTargetedChapter' 
    /// right BEFORE you change the applications state to Loading
    /// 
    /// Special case:
    /// If your game does not have different main chapters or if the application does not know which one 
    /// will be loaded next simply don't call 'SetTargetedChapter'. Then the screen will just be black
    /// (or whatever color you set)
    /// </summary>
    [RequireApplicationComponent(typeof(GuiSystem))]
    public class LoadingScreenView : AbstractApplicationComponent
    {
        /// <summary>
        /// Created in Init. The other members use it without null checks, so Init must run before
        /// SetTargetedChapter, Show or Hide.
        /// </summary>
        private GuiSprite _background = null;

        public LoadingScreenView(AbstractGameApplication application) : base(application) { }

        public override void Init()
        {
            InitBackground();
            base.Init();
        }

        protected virtual string GetViewName()
        {
            return "LoadingScreenView";
        }

        public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
        {
            base.OnApplicationStateChanged(oldState, newState);

            // Every state other than Loading hides the screen, including changes between two
            // non-loading states.
            if (newState == ApplicationState.Loading)
                Show();
            else
                Hide();
        }

        private void InitBackground()
        {
            // The sprite key and the texture path both start with GetViewName(), so a subclass
            // that overrides it must provide matching resources under its own name.
            _background = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>(GetViewName() + "/Background", Application.GuiSystem.Screen);
            // Placed on the Loading layer so it draws at that layer's depth.
            _background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Loading);
            _background.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, true, true));
            _background.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, true, true));
            _background.OnEffectDone += OnEffectDoneHandler;
            _background.Substantial = false;
        }

        public void SetTargetedChapter(string chapername)
        {
            // The texture is looked up as "<view name>/<chapter>", e.g.
            // "LoadingScreenView/chapter1". If the lookup returns null, the sprite stays black.
            _background.TextureAtlas = Application.ResourceManager.GetGuiTexture(GetViewName() + "/" + chapername);
            
            if (_background.TextureAtlas != null)
            {
                _background.Color = Color.white;
                // The source region spans the whole texture, e.g. a 1024×512 texture gives Rect(0,
                // 0, 1024, 512).
                _background.SourceRegion = new Rect(0, 0, _background.TextureAtlas.width, _background.TextureAtlas.height);   
            }
            else
            {
                _background.Color = Color.black;
            }
        }

        protected virtual void Show()
        {
            _background.Show(false);
        }

        protected virtual void Hide()
        {
            _background.Hide(false);
        }

        private void OnEffectDoneHandler(object sender, ItemEventArgs<string> args)
        {
            // Unloading waits for the hide effect to finish, so the texture stays in place during
            // the fade-out. Resetting to black means a later Show without SetTargetedChapter shows
            // a plain black screen.
            if (args.Value == "hide")
            {
                // if we are finishing the hide effect unload the background
                if (_background.TextureAtlas != null)
                {
                    Application.ResourceManager.UnloadResource(_background.TextureAtlas);
                    _background.TextureAtlas = null;
                    _background.Color = Color.black;
                }                
            }
        }
    }
}
