/*
 * Builds a settings page spread over the two pages of a book menu: each row is a label plus an
 * OptionSpinner whose options come from the values offered by Config. Rows for resolution,
 * quality, fullscreen, input type and speech language exist only when the config offers a real
 * choice, so every later pass null-checks those spinners. Each time the view is shown, the
 * spinners are reset from Config.Data and their arrow buttons are added or removed to suit the
 * stored input type. Apply copies every present spinner's value back into Config.Data, calls
 * ApplyChanges and leaves the menu.
 */
using System;

using UnityEngine;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Book;
using GalsaNia.UnityPlugins.Game.Image;

namespace GalsaNia.UnityPlugins.Game.View.Menu.Common
{
    public class SettingsMenuView : AbstractSubBookView
    {
        /// <summary>
        /// Width in GUI units forced on a spinner in Classic input mode, where its left and right
        /// arrow buttons are aligned to its edges.
        /// </summary>
        private const int SPINNER_WIDTH = 220;

        private Label _titleLeft = null;
        private Label _resolutionsLabel = null;
        private Label _qualitiesLabel = null;
        private Label _fullscreenLabel = null;
        private Label _textScaleLabel = null;
        private Label _guiScaleLabel = null;
        private Label _inputLabel = null;
        private Label _speechvolumeLabel = null;
        private Label _sfxvolumeLabel = null;
        private Label _musicvolumeLabel = null;
        private Label _speechlangLabel = null;
        private Label _textlangLabel = null;

        private OptionSpinner<Resolution> _resolutions = null;
        private OptionSpinner<QualityManager.QualityLevel> _qualities = null;
        private OptionSpinner<bool> _fullscreen = null;
        private OptionSpinner<float> _textScale = null;
        private OptionSpinner<float> _guiScale = null;
        private OptionSpinner<Config.InputType> _inputs = null;
        private OptionSpinner<float> _speechvolume = null;
        private OptionSpinner<float> _sfxvolume = null;
        private OptionSpinner<float> _musicvolume = null;
        private OptionSpinner<string> _speechlang = null;
        private OptionSpinner<string> _textlang = null;

        private LabelButton _apply = null;

        /// <summary>
        /// Read by every page-building and update method, so it must be assigned before
        /// InitPageLeft and InitPageRight run.
        /// </summary>
        private Config _config = null;
        /// <summary>
        /// May be null if the atlas lookup finds nothing; arrow buttons are still created, just
        /// without images or the fixed 13x25 size.
        /// </summary>
        private ImageAtlas _arrows = null;
        /// <summary>
        /// State names for the left arrow, handed to Button.StateNames; the right-arrow array below
        /// has the same two-entry layout.
        /// </summary>
        private string[] _arrowLeftStates = new string[2] { "arrow_left_n", "arrow_left_s" };
        private string[] _arrowRightStates = new string[2] { "arrow_right_n", "arrow_right_s" };

        public SettingsMenuView(GuiElementFactory guiElementFactory, BookMenuViewManager owner) : base(guiElementFactory, owner)
        {            
        }

        public override void Init()
        {
            OnNextClickedHandler<float>(this, null);

            // Assigned before base.Init because the page set-up methods read _config and _arrows.
            _config = Owner.Application.Config;
            _arrows = Owner.Application.ResourceManager.GetImageAtlas("Common/menu_settings");

            base.Init();
        }

