using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using GalsaNia.Game.Core.Util;
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.Config;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.Notification;
using GalsaNia.UnityPlugins.Game.Util;
using GuiSystem = GalsaNia.UnityPlugins.Game.ApplicationComponents.GuiSystem;
using GalsaNia.UnityPlugins.Game.View.Properties;

namespace GalsaNia.UnityPlugins.Game.View
{
    /// <summary>
    /// Notifications display information to the user.
    /// If a notification has more than 1 option the user has to decide how to proceed.
    /// </summary>
    [RequireApplicationComponent(typeof(GuiSystem))]
    public class NotificationView : AbstractApplicationComponent
    {
        /// <summary>
        /// The standard notification settings.
        /// </summary>
        private NotificationSettings _settings = null;

        /// <summary>
        /// The sprite to avoid clicking the background.
        /// </summary>
        private GuiSprite _noClickLayer = null;

        /// <summary>
        /// The background sprite.
        /// </summary>        
        private GuiSprite _background = null;

        /// <summary>
        /// The background sprite for a small message.
        /// </summary>        
        private GuiSprite _backgroundSmall = null;

        /// <summary>
        /// The background sprite for a large message.
        /// </summary>        
        private GuiSprite _backgroundBig = null;

        /// <summary>
        /// The margin around the text.
        /// </summary>        
        private Margin _margin = null;

        /// <summary>
        /// The margin around the text for a small message.
        /// </summary>        
        private Margin _marginSmall = null;

        /// <summary>
        /// The margin around the text for a large message.
        /// </summary>        
        private Margin _marginBig = null;

        /// <summary>
        /// The text.
        /// </summary>
        private Label _msg = null;

        /// <summary>
        /// The option selection indicator.
        /// </summary>
        private GuiSprite _indicator = null;

        /// <summary>
        /// The phisical options that are created for the notification.
        /// </summary>
        private Dictionary<LabelButton, NotificationOption> _options = new Dictionary<LabelButton, NotificationOption>();

        /// <summary>
        /// Upper bound for the scaled background width. At TextScale 1.25, a width of 800 becomes
        /// 1000, but 1200 would become 1500 and is capped to 1400.
        /// </summary>
        private int maxBackgroundWidthScaled = 1400;

        /// <summary>
        /// The notification.
        /// </summary>
        private INotificationData _notification = null;

        /// <summary>
        /// A delayed notification next in line to be shown after the current got hidden.
        /// </summary>
        private INotificationData _pendingNotification = null;


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="application">The game application.</param>
        public NotificationView(AbstractGameApplication application) : base(application)
        {
            // Do nothing.
        }


        /// <summary>
        /// Initialization.
        /// </summary>
        public override void Init()
        {
            // Order matters. The backgrounds take their depth from the no click layer, the margins
            // are parented to the backgrounds, and the message is parented to the small margin, so
            // each must exist before the next.
            InitSettings();
            InitNoClickLayer();
            InitBackgroundSmall();
            InitBackgroundBig();
            InitMargins();
            InitMsg();
			base.Init();
        }

        /// <summary>
        /// Initializes the settings.
        /// </summary>
        private void InitSettings()
        {
            _settings = Application.GuiSystem.LoadGlobalSettings<NotificationSettings>(GetType().Name + "/Settings");
        }

        /// <summary>
        /// Initializes the no click layer.
        /// </summary>
        private void InitNoClickLayer()
        {
            // Create the no click layer.
            _noClickLayer = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>(GetType().Name + "/NoClickLayer", Application.GuiSystem.Screen);
            // The layer fades only to alpha 0.3. It dims the screen behind the notification
            // instead of covering it.
            _noClickLayer.AddShowEffect(EffectFactory.AlphaFade(0, 0.3f, 0.3f, false, true));
            _noClickLayer.AddHideEffect(EffectFactory.AlphaFade(0.3f, 0, 0.3f, false, true));
            _noClickLayer.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Info);
            _noClickLayer.Visible = false;
        }

