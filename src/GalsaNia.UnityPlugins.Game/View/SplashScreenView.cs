/*
 * Plays a queue of splash screens when the application enters the Splash state, then switches it
 * to Start. Show displays the background, starts the first screen and registers a main-action
 * handler that skips the current screen. Next hides the current screen and, through its hide
 * callback, flags the next one, which OnUpdate then dequeues and shows. Once the queue is empty,
 * Next sets the Start state, and leaving Splash triggers Hide.
 */
using System;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.GUI.SplashScreens;

namespace GalsaNia.UnityPlugins.Game.View
{
  [RequireApplicationComponent(typeof(GuiSystem))]
  public class SplashScreenView : AbstractApplicationComponent
  {
    #region Constants
    #endregion

    #region Type definitions
    /// <summary>
    /// Contract for one screen: Init before Show, Update each frame with the GUI delta, and an
    /// optional Hide callback used here to chain the next screen.
    /// </summary>
    public interface ISplashScreen
    {
      void Init(SplashScreenView view, GuiElementFactory factory, GuiSystem guisystem, ResourceManager manager);
      void Show();
      void Update(float delta);
      void Skip();
      void Hide(Action done = null);
      void Destroy();
    }
    #endregion

    #region Fields and Properties
    private bool                          _visible  = false;

    /// <summary>
    /// Set by the hide callback and consumed in OnUpdate, so the next screen is created from the
    /// update loop rather than inside the callback.
    /// </summary>
    private bool                          _next     = false;

    private GuiSprite                     _background = null;

    /// <summary>
    /// Screens play in enqueue order, and each is dequeued once.
    /// </summary>
    private readonly Queue<ISplashScreen> _screens    = new Queue<ISplashScreen>();
    private ISplashScreen                 _current    = null;
    #endregion

    #region Construction
    public SplashScreenView(AbstractGameApplication application) : base(application) { }
    #endregion

    #region Methods
    public override void Init() 
    {
      InitBackground();
      InitSplashScreens();
      
      base.Init();
    }
    
    protected virtual void InitSplashScreens()
    {
      // Paths are built from the runtime type name, so a subclass of this view looks up assets
      // under its own name.
      _screens.Enqueue(new ImageSplashScreen(GetType().Name + "/ng", GetType().Name + "/ng"));
      _screens.Enqueue(new ImageSplashScreen(GetType().Name + "/ka", GetType().Name + "/ka"));
      _screens.Enqueue(new ImageSplashScreen(GetType().Name + "/unity", GetType().Name + "/unity"));
    }

    private void InitBackground()
    {
      _background = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>(GetType().Name + "/Background", Application.GuiSystem.SafeFrame);
      _background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Info);
      _background.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, false));
      _background.Visible = false;
    }

    public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState) 
    {
      // Any state other than Splash hides the view, but only if it was showing.
      if (newState == ApplicationState.Splash) Show();
      else if(_visible) Hide();
    }

    public override void OnUpdate()
    {
      base.OnUpdate();

      if (_current != null) _current.Update(Application.GuiSystem.DeltaTime);

      if (_next) ShowNext();
    }

    private void Show()
    {
      _visible = true;
      _background.Show(false);

      // On the first call there is no current screen, so the first queued one is shown.
      Next();

      // Hide must pass the same action, handler and 50 to UnRegisterAction.
      Application.InputManager.RegisterAction(InputAction.MainAction, OnMainActionHandler, 50);
    }

    public void Next()
    {
      // With no current screen the first one is shown; otherwise the current one is hidden and the
      // next follows through FlagShowNext, and with nothing left the state moves to Start.
      if (_current == null) ShowNext();
      else if (_screens.Count > 0)  HideAndDetroy(FlagShowNext);
      else Application.SetApplicationState(ApplicationState.Start);
    }

    private void FlagShowNext() 
    {
      _next = true;

      // The finished screen is destroyed once its hide completes, before OnUpdate replaces
      // _current.
      if (_current != null) _current.Destroy();
    }

    private void ShowNext() 
    {
      _next = false;

      // Needs a queued screen; Queue.Dequeue throws InvalidOperationException when it is empty.
      _current = _screens.Dequeue();

      _current.Init(this, Application.GuiElementFactory, Application.GuiSystem, Application.ResourceManager);
      _current.Show();
    }

    private void HideAndDetroy(Action done = null) 
    {
      // With no current screen, the callback runs at once.
      if (_current != null) _current.Hide(done);
      else if (done != null) done();
    }

    private void Hide()
    {
      Application.InputManager.UnRegisterAction(InputAction.MainAction, OnMainActionHandler, 50);

      // Hides and destroys at once, without waiting for the screen's own hide to finish.
      _current.Hide();
      _current.Destroy();
      
      _background.Hide(false);

      _visible = false;
    }

    private bool OnMainActionHandler(InputAction action, InputManager.InputState state, bool handled)
    {
      // Any fresh activation not already handled is consumed, even when no screen is current;
      // returning true marks it handled.
      if (!handled && state == InputManager.InputState.Activated)
      {
        if (_current != null) 
        {
          _current.Skip();
        }
        return true;
      }
      return false;
    }

    #endregion
  }
}