        /// <summary>
        /// Builds the display and audio column; optional rows get both label and spinner only when
        /// there is something to choose, so a config with a single resolution shows no resolution
        /// row at all.
        /// </summary>
        protected override void InitPageLeft(Page page)
        {
            _titleLeft = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/Title", page);
            _titleLeft.Color = Owner.Book.Settings.LabelTextColor;
            _titleLeft.HighColor = Owner.Book.Settings.LabelTextColor;

            // A length of 1 or 0 skips the row, which leaves _resolutions null;
            // ResetToConfigValue, UpdateAllSpinners and OnApplyClickedHandler all check for that.
            if (_config.Values.Resolutions.Length > 1)
            {
                _resolutionsLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/ResolutionsLabel", page);
                _resolutionsLabel.Color = Owner.Book.Settings.LabelTextColor;
                _resolutionsLabel.HighColor = Owner.Book.Settings.LabelTextColor;

                InitResolutions(page);
            }
            if (_config.Values.QualityLevels.Length > 1)
            {
                _qualitiesLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/QualitiesLabel", page);
                _qualitiesLabel.Color = Owner.Book.Settings.LabelTextColor;
                _qualitiesLabel.HighColor = Owner.Book.Settings.LabelTextColor;

                InitQualities(page);
            }

            // Fullscreen is a capability check rather than a count, since its options are always
            // the fixed true/false pair.
            if (_config.SupportsFullScreenChange)
            {
                _fullscreenLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/FullscreenLabel", page);
                _fullscreenLabel.Color = Owner.Book.Settings.LabelTextColor;
                _fullscreenLabel.HighColor = Owner.Book.Settings.LabelTextColor;

                InitFullscreen(page);
            }

            if (_config.Values.InputTypes.Length > 1)
            {
                _inputLabel = GuiElementFactory.CreatePropertyBound<Label>(PageLeft.Name + "/InputsLabel", PageLeft);
                _inputLabel.Color = Owner.Book.Settings.LabelTextColor;
                _inputLabel.HighColor = Owner.Book.Settings.LabelTextColor;

                InitInputs(page);
            }

            // The three volume rows are unconditional, so their spinners are never null and later
            // code uses them without checks.
            InitSpeechVolume(page);
            InitSfxVolume(page);
            InitMusicVolume(page);

            _speechvolumeLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/SpeechVolumeLabel", page);
            _speechvolumeLabel.Color = Owner.Book.Settings.LabelTextColor;
            _speechvolumeLabel.HighColor = Owner.Book.Settings.LabelTextColor;

            _sfxvolumeLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/SfxVolumeLabel", page);
            _sfxvolumeLabel.Color = Owner.Book.Settings.LabelTextColor;
            _sfxvolumeLabel.HighColor = Owner.Book.Settings.LabelTextColor;

            _musicvolumeLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/MusicVolumeLabel", page);
            _musicvolumeLabel.Color = Owner.Book.Settings.LabelTextColor;
            _musicvolumeLabel.HighColor = Owner.Book.Settings.LabelTextColor;

            base.InitPageLeft(page);
        }

        /// <summary>
        /// Each enum value gets a key from its lower-cased name, e.g. InputType.Classic gives
        /// "settings_input_classic", plus the plain name "Classic" as the second string.
        /// </summary>
        private void InitInputs(Page page)
        {
            _inputs = GuiElementFactory.CreatePropertyBound<OptionSpinner<Config.InputType>>(page.Name + "/Inputs", page);

            foreach (Config.InputType inputType in _config.Values.InputTypes)
            {
                _inputs.AddOption(new OptionSpinner<Config.InputType>.Option(
                    string.Format("settings_input_{0}", System.Enum.GetName(typeof(Config.InputType), inputType).ToLower()),
                    string.Format("{0}", System.Enum.GetName(typeof(Config.InputType), inputType)),
                    inputType));
            }

            InitDefaults<Config.InputType>(_inputs);
        }

        /// <summary>
        /// Two fixed options, true first, so a fresh spinner before any reset rests on the first
        /// option, which is true.
        /// </summary>
        private void InitFullscreen(Page page)
        {
            _fullscreen = GuiElementFactory.CreatePropertyBound<OptionSpinner<bool>>(page.Name + "/Fullscreen", page);
            _fullscreen.AddOption(new OptionSpinner<bool>.Option("settings_active", null, true));
            _fullscreen.AddOption(new OptionSpinner<bool>.Option("settings_inactive", null, false));

            InitDefaults<bool>(_fullscreen);
        }