        /// <summary>
        /// Initializes the background small.
        /// </summary>
        private void InitBackgroundSmall()
        {
            // Create the background.
            _backgroundSmall = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>(GetType().Name + "/BacgroundSmall", Application.GuiSystem.SafeFrame);
            _backgroundSmall.AddShowEffect(EffectFactory.AlphaFadeIn(0.3f, true, true));
            _backgroundSmall.AddHideEffect(EffectFactory.AlphaFadeOut(0.3f, true, true));
            // Both backgrounds report to the same handler, so a finished "hide" on either one can
            // bring up a pending notification.
            _backgroundSmall.OnEffectDone += OnEffectDoneHandler;
            // One depth step below the no click layer. The options and the indicator take the same
            // step below the background they belong to.
            _backgroundSmall.ZDepth = _noClickLayer.ZDepth - 1;
            _backgroundSmall.Visible = false;
            _backgroundSmall.Pickable = false;
            _backgroundSmall.UpdatePropertiesOnChange = false;

            // The width is scaled with the text, floored and capped, while the height is only
            // scaled and floored. For example, a height of 301 at scale 1.5 becomes 451.
            _backgroundSmall.Width = Mathf.Min(maxBackgroundWidthScaled, Mathf.FloorToInt(_backgroundSmall.Width * Application.TextScale));
            _backgroundSmall.Height = Mathf.FloorToInt(_backgroundSmall.Height * Application.TextScale);
        }

        /// <summary>
        /// Initializes the background big.
        /// </summary>
        private void InitBackgroundBig()
        {
            // Create the background.
            _backgroundBig = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>(GetType().Name + "/BacgroundBig", Application.GuiSystem.SafeFrame);
            _backgroundBig.AddShowEffect(EffectFactory.AlphaFadeIn(0.3f, true, true));
            _backgroundBig.AddHideEffect(EffectFactory.AlphaFadeOut(0.3f, true, true));
            _backgroundBig.OnEffectDone += OnEffectDoneHandler;
            _backgroundBig.ZDepth = _noClickLayer.ZDepth - 1;
            _backgroundBig.Visible = false;
            _backgroundBig.Pickable = false;
            _backgroundBig.UpdatePropertiesOnChange = false;

            _backgroundBig.Width = Mathf.Min(maxBackgroundWidthScaled, Mathf.FloorToInt(_backgroundBig.Width * Application.TextScale));
            _backgroundBig.Height = Mathf.FloorToInt(_backgroundBig.Height * Application.TextScale);
        }

        /// <summary>
        /// Initializes the margins.
        /// </summary>
        private void InitMargins()
        {
            _marginSmall = Application.GuiElementFactory.CreatePropertyBound<Margin>(GetType().Name + "/MarginSmall", _backgroundSmall);
            _marginBig = Application.GuiElementFactory.CreatePropertyBound<Margin>(GetType().Name + "/MarginBig", _backgroundBig);

            _marginSmall.UpdatePropertiesOnChange = false;
            // The margins scale with the text so the text area keeps its proportions. For example,
            // a margin of 25 at scale 1.5 becomes 37.
            _marginSmall.Bottom = Mathf.FloorToInt(_marginSmall.Bottom * Application.TextScale);
            _marginSmall.Left = Mathf.FloorToInt(_marginSmall.Left * Application.TextScale);
            _marginSmall.Right = Mathf.FloorToInt(_marginSmall.Right * Application.TextScale);
            _marginSmall.Top = Mathf.FloorToInt(_marginSmall.Top * Application.TextScale);

            _marginBig.UpdatePropertiesOnChange = false;
            _marginBig.Bottom = Mathf.FloorToInt(_marginBig.Bottom * Application.TextScale);
            _marginBig.Left = Mathf.FloorToInt(_marginBig.Left * Application.TextScale);
            _marginBig.Right = Mathf.FloorToInt(_marginBig.Right * Application.TextScale);
            _marginBig.Top = Mathf.FloorToInt(_marginBig.Top * Application.TextScale);
        }

        /// <summary>
        /// Initializes the message.
        /// </summary>
        private void InitMsg()
        {
            // Create the message.
            _msg = Application.GuiElementFactory.CreatePropertyBound<Label>(GetType().Name + "/Message", _marginSmall);
            _msg.WordWrapMode = GlyphMesh.WrapMode.Block;
            _msg.Visible = false;
            _msg.Pickable = false;
            _msg.UpdatePropertiesOnChange = false;

            // The font size is floored like the sizes, so a size of 27 at scale 1.5 becomes 40.
            _msg.FontSize = Mathf.FloorToInt(_msg.FontSize * Application.TextScale);
        }

