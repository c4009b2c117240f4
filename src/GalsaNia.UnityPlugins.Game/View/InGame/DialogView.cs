/*
 * Shows the dialog system's selectable options over a nine-patch background and turns a click or
 * long touch on one into a SelectOption call with its position. It follows the current context's
 * dialog system and sequence player: options appear when dialog becomes active and no sequence
 * plays, hide while a sequence runs, and return afterwards if dialog is still active. Each Show
 * rebuilds the options and sizes the background to fit. Under controller or touch input a sprite
 * indicator marks the picked label.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GalsaNia;
using GalsaNia.Game.Core;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.Game.Core.Events;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.GUI.Markup;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.View.Properties;
using UnityEngine;
using TextAsset = GalsaNia.Game.Core.Assets.TextAsset;

namespace GalsaNia.UnityPlugins.Game.View.InGame
{
    public class DialogView : AbstractScreenView, IGuiMarkupResourceProvider
    {
        /// <summary>
        /// Duration given to the background's fade-in and fade-out effects.
        /// </summary>
        const float FADE_TIME = 0.3f;
        /// <summary>
        /// Added to a picked label's Y to place the indicator sprite.
        /// </summary>
        const int INDICATOR_OFFSET = 10;

        GlobalDialogSettings _settings = null;

        DialogSystem _dialogSystem = null;
        ActionSequencePlayer _seqencePlayer = null;

        GuiMarkupParser _parser = null;

        /// <summary>
        /// The last state reported by the dialog system, kept so options can return when a sequence
        /// ends.
        /// </summary>
        bool _active = false;
        /// <summary>
        /// Keeps repeated Show or Hide calls from rebuilding options or pushing or popping the
        /// picking root twice.
        /// </summary>
        bool _visible = false;

        NinePatch _background = null;
        public int _backgroundWidth = 0;

        
        /// <summary>
        /// One top-level element per dialog option, in the dialog system's order.
        /// </summary>
        List<Container> _options = new List<Container>();

        Color COLOR_DEFAULT = new Color(0.98f, 0.74f, 0.38f);
        /// <summary>
        /// Colour arithmetic is componentwise with alpha included, so this is grey 0.75 with alpha
        /// 0.75.
        /// </summary>
        Color COLOR_PICKED = Color.white - (Color.white * 0.25f);

        GuiSprite _indicator = null;

        /// <summary>
        /// Counts options while they are built; each click handler captures its current value.
        /// </summary>
        int _index = -1;
        /// <summary>
        /// True when every option is markup. The background is then neither shown, used as a
        /// parent, nor pushed as a picking root.
        /// </summary>
        bool _isallmarkup = false;

        public DialogView(GuiElementFactory guiElementFactory, GuiSystem guiSystem)
            : base(guiElementFactory, guiSystem)
        {
        }

        /// <summary>
        /// Settings must load before the background, and the background must exist before the
        /// indicator, which is created as its child.
        /// </summary>
        public override void Init()
        {
            InitSettings();

            _parser = CreateMarkupParser(this);

            if (_settings != null)
            {
                InitBackground();
                UpdateIndicator(GuiSystem.Application.Config.Data.Input);
            }
            else
                Debug.LogError(string.Format("[{0}] settings missing", Name));
        }

        private void InitSettings()
        {
            _settings = GuiSystem.LoadGlobalSettings<GlobalDialogSettings>(Name + "/Settings");
        }

        private void InitBackground()
        {
            _background = GuiElementFactory.CreatePropertyBound<NinePatch>(Name + "/Background", GuiSystem.SafeFrame);

            _background.AddShowEffect(EffectFactory.AlphaFadeIn(FADE_TIME, true, true));
            _background.AddHideEffect(EffectFactory.AlphaFadeOut(FADE_TIME, true, true));
            // Clearing options waits for this callback, so the background can finish fading out
            // first.
            _background.OnEffectDone += OnBackgroundEffectDone;
            _background.Visible = false;
        }

        private void UpdateIndicator(GalsaNia.UnityPlugins.Game.ApplicationComponents.Config.InputType input)
        {
            // Only controller and touch input get an indicator; switching to any other input
            // destroys it.
            bool needsIndicator = input == GalsaNia.UnityPlugins.Game.ApplicationComponents.Config.InputType.Controller || 
                input == GalsaNia.UnityPlugins.Game.ApplicationComponents.Config.InputType.Touch;

            if (needsIndicator && _indicator == null)
            {
                _indicator = GuiElementFactory.Create<GuiSprite>(Name + "/Indicator", _background);
                _indicator.TextureAtlas = GuiSystem.GetTexture("Common/selection_indicator");
                _indicator.Width = 30;
                _indicator.Height = 15;
                _indicator.ZDepth = _background.ZDepth - 1;
                _indicator.Visible = false;
                _indicator.Pickable = false;
            }
            else if (!needsIndicator && _indicator != null)
            {
                GuiElementFactory.Destroy(_indicator, false);
                _indicator = null;
            }
        }

        public override void OnConfigChanged(GalsaNia.UnityPlugins.Game.ApplicationComponents.Config.ConfigData oldConfig, GalsaNia.UnityPlugins.Game.ApplicationComponents.Config.ConfigData newConfig)
        {
            base.OnConfigChanged(oldConfig, newConfig);

            // Runs on a first config or when the input type changes.
            if ((oldConfig == null && newConfig != null) || oldConfig.Input != newConfig.Input)
                UpdateIndicator(newConfig.Input);
        }

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

            // Handlers on the old context's systems are removed before the references are
            // replaced, so those systems stop driving this view.
            if (oldContext != null)
            {
                _dialogSystem.ActiveChanged -= OnDialogSystemActiveChanged;
                _seqencePlayer.ActiveChanged -= OnSequencePlayerActiveChanged;

                _dialogSystem = null;
                _seqencePlayer = null;
            }

            if (newContext != null)
            {
                _dialogSystem = newContext.DialogSystem;
                _seqencePlayer = newContext.SequencePlayer;

                _dialogSystem.ActiveChanged += OnDialogSystemActiveChanged;
                _seqencePlayer.ActiveChanged += OnSequencePlayerActiveChanged;
            }
        }

        void OnDialogSystemActiveChanged (object sender, DialogSystemActiveChangedEventArgs e)
        {
            _active = e.Active;
            if (_active) Show(); else Hide();
        }
        void OnSequencePlayerActiveChanged(object sender, SequencePlayerActiveChangedEventArgs e)
        {
            // A running sequence hides the options; when it ends they return only if dialog is
            // still active.
            if (e.Active) Hide();
            else
            {
                if (_active) Show();
            }
        }

        public override void Show()
        {
            // Shows only once per hide, and only while dialog is active and no sequence runs.
            if (_visible == false && _active && _seqencePlayer.IsActive == false)
            {
                _visible = true;

                // Rebuilt on every show so the options match the dialog system's current list.
                UpdateOptions();

                if (_isallmarkup == false)
                {
                    _background.Show(false);
                    GuiSystem.PushPickingRoot(_background);
                }

                _options.ForEach(option => option.Show(false));

                // With a controller the first option is picked at once; an empty list picks
                // nothing.
                if (GuiSystem.IsControllerInput())
                {
                    if (_options.Count > 0)
                        GuiSystem.PickDrawable(_options[0] as Drawable);
                }
            }
        }
        public override void Hide()
        {
            if (_visible == true)
            {
                _visible = false;

                // With the background shown, options are cleared later by OnBackgroundEffectDone
                // after the fade. In the all-markup case they are hidden and cleared at once.
                if (_background.Visible)
                {
                    GuiSystem.PopPickingRoot(_background);
                    _background.Hide(false);
                }
                else
                {
                    foreach (Container option in _options)
                        option.Hide(false);

                    ClearOptions();
                }
            }
        }

        private void OnBackgroundEffectDone(object sender, ItemEventArgs<string> args)
        {
            // Only the effect reported as "hide" clears options and hides the indicator.
            if (args.Value == "hide")
            {
                ClearOptions();

                if (_indicator != null)
                    _indicator.Hide(false);
            }
        }

        private void UpdateOptions()
        {
            ClearOptions();
            CreateOptions();
        }
        private void CreateOptions()
        {
            // y is the next option's top: it starts at the padding and advances by each option's
            // height plus the line spacing. Only plain labels are placed at it.
            int y = _settings.Padding;
            int width = 0;

            // Decided before the loop because it chooses the parent for every markup option.
            _isallmarkup = IsAllMarkup();
            _index = 0;

            Container container = null;

            foreach (TextAsset localized in _dialogSystem.Options)
            {
                string text = Localize(localized);

                if (_parser.IsMarkup(text))
                    container = _parser.CreateFromMarkup(text, _isallmarkup? null : _background) as Container;
                else
                    container = CreateLabel(y, text);

                y += CalcHeight(container) + _settings.LineSpacing;
                // Width is the widest option plus padding on both sides, plus the indicator's
                // width and another padding when an indicator exists.
                width = Math.Max(width, CalcWidth(container) + (2 * _settings.Padding) + ((_indicator == null) ? 0 : _indicator.Width + _settings.Padding));
                _index++;

                _options.Add(container);
            }
                
            // Drops the spacing after the last option and adds bottom padding. Example: with
            // padding 10, spacing 4, indicator width 30 and options of 100x20 and 150x30, y runs
            // 10, 34, 68, height is 68 - 4 + 10 = 74, and width is 150 + 20 + 40 = 210.
            _background.Height = y - _settings.LineSpacing + _settings.Padding;
            _background.Width = width;
            _backgroundWidth = width;
        }

        /// <summary>
        /// Takes the largest height among the container and its nested containers at any depth, not
        /// their sum; children that are not containers are ignored.
        /// </summary>
        private int CalcHeight(Container container)
        {
            int max = container.Height;

            foreach (AbstractGuiElement child in container.Children)
            {
                if (child is Container)
                    max = Math.Max(max, CalcHeight(child as Container));
            }

            return max;
        }
        private int CalcWidth(Container container)
        {
            int max = container.Width;

            foreach (AbstractGuiElement child in container.Children)
            {
                if (child is Container)
                    max = Math.Max(max, CalcWidth(child as Container));
            }

            return max;
        }

        /// <summary>
        /// Returns true for an empty option list.
        /// </summary>
        private bool IsAllMarkup()
        {
            foreach (TextAsset asset in _dialogSystem.Options)
            {
                if (!_parser.IsMarkup(Localize(asset)))
                    return false;
            }

            return true;
        }

        private InteractableBorderdLabel CreateLabel(int y, string text)
        {
            InteractableBorderdLabel label = GuiElementFactory.Create<InteractableBorderdLabel>(Name + "/Option", _background);
            // A positive RelativeWidth wraps at that share of the safe frame's screen width, so
            // 0.5 of 1280 gives 640; otherwise the fixed Width applies.
            label.WordWrapWidth = _settings.RelativeWidth > 0f ? Mathf.RoundToInt(GuiSystem.SafeFrame.ScreenRect.width * _settings.RelativeWidth) : _settings.Width;
            label.Text = text;
            label.X = _settings.Padding;
            label.Y = y;
            // Scaled by the application's text scale and rounded down, so 24 at scale 1.25 gives
            // 30.
            label.FontSize = Mathf.FloorToInt(_settings.FontSize * GuiSystem.Application.TextScale);
            label.Color = COLOR_DEFAULT;
            label.Alpha = 0f;
            // A componentwise sum with alpha included: 0.98, 0.74, 0.38, 1 becomes 1.23, 0.99,
            // 0.63, 1.25.
            label.HighColor = COLOR_DEFAULT + (Color.white * 0.25f);
            label.Pickable = true;
            label.ZDepth = _background.ZDepth - 1;
            label.OnPicked += OnPickChanged;
            // Click and long touch both select the option; each call makes a new handler bound to
            // the current _index.
            label.OnClicked += GetClickedEventHandeler();
            label.OnLongTouchEnded += GetClickedEventHandeler();
            return label;
        }
        private void ClearOptions()
        {
            if (_options.Count > 0)
            {
                // Under controller input, picking is cleared before the options it may point to
                // are destroyed.
                if (GuiSystem.IsControllerInput())
                    GuiSystem.ClearPicking();

                foreach (Container child in _options)
                {
                   // Markup options and any non-label are destroyed with true. Labels in mixed
                   // lists first lose their pick handler and are destroyed with false.
                   if (_isallmarkup || !(child is Label))
                   {
                       GuiElementFactory.Destroy(child, true);
                   }
                   else if (child is Label)
                   {
                       Label textFragment = child as Label;
                       textFragment.OnPicked -= OnPickChanged;
                       GuiElementFactory.Destroy(textFragment, false);
                   }
                }


                _options.Clear();
            }
        }

        /// <summary>
        /// args.Value is true when the label becomes picked. The label's text then shifts right by
        /// padding plus indicator width, and the indicator moves to the label's row.
        /// </summary>
        void OnPickChanged(object sender, ItemEventArgs<bool> args)
        {
            if (sender is InteractableBorderdLabel)
            {
                InteractableBorderdLabel label = sender as InteractableBorderdLabel;
                label.Color = args.Value ? COLOR_PICKED : COLOR_DEFAULT;

                if (_indicator != null)
                {
                    label.TextOffsetX = args.Value ? _settings.Padding + _indicator.Width : 0;
                    _indicator.X = _settings.Padding;
                    _indicator.Y = label.Y + INDICATOR_OFFSET;
                    _indicator.Visible = args.Value;
                }
            }
        }

        #region implementing IGuiMarkupResourceProvider
        /// <summary>
        /// Returns the first style whose name matches, or the default value when none does.
        /// </summary>
        public TextStyle GetTextStyle(string styleName)
        {
            return _settings.Styles
                .Where(style => style.Name == styleName)
                .FirstOrDefault();
        }
        public Texture GetTexture(string name)
        {
            // Textures and other resources are looked up under the Choices/ prefix.
            return LoadResource<Texture>("Choices/" + name);
        }
        public T GetResource<T>(string id) where T : UnityEngine.Object
        {
            T result = LoadResource<T>("Choices/" + id);

            // A missing resource only logs a warning; null is still returned.
            if (result == null) 
                Debug.LogWarning("result == null"); 

            return result;
        }
        #endregion implementing IGuiMarkupResourceProvider

        public EventHandler GetClickedEventHandeler()
        {
            // Example: the first label is made while _index is 0 and keeps selecting option 0
            // after the counter moves on.
            int index = _index; // to ensure the closure can work with a copy of the index
            return (sender, args) => {
                _dialogSystem.SelectOption(index);
            };
        }

        public EventHandler<ItemEventArgs<bool>> GetPickedEventHandeler()
        {
            return new EventHandler<ItemEventArgs<bool>>(OnPickChanged);
        }
    }
}