        /// <summary>
        /// Builds the language, scale and Apply column; the speech-language label is made only if
        /// InitSpeechLangs actually created its spinner, while text language is always present.
        /// </summary>
        protected override void InitPageRight(Page page)
        {
            InitSpeechLangs(page);
            InitTextLangs(page);

            InitApply(page);

            if (_speechlang != null)
            {
                _speechlangLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/SpeechLangsLabel", page);
                _speechlangLabel.Color = Owner.Book.Settings.LabelTextColor;
                _speechlangLabel.HighColor = Owner.Book.Settings.LabelTextColor;
            }

            _textlangLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/TextLangsLabel", page);
            _textlangLabel.Color = Owner.Book.Settings.LabelTextColor;
            _textlangLabel.HighColor = Owner.Book.Settings.LabelTextColor;

            _textScaleLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/TextScaleLabel", page);
            _textScaleLabel.Color = Owner.Book.Settings.LabelTextColor;
            _textScaleLabel.HighColor = Owner.Book.Settings.LabelTextColor;

            InitTextScale(page);

            _guiScaleLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/GUIScaleLabel", page);
            _guiScaleLabel.Color = Owner.Book.Settings.LabelTextColor;
            _guiScaleLabel.HighColor = Owner.Book.Settings.LabelTextColor;

            InitGUIScale(page);
        }

        /// <summary>
        /// Runs on every opening, so selections left unapplied from a previous visit are discarded
        /// in favour of the stored config.
        /// </summary>
        public override void Show()
        {
            ResetToConfigValue();
            // Must follow the reset: input type can change through Apply, and this is where arrow
            // buttons are created or torn down to match the newly stored mode.
            UpdateAllSpinners();

            // With a controller there are no arrows to click, so focus is put on the first row
            // present: quality if it exists, otherwise speech volume.
            if (Owner.Application.InputManager.IsController())
            {
                if (_qualities != null)
                    Owner.Book.PickDrawable(_qualities);
                else
                    Owner.Book.PickDrawable(_speechvolume);
            }
            base.Show();
        }

        /// <summary>
        /// Same set and same null checks as ResetToConfigValue; the five scale and volume spinners
        /// plus text language are always created and so are updated unconditionally.
        /// </summary>
        private void UpdateAllSpinners()
        {
            if (_resolutions != null) UpdateSpinner<Resolution>(_resolutions);
            if (_qualities != null) UpdateSpinner<QualityManager.QualityLevel>(_qualities);
            if (_fullscreen != null) UpdateSpinner<bool>(_fullscreen);
            if (_inputs != null) UpdateSpinner<Config.InputType>(_inputs);
            UpdateSpinner<float>(_speechvolume);
            UpdateSpinner<float>(_sfxvolume);
            UpdateSpinner<float>(_musicvolume);
            UpdateSpinner<float>(_textScale);
            UpdateSpinner<float>(_guiScale);
            if (_speechlang != null) UpdateSpinner<string>(_speechlang);
            UpdateSpinner<string>(_textlang);
        }

        private void InitResolutions(Page page)
        {
            _resolutions = GuiElementFactory.CreatePropertyBound<OptionSpinner<Resolution>>(page.Name + "/Resolutions", page);

            // The label shows only width and height, e.g. a 1920 by 1080 entry reads "1920 x
            // 1080"; two resolutions differing only in refresh rate would therefore show the same
            // text.
            foreach (Resolution res in _config.Values.Resolutions)
            {
                _resolutions.AddOption(new OptionSpinner<Resolution>.Option(
                    null,
                    string.Format("{0} x {1}", res.width, res.height, res.refreshRate),
                    res));
            }

            InitDefaults<Resolution>(_resolutions);
        }

        private void InitQualities(Page page)
        {
            _qualities = GuiElementFactory.CreatePropertyBound<OptionSpinner<QualityManager.QualityLevel>>(page.Name + "/Qualities", page);
            // Key and name are built as for input types, e.g. "settings_quality_" followed by the
            // lower-cased enum name.
            foreach (QualityManager.QualityLevel qualityLevel in _config.Values.QualityLevels)
            {
                _qualities.AddOption(new OptionSpinner<QualityManager.QualityLevel>.Option(
                    string.Format("settings_quality_{0}", System.Enum.GetName(typeof(QualityManager.QualityLevel), qualityLevel).ToLower()),
                    string.Format("{0}", System.Enum.GetName(typeof(QualityManager.QualityLevel), qualityLevel)),
                    qualityLevel));
            }

            InitDefaults<QualityManager.QualityLevel>(_qualities);
        }