        /// <summary>
        /// Updates the indicator.
        /// </summary>
        private void UpdateIndicator(InputType input)
        {
            // The indicator exists only for controller and touch input. It is created on first
            // need under the current background and destroyed when another input type is used.
            if ((input == InputType.Controller || input == InputType.Touch) && _indicator == null)
            {
                _indicator = Application.GuiElementFactory.Create<GuiSprite>(GetType().Name + "/Indicator", _background);
                _indicator.TextureAtlas = Application.GuiSystem.GetTexture("Common/selection_indicator");
                _indicator.HAnchor = Container.HorizontalAlignment.Left;
                _indicator.HOrigin = Container.HorizontalAlignment.Right;
                _indicator.VAnchor = Container.VerticalAlignment.Center;
                _indicator.VOrigin = Container.VerticalAlignment.Center;
                // The right edge sits at the parent's left edge and is moved 5 further left, so
                // the indicator ends just before its parent.
                _indicator.X = -5;
                _indicator.Width = 30;
                _indicator.Height = 15;
                _indicator.ZDepth = _background.ZDepth - 1;
                _indicator.Visible = false;
                _indicator.Pickable = false;
            }
            else if (input != InputType.Controller && input != InputType.Touch && _indicator != null)
            {
                Application.GuiElementFactory.Destroy(_indicator, false);
                _indicator = null;
            }
        }

        /// <summary>
        /// Returns true if this view is currently displaying something.
        /// </summary>
        /// <returns>True if this view is currently displaying something.</returns>
        public bool IsActive()
        {
            // This turns false as soon as Hide runs, even while the fade-out is still playing.
            return _notification != null;
        }

        private void OnEffectDoneHandler(object sender, ItemEventArgs<string> args)
        {
            // When a notification was queued during Show, _notification is already null here, so
            // Show displays the queued one directly and empties the pending slot.
            if (args.Value == "hide")
            {
                if (_pendingNotification != null)
                {
                    Show(_pendingNotification);
                }
                else if (_notification == null)
                {
                    ClearOptions();
                }
            }
        }

        /// <summary>
        /// Returns how wide the text can be.
        /// </summary>
        /// <returns>How wide the text can be.</returns>
        private int GetMaxTextWidth()
        {
            // For example, a background 1000 wide with margins of 50 and 50 leaves 900 for the
            // text.
            return _background.Width - (_margin.Left + _margin.Right);
        }

        /// <summary>
        /// Returns how tall the text can be.
        /// </summary>
        /// <returns>How tall the text can be.</returns>
        private int GetMaxHeight()
        {
            return _background.Height - (_margin.Top + _margin.Bottom);
        }

        /// <summary>
        /// Updates the background of this notification.
        /// </summary>
        /// <param name="background">The background.</param>
        /// <param name="margin">The margin.</param>
        private void UpdateBackground(GuiSprite background, Margin margin)
        {
            // Switching sizes hides the previous background at once, without its fade effect.
            if (_background != null && _background.Visible)
            {
                _background.Visible = false;
            }

            _background = background;
            _margin = margin;
            // The message moves under the chosen margin and rewraps to its width. The height check
            // in Show depends on this wrap width.
            _msg.Parent = _margin;
            _msg.WordWrapWidth = GetMaxTextWidth();
        }

        /// <summary>
        /// Shows the specified notification.
        /// </summary>
        /// <param name="notification">The notification to be displayed.</param>
        public void Show(INotificationData notification)
        {
            // The new notification waits for the current one's hide effect to finish. Hide clears
            // _notification, so another call made before the fade ends is shown directly and the
            // pending slot is emptied.
            if (_notification != null)
            {
                Hide();

                _pendingNotification = notification;
            }
            else
            {
                // _notification is set only after the popup is built, so IsActive stays false
                // while the options are being created.
                Show(notification.GetContentLocaKey(), notification.GetOptions().ToArray());

                _notification = notification;
                _pendingNotification = null;
            }
        }

        /// <summary>
        /// Hides the notification.
        /// </summary>
        public void Hide()
        {
            // With a controller, the picks are cleared as well, so the selection does not stay on
            // option buttons that are about to be destroyed.
            Application.GuiSystem.PopPickingRoot(_background);
            if (Application.InputManager.IsController())
            {
                Application.GuiSystem.ClearPicking();
            }

            _background.Hide(false);
            _noClickLayer.Hide(false);

            ClearOptions();

            if (_indicator != null)
            {
                _indicator = null;
            }

            _notification = null;
        }

        /// <summary>
        /// Called after update.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();

