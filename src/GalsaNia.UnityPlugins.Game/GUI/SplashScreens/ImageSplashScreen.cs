using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.SplashScreens
{
    /// <summary>
    /// Splash screen that displays one image and has a given duration.
    /// You are also allowed to skip the image view by clicking into the screen.
    /// </summary>
    public class ImageSplashScreen: View.SplashScreenView.ISplashScreen
    {
        /// <summary>
        /// The internal name of the glsplash sprite.
        /// Cannot be changed after constucting.
        /// </summary>
        private readonly string _name = null;

        /// <summary>
        /// The resource name of splash screen image.
        /// Cannot be changed after constucting.
        /// </summary>
        private readonly string _resource = null;

        /// <summary>
        /// The splash screen view.
        /// </summary>
        private View.SplashScreenView _view = null;

        /// <summary>
        /// The factory to create the gui_splashimage sprite.
        /// </summary>
        private GuiElementFactory _factory = null;

        /// <summary>
        /// The actual gui_splashimage sprite.
        /// </summary>
        private GuiSprite _image = null;

        /// <summary>
        /// The duration a splash screen should be displayed at least.
        /// </summary>
        /// <remarks>Set to -1 once the next splash screen has been requested.</remarks>
        private float _duration = 5.0f;

        /// <summary>
        /// Constructors and sets the name of splash screen image and their resource name.
        /// </summary>
        public ImageSplashScreen(string name, string resource)
        {
            _name = name;
            _resource = resource;
        }

        /// <summary>
        /// Creates the sprite; must run before Show, Hide or Destroy, which use it without a null
        /// check.
        /// </summary>
        public void Init(View.SplashScreenView view, ApplicationComponents.GuiElementFactory factory,
                         ApplicationComponents.GuiSystem guisystem, ResourceManager manager)
        {
            _view = view;
            _factory = factory;

            // Create Splash Screen.
            _image = factory.Create<GuiSprite>(_name, guisystem.SafeFrame);
            _image.ZDepth = ApplicationComponents.GuiSystem.LayerToZDepth(ApplicationComponents.GuiSystem.Layer.Info) - 1;

            // Setup fade effects.
            _image.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f));
            _image.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f));

            // Setup position and size.
            _image.HAnchor = Container.HorizontalAlignment.Center;
            _image.HOrigin = Container.HorizontalAlignment.Center;
            _image.VAnchor = Container.VerticalAlignment.Center;
            _image.VOrigin = Container.VerticalAlignment.Center;

            // Setup texture.
            Texture2D image = manager.GetGuiTexture(_resource);
            // A missing texture leaves the sprite at its default size with no texture; the screen
            // still runs its duration.
            if (image != null) {
                _image.Width = image.width;
                _image.Height = image.height;

                _image.TextureAtlas = image;
            }
        }

        public void Show()
        {
            _image.Show();
        }

        public void Update(float delta)
        {
            // Waits while an effect blocks, so the countdown starts after the fade-in; -1 means
            // Next was already requested.
            if (_image == null || _image.IsBlocking() || _duration == -1.0f)
                return;

            // Counts down, then calls Next exactly once, e.g. 5 s at 0.5 s per frame calls Next on
            // the eleventh update.
            if (_duration > 0.0f) _duration -= delta;
            else {
                _view.Next();
                _duration = -1.0f;
            }
        }

        public void Skip()
        {
            // Ignored during a fade, so a click cannot jump screens mid-effect.
            if (_image != null && !_image.IsBlocking())
                _view.Next();
        }

        public void Hide(Action done = null)
        {
            // done runs from the sprite's OnEffectDone event, so it waits for the effect instead
            // of running at once.
            if (done != null) _image.OnEffectDone += (source, args) => done();

            _image.Hide();
        }

        public void Destroy()
        {
            // Afterwards the sprite is null, so Update and Skip do nothing; Show and Hide must not
            // be called again.
            _factory.Destroy(_image);
            _image = null;
        }
    }
}