        private void InitSpeechVolume(Page page)
        {
            _speechvolume = GuiElementFactory.CreatePropertyBound<OptionSpinner<float>>(page.Name + "/SpeechVolume", page);

            // Option 0 is 0.0 with the "settings_off" key; the loop then adds five steps.
            _speechvolume.AddOption(new OptionSpinner<float>.Option("settings_off", Config.OFF_VALUE, 0.0f));
            // i from 1 to 5 gives labels 20%..100% with values 0.2..1.0; e.g. i = 3 yields "60%"
            // and 0.6f. Float values are computed as 0.2f * i, and SelectOption later has to match
            // the value stored in Config.Data.
            for (int i = 1; i <= 5; ++i)
            {
                _speechvolume.AddOption(new OptionSpinner<float>.Option(
                    null,
                    string.Format("{0}%", 20 * i),
                    0.2f * i));
            }

            InitDefaults<float>(_speechvolume);
        }

        private void InitSfxVolume(Page page)
        {
            _sfxvolume = GuiElementFactory.CreatePropertyBound<OptionSpinner<float>>(page.Name + "/SfxVolume", page);

            // Same six options as speech volume: off at 0.0, then 0.2 to 1.0 labelled 20% to 100%.
            _sfxvolume.AddOption(new OptionSpinner<float>.Option("settings_off", Config.OFF_VALUE, 0.0f));
            for (int i = 1; i <= 5; ++i)
            {
                _sfxvolume.AddOption(new OptionSpinner<float>.Option(
                    null,
                    string.Format("{0}%", 20 * i),
                    0.2f * i));
            }

            InitDefaults<float>(_sfxvolume);
        }

        private void InitMusicVolume(Page page)
        {
            _musicvolume = GuiElementFactory.CreatePropertyBound<OptionSpinner<float>>(page.Name + "/MusicVolume", page);

            // Same six options as the other volumes; all three volume spinners are built
            // identically.
            _musicvolume.AddOption(new OptionSpinner<float>.Option("settings_off", Config.OFF_VALUE, 0.0f));
            for (int i = 1; i <= 5; ++i)
            {
                _musicvolume.AddOption(new OptionSpinner<float>.Option(
                    null,
                    string.Format("{0}%", 20 * i),
                    0.2f * i));
            }

            InitDefaults<float>(_musicvolume);
        }

        private void InitTextScale(Page page)
        {
            _textScale = GuiElementFactory.CreatePropertyBound<OptionSpinner<float>>(page.Name + "/TextScale", page);

            // The value here is an amount added on top of normal size rather than a volume: 0.0 is
            // "off", and i = 2 stores 0.4 but shows "140%".
            _textScale.AddOption(new OptionSpinner<float>.Option("settings_off", Config.OFF_VALUE, 0.0f));
            for (int i = 1; i <= 5; ++i)
            {
                _textScale.AddOption(new OptionSpinner<float>.Option(
                    null,
                    string.Format("{0}%", 100 + 20 * i),
                    0.2f * i));
            }

            InitDefaults<float>(_textScale);
        }
        private void InitGUIScale(Page page)
        {
            _guiScale = GuiElementFactory.CreatePropertyBound<OptionSpinner<float>>(page.Name + "/GuiScale", page);

            _guiScale.AddOption(new OptionSpinner<float>.Option("settings_off", Config.OFF_VALUE, 0.0f));
            // Only two steps: i = 1 stores 0.5 shown as "150%", i = 2 stores 1.0 shown as "200%",
            // plus the 0.0 "off" option.
            for (int i = 1; i <= 2; ++i)
            {
                _guiScale.AddOption(new OptionSpinner<float>.Option(
                    null,
                    string.Format("{0}%", 100 + 50 * i),
                    0.5f * i));
            }

            InitDefaults<float>(_guiScale);
        }

