using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View
{
  /// <summary>
  /// The title screen in front of the closed book: a tap (or the enter key) opens the main menu.
  /// </summary>
  [RequireApplicationComponent(typeof(GuiSystem))]
  public class StartScreenView : AbstractApplicationComponent
  {
    #region Fields and Properties
    private bool  _visible = false;
    /// <summary>
    /// Set by a press on this screen and required for the release to count.
    /// </summary>
    private bool  _pressed = false;

    private Label _text    = null;
    #endregion

    #region Construction
    public StartScreenView(AbstractGameApplication application) : base(application) { }
    #endregion

    #region Methods
    public override void Init()
    {
      _text = Application.GuiElementFactory.CreatePropertyBound<Label>(GetViewName() + "/Text", Application.GuiSystem.SafeFrame);
      _text.LocaKey = GetTextKey();
      _text.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Menu);
      _text.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, false, false));
      _text.AddHideEffect(EffectFactory.AlphaFadeOut(0.25f, false, false));
      _text.Visible = false;

      base.Init();
    }

    /// <summary>
    /// Subclasses can change the property path and the text key.
    /// </summary>
    protected virtual string GetViewName()
    {
      return "StartScreenView";
    }

    protected virtual string GetTextKey()
    {
      return "startscreen_start";
    }

    public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
    {
      if (newState == ApplicationState.Start) Show();
      else if (_visible) Hide();
    }

    public override void OnUpdate()
    {
      base.OnUpdate();

      // The Return key starts the menu on key down, unlike the main action, which waits for
      // release.
      if (_visible && Input.GetKeyDown(KeyCode.Return)) StartMainMenu();
    }

    private void Show()
    {
      _visible = true;
      // Reset here so a press that began before this screen appeared cannot complete on its
      // release.
      _pressed = false;
      _text.Show(false);

      // the book is seen through the start level's default shot (no scene change has identified the shots yet)
      Application.CameraManager.IdentifyShots();
      Application.CameraManager.SwitchShot("default", false, null, false);

      Application.InputManager.RegisterAction(InputAction.MainAction, OnMainActionHandler, 50);
    }

    private void Hide()
    {
      Application.InputManager.UnRegisterAction(InputAction.MainAction, OnMainActionHandler, 50);

      _text.Hide(false);
      _visible = false;
    }

    private void StartMainMenu()
    {
      Application.SetApplicationState(ApplicationState.MainMenu);
    }

    private bool OnMainActionHandler(InputAction action, InputManager.InputState state, bool handled)
    {
      // The press is recorded even when another handler already handled it. Only the release must
      // be unhandled.
      if (_visible && state == InputManager.InputState.Activated) _pressed = true;
      if (!handled && _visible)
      {
        // wait for the release of a tap made on this screen, so the tap does not reach the opening book
        if (state == InputManager.InputState.Deactivated && _pressed) StartMainMenu();
        // While visible, this screen consumes every unhandled main action.
        return true;
      }
      return false;
    }
    #endregion
  }
}