            // With a controller, the first option is selected again whenever nothing is picked, so
            // the selection cannot be lost while options are shown.
            if (Application.InputManager.IsController() && !Application.GuiSystem.HasPicks() && _options.Count > 0)
            {
                Application.GuiSystem.PickDrawable(_options.Keys.First());
            }
        }

        /// <summary>
        /// Clears the options list.
        /// </summary>
        private void ClearOptions()
        {
            foreach (var option in _options.Keys)
            {
                // The handlers are detached before each button is destroyed, so a destroyed button
                // cannot call back into this view.
                option.OnPicked -= OnOptionPickedHandler;
                option.OnClicked -= OnOptionClickedHandler;
                option.Pickable = false;
                Application.GuiElementFactory.Destroy(option, false);
            }

            _options.Clear();
        }

        /// <summary>
        /// Called when an option is picked.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="args">The event arguments.</param>
        private void OnOptionPickedHandler(object sender, System.EventArgs args)
        {
            // The indicator follows the picked option by becoming its child, one depth step below
            // it.
            if (_indicator != null && sender is Label)
            {
                Label label = sender as Label;
                _indicator.Parent = label;
                _indicator.ZDepth = label.ZDepth - 1;
            }
        }

        /// <summary>
        /// Called when an option is clicked.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="args">The event arguments.</param>
        private void OnOptionClickedHandler(object sender, System.EventArgs args)
        {
            if (sender is LabelButton)
            {
                LabelButton button = sender as LabelButton;

                // Clicks from buttons that are no longer in the list are ignored.
                if (_options.ContainsKey(button))
                {
                    _options[button].RaiseSelected();
                }
            }
        }

        /// <summary>
        /// Shows a popup with the specified message and additional options if any.
        /// </summary>
        /// <param name="locaKey">The message localization key.</param>
        /// <param name="options">Optional options to be presented to the user to choose from.</param>
        private void Show(string locaKey, params NotificationOption[] options)
        {
            ClearOptions();

            // The old root is popped only when it is on top, so the push below does not stack the
            // same background twice.
            if (_background != null && Application.GuiSystem.CurrentPickingRoot == _background)
            {
                Application.GuiSystem.PopPickingRoot(_background);
            }

            // Every notification starts on the small background. The big one is used only when the
            // wrapped message is taller than the small text area.
            UpdateBackground(_backgroundSmall, _marginSmall);
            // This runs before the layout because the indicator's width adds to the spacing
            // between options.
            UpdateIndicator(Application.Config.Data.Input);

            _msg.LocaKey = locaKey;

            // The height is read after LocaKey and the wrap width are set, since both change it.
            if (_msg.Height > GetMaxHeight())
            {
                UpdateBackground(_backgroundBig, _marginBig);
            }

            // Create all the options.
            int accumulatedWidth = 0;
            foreach (var option in options)
            {
                LabelButton optionLabel = Application.GuiElementFactory.Create<LabelButton>(GetType().Name + "/Option(" + option.LocaKey + ")", _margin);
                optionLabel.VAnchor = Container.VerticalAlignment.Bottom;
                optionLabel.VOrigin = Container.VerticalAlignment.Bottom;
                optionLabel.FontName = _msg.FontName;
                optionLabel.FontSize = _msg.FontSize;
                optionLabel.LocaKey = option.LocaKey;
                optionLabel.OnPicked += OnOptionPickedHandler;
                optionLabel.OnClicked += OnOptionClickedHandler;
                optionLabel.Colors = _settings.TextColors;
                optionLabel.ZDepth = _background.ZDepth - 1;

                // The summed widths are taken right after LocaKey is set and are used by the
                // centering below.
                accumulatedWidth += optionLabel.Width;

                _options.Add(optionLabel, option);
            }

            // Distribute all options evenly.
            int separatorWidth = (20 + (_indicator != null ? _indicator.Width : 0)) * _options.Count;
            int x = (GetMaxTextWidth() - separatorWidth - accumulatedWidth) / 2;
            foreach (var option in _options.Keys)
            {
                option.X = x;
                x += option.Width + 20 + (_indicator != null ? _indicator.Width : 0);
            }

            // Update no click layer.
            _noClickLayer.Pickable = !Application.InputManager.IsController();

            // Update picking.
            Application.GuiSystem.PushPickingRoot(_background);
            if (Application.InputManager.IsController())
            {
                // Any earlier selection is dropped so the controller starts on the first option.
                if (Application.GuiSystem.HasPicks())
                {
                    Application.GuiSystem.ClearPicking();
                }

                if (_options.Count > 0)
                {
                    Application.GuiSystem.PickDrawable(_options.Keys.First());
                }
            }

            // The layer is shown only when hidden, so replacing one notification with another does
            // not replay its fade.
            if (!_noClickLayer.Visible)
            {
                _noClickLayer.Show(false);
            }

            _background.Show(false);
            _msg.Show(false);

            // The indicator is visible only while something is picked.
            if (_indicator != null)
            {
                if (Application.GuiSystem.HasPicks())
                {
                    _indicator.Show(false);
                }
                else
                {
                    _indicator.Hide(false);
                }
            }
        }
    }
}