        private void InitSpeechLangs(Page page)
        {
            // Like the optional rows on the left page, a single speech language means no spinner,
            // and _speechlang stays null.
            if (_config.Values.SpeechLangs.Length > 1)
            {
                _speechlang = GuiElementFactory.CreatePropertyBound<OptionSpinner<string>>(page.Name + "/SpeechLangs", page);

                foreach (string lang in _config.Values.SpeechLangs)
                {
                    // Each language code becomes a key "lang_" plus the code, with no second
                    // string, and the raw code as the value written back to config.
                    _speechlang.AddOption(new OptionSpinner<string>.Option(
                        string.Format("lang_{0}", lang),
                        null,
                        lang));
                }

                InitDefaults<string>(_speechlang);
            }
        }

        private void InitTextLangs(Page page)
        {
            _textlang = GuiElementFactory.CreatePropertyBound<OptionSpinner<string>>(page.Name + "/TextLangs", page);

            // Built even for a single entry; with an empty TextLangs array the spinner has no
            // options at all.
            foreach (string lang in _config.Values.TextLangs)
            {
                _textlang.AddOption(new OptionSpinner<string>.Option(
                    string.Format("lang_{0}", lang),
                    null,
                    lang));
            }

            InitDefaults<string>(_textlang);
        }

        private void InitApply(Page page)
        {
            _apply = GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Apply", page);
            // The Apply button is the only path that writes to Config; leaving by other means
            // keeps the stored values, and Show resets the spinners next time.
            _apply.Colors = Owner.Book.Settings.TextColors;
            _apply.OnClicked += OnApplyClickedHandler;
        }

        /// <summary>
        /// SelectOption looks up the option whose value matches the stored one; for floats that
        /// match depends on the stored value having come from these same options.
        /// </summary>
        private void ResetToConfigValue()
        {
            if (_resolutions != null) _resolutions.SelectOption(_config.Data.Resolution);
            if (_qualities != null) _qualities.SelectOption(_config.Data.Quality);
            if (_fullscreen != null) _fullscreen.SelectOption(_config.Data.Fullscreen);
            if (_inputs != null) _inputs.SelectOption(_config.Data.Input);
            _speechvolume.SelectOption(_config.Data.SpeachVolume);
            _sfxvolume.SelectOption(_config.Data.EffectVolume);
            _musicvolume.SelectOption(_config.Data.MusicVolume);
            _textScale.SelectOption(_config.Data.TextScale);
            _guiScale.SelectOption(_config.Data.GUIScale);
            if (_speechlang != null) _speechlang.SelectOption(_config.Data.SpeachLang);
            _textlang.SelectOption(_config.Data.TextLang);
        }

        /// <summary>
        /// Shared set-up for every spinner; clicking the spinner body is wired to advance to the
        /// next option, which is the only way to change it when no arrow buttons exist.
        /// </summary>
        private void InitDefaults<T>(OptionSpinner<T> spinner)
        {
            spinner.FontName = "book";
            spinner.FontSize = 30;
            spinner.Colors = Owner.Book.Settings.TextColors;
            spinner.OnClicked += OnNextClickedHandler<T>;
            spinner.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Menu);

            // Adds or removes arrows for the input type at build time; Show repeats this later
            // once config may have changed.
            UpdateSpinner<T>(spinner);
        }

        /// <summary>
        /// Reconciles arrow buttons with the stored input type: Classic adds missing prev/next
        /// buttons, Controller destroys existing ones, and any other input type leaves the spinner
        /// as it is.
        /// </summary>
        private void UpdateSpinner<T>(OptionSpinner<T> spinner)
        {
            if (_config.Data.Input == Config.InputType.Classic)
            {
                // The null checks make this idempotent, so repeated Show calls in Classic mode do
                // not stack duplicate buttons or handler subscriptions.
                if (spinner.Previous == null)
                {
                    Button prevButton = GuiElementFactory.Create<Button>(spinner.Name + "/Prev", spinner);
                    if (_arrows != null)
                    {
                        prevButton.ImageAtlas = _arrows;
                        prevButton.StateNames = _arrowLeftStates;
                        prevButton.Width = 13;
                        prevButton.Height = 25;
                    }
                    GalsaNia.UnityPlugins.Game.GUI.Utilities.Align.CenterLeft(prevButton);
                    // Subscribed with the spinner's own T, so the type test in the handler matches
                    // the parent spinner.
                    prevButton.OnClicked += OnPrevClickedHandler<T>;

                    spinner.SetPrevButton(prevButton);
                }

                if (spinner.Next == null)
                {
                    Button nextButton = GuiElementFactory.Create<Button>(spinner.Name + "/Next", spinner);
                    if (_arrows != null)
                    {
                        nextButton.ImageAtlas = _arrows;
                        nextButton.StateNames = _arrowRightStates;
                        nextButton.Width = 13;
                        nextButton.Height = 25;
                    }
                    GalsaNia.UnityPlugins.Game.GUI.Utilities.Align.CenterRight(nextButton);
                    nextButton.OnClicked += OnNextClickedHandler<T>;

                    spinner.SetNextButton(nextButton);
                }

                // Width is set only in Classic mode; switching to Controller does not restore any
                // earlier width.
                spinner.Width = SPINNER_WIDTH;
            }
            else if (_config.Data.Input == Config.InputType.Controller)
            {
                if (spinner.Previous != null)
                {
                    // Unsubscribing before Destroy keeps the handlers from holding onto the
                    // discarded buttons; the references are then cleared below so a later switch
                    // back to Classic recreates them.
                    spinner.Previous.OnClicked -= OnPrevClickedHandler<T>;
                    GuiElementFactory.Destroy(spinner.Previous, false);
                }

                if (spinner.Next != null)
                {
                    spinner.Next.OnClicked -= OnNextClickedHandler<T>;
                    GuiElementFactory.Destroy(spinner.Next, false);
                }

                spinner.SetNextButton(null);
                spinner.SetPrevButton(null);
            }
        }

        /// <summary>
        /// Arrow buttons are children of their spinner, so the sender's Parent is the spinner to
        /// step back; any other sender is ignored.
        /// </summary>
        private void OnPrevClickedHandler<T>(object sender, EventArgs args)
        {
            if (sender is Button && (object)(sender as Button).Parent is OptionSpinner<T>) ((object)(sender as Button).Parent as OptionSpinner<T>).SelectPrevOption();
        }

        /// <summary>
        /// Handles both kinds of click: the spinner itself, when its body is clicked, and a
        /// next-arrow button, whose Parent is the spinner. At most one of the two tests can pass
        /// for a given sender.
        /// </summary>
        private void OnNextClickedHandler<T>(object sender, EventArgs args)
        {
            if (sender is OptionSpinner<T>) (sender as OptionSpinner<T>).SelectNextOption();
            if (sender is Button && (object)(sender as Button).Parent is OptionSpinner<T>) ((object)(sender as Button).Parent as OptionSpinner<T>).SelectNextOption();
        }

        /// <summary>
        /// Rows that were never created are skipped, so their stored values stay as they were; e.g.
        /// with a single resolution, Config.Data.Resolution is not touched.
        /// </summary>
        private void OnApplyClickedHandler(object sender, EventArgs args)
        {
            if (_resolutions != null) _config.Data.Resolution = _resolutions.GetOptionValue();
            if (_qualities != null) _config.Data.Quality = _qualities.GetOptionValue();
            if (_fullscreen != null) _config.Data.Fullscreen = _fullscreen.GetOptionValue();
            // A changed input type is saved here, but arrows are only rebuilt by UpdateAllSpinners
            // on the next Show.
            if (_inputs != null) _config.Data.Input = _inputs.GetOptionValue();
            _config.Data.SpeachVolume = _speechvolume.GetOptionValue();
            _config.Data.EffectVolume = _sfxvolume.GetOptionValue();
            _config.Data.MusicVolume = _musicvolume.GetOptionValue();
            _config.Data.TextScale = _textScale.GetOptionValue();
            _config.Data.GUIScale = _guiScale.GetOptionValue();
            if (_speechlang != null) _config.Data.SpeachLang = _speechlang.GetOptionValue();
            _config.Data.TextLang = _textlang.GetOptionValue();

            // Values are written first and then applied together in one call, before returning to
            // the previous menu.
            _config.ApplyChanges(true);
            Owner.Back();
        }
    }
}
