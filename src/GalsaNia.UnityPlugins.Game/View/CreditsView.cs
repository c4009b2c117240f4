/*
 * Shows a scrolling credits screen built lazily from a per-language credits.xml file. Show
 * attaches a black fading background, registers input handlers, and starts the fade-in; once the
 * "show" effect finishes, the XML is opened and scrolling begins. Each OnUpdate moves the content
 * sprite upward, destroys labels that have left the top of the screen, and reads just enough
 * further XML to fill the screen below. The screen closes through Unload when the content has
 * fully scrolled past, when input cancels it, or when the file is missing, reporting Success,
 * Canceled or Failed to the optional callback once.
 */
using System.Diagnostics;
using GalsaNia.Game.Core.Util.EventArguments;
using UnityEngine;
using System;
using System.Xml;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using System.IO;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.View.Properties;


namespace GalsaNia.UnityPlugins.Game.View
{
	[RequireApplicationComponent(typeof(GuiSystem))]
	public class CreditsView: AbstractApplicationComponent
	{	
		private const string VALUE_ATTR = "value";

		/// <summary>
		/// Stays false until the XML is open, so the content does not move during the background
		/// fade-in.
		/// </summary>
		private bool _scroll = false;
		private bool _active = false;
		/// <summary>
		/// True when opened by an application state change: closing then returns to MainMenu. False
		/// when opened with a callback: the Select action then also cancels.
		/// </summary>
		private bool _changeStates = true;
		private ImageCrossFader _background = null;
		private GuiSprite _credits = null;
		/// <summary>
		/// Content height laid out so far, in content coordinates. It is updated on every pass, so
		/// the end test in OnUpdate only becomes final once the XML is exhausted.
		/// </summary>
		private int _yMax = -1;
		private GlobalCreditsSettings _settings = null;
		ApplicationActionCompleteCallback _actionCallback = null;
		StreamReader _stream = null;
		XmlTextReader _xml = null;
		/// <summary>
		/// Layout cursor for the next label. _lasty is the bottom of the current row of grouped
		/// names, and _pos is the column (0 to 2) in that row.
		/// </summary>
		private int _y = 0;
		private bool _isInGoup = false;
		private int _lasty = 0;
		private int _pos = 0;


		public CreditsView(AbstractGameApplication application)
			: base(application)
		{
		}
		
		public override void Init()
		{
			// Settings must be loaded before InitCreditsSprite, which reads ContentWidth.
			_settings = Application.GuiSystem.LoadGlobalSettings<GlobalCreditsSettings>("CreditsView/Settings");
			
			InitBackground();
			InitCreditsSprite();
			
			base.Init();
		}		
		
		private void InitBackground()
		{
			_background = Application.GuiElementFactory.Create<ImageCrossFader>("Credits/Background", Application.GuiSystem.Screen);
			_background.Saturation = 0.5f;
			_background.Width = Application.GuiSystem.Screen.Width;
			_background.Height = Application.GuiSystem.Screen.Height;
			_background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Info);
			_background.Color = Color.black;
			_background.Parent = Application.GuiSystem.Screen;
			_background.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, true, true));
			_background.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, true, true));
			_background.OnEffectDone += OnBackgroundEffectDoneHandler;
			// The background is configured while attached to the screen and then detached, so
			// IsActive stays false until Show attaches it again.
			_background.Parent = null;
		}

		private void OnBackgroundEffectDoneHandler (object sender, ItemEventArgs<string> args)
		{
			if (args.Value == "show")
				InitCreditsFromXml();
			
			if (args.Value == "hide")
			{
				// After the fade-out, every label left under the content sprite is destroyed.
				foreach (var aGuiElement in _credits.Children)
				{
					Application.GuiElementFactory.Destroy(aGuiElement, false);
				}
			}
		}
		
		private void InitCreditsFromXml()
		{
			// TextLang is used unless it is switched off, in which case SpeachLang is used.
			string lang = Application.Config.Data.TextLang != Config.OFF_VALUE ? 
					Application.Config.Data.TextLang : Application.Config.Data.SpeachLang;
	
			string filePath = PathUtil.CombinePath(PathUtil.GetLangBasePath(),lang,"credits.xml");
			if (File.Exists(filePath)) {
				_stream = new StreamReader(filePath);
				_xml = new XmlTextReader(_stream);
				// A null resolver keeps external DTDs and entities from being fetched.
				_xml.XmlResolver = null;
				// Fills the first screenful before scrolling is enabled.
				UpdateContent();
				_scroll = true;
			} 
			else
			{
				UnityEngine.Debug.LogWarning(string.Format("{0} : credits could not be found!!!",filePath));
				if (_actionCallback != null) 
				{
					_actionCallback(ApplicationActionResult.Failed);
					_actionCallback = null;
				}
				Unload();
			}
			
		}
		
		private void UpdateContent()
		{
			// Removes labels whose bottom edge is above the screen top, keeping only visible and
			// pending labels alive.
			foreach (var aGuiElementToDelete in _credits.Children) {
				if(aGuiElementToDelete.ScreenRect.yMax < 0)
					Application.GuiElementFactory.Destroy(aGuiElementToDelete, false);
				}
			
			if (_xml != null) {
				// Reads until the cursor passes the screen bottom in content coordinates. For
				// example, with screen height 720 and _credits.Y of -300, reading stops once _y
				// reaches 1020. While the content still starts below the screen (Y positive), the
				// limit is just the screen height.
				while (_y < Application.GuiSystem.Screen.Height + (_credits.Y < 0 ? -_credits.Y : 0) && _xml.Read()) {
					switch (_xml.NodeType) {
					case XmlNodeType.Element:
						string nodeName = _xml.Name;
						// Moves onto the element's first attribute, whose value becomes the label
						// text through _xml.Value.
						_xml.MoveToNextAttribute();
						if (nodeName.Equals("title")) {
							// A title or function after an unfinished row of grouped names starts
							// below that row, not on it.
							if(_isInGoup && _pos>0) _y = _lasty;
							_y += _settings.ElementPadding;
							_y = CreateTitleLabel (_y, _xml.Value);
							_isInGoup = false;
							_pos = 0;
						} else if (nodeName.Equals("function")) {
							if(_isInGoup && _pos>0) _y = _lasty;
							_y += _settings.FunctionPadding;
							_y = CreateFunctionLabel (_y, _xml.Value);
							_isInGoup = false;
							_pos = 0;
						} else if (nodeName.Equals("group")) {
							// Grouping stays on for every following name until a title or function
							// element ends it.
							_isInGoup = true;	
						} else if (nodeName.Equals("name")) {
							if (!_isInGoup) {
								_y += _settings.NamePadding;
								_y = CreateNameLabel(_y, _xml.Value);
							} else {
								Container.HorizontalAlignment halign = Container.HorizontalAlignment.Left;
								// Grouped names fill rows left, center, right. Only the first name
								// of a row adds padding. All three share the row's _y, and after
								// the third, _y moves to that row's bottom. For example, a fourth
								// name wraps to a new padded row.
								if (_pos == 0)
									_y += _settings.NamePadding;
								else if (_pos == 1)
									halign = Container.HorizontalAlignment.Center;
								else if (_pos == 2)
									halign = Container.HorizontalAlignment.Right;
								_lasty = CreateNameLabel (_y, _xml.Value, "group", halign);
								_pos++;
								if (_pos == 3) {
									_pos %= 3;
									_y = _lasty;	
								}	
							}
						}
						break;
					}
				}
				_yMax = _y;
			}

		}
		
		private void InitCreditsSprite()
		{
			_credits = Application.GuiElementFactory.Create<GuiSprite>("Credits/Content", _background);
			_credits.HAnchor = Container.HorizontalAlignment.Center;
			_credits.HOrigin = Container.HorizontalAlignment.Center;
			_credits.VAnchor = Container.VerticalAlignment.Top;
			_credits.VOrigin = Container.VerticalAlignment.Top;
			_credits.Visible = false;
			_credits.ZDepth = _background.ZDepth-1;
			_credits.Parent = _background;
			_credits.Width = _settings.ContentWidth;
		}
		
		public override void OnApplicationStateChanged (ApplicationState oldState, ApplicationState newState)
		{
			if (newState == ApplicationState.Credits && !IsActive())
				Show();
			else if (newState == ApplicationState.Start && IsActive())
				Cancel();
		}
		
		public override void OnUpdate()
		{	
			if(!IsActive())
				return;
			
			UpdateScroll();
			UpdateContent();
			
			// All content has scrolled above the top once the sprite's Y is below minus the total
			// laid-out height.
			if(_credits.Y < -_yMax)
			{
				if (_actionCallback != null) 
				{
					_actionCallback(ApplicationActionResult.Success);
					_actionCallback = null;
				}
				Unload();
			}
				
			dt += Time.deltaTime;
			if(dt > 1){
				dt = 0;
			}
				
		}

		private float dt = 0;
		public void Cancel()
		{
			if (_actionCallback != null) 
			{
				_actionCallback(ApplicationActionResult.Canceled);
				_actionCallback = null;
			}
			Unload();
		}
		
		private void Unload()
		{
			// Does nothing while the book view blocks. OnUpdate keeps calling it each frame until
			// it succeeds.
			if(_active && !Application.BookView.IsBlocking())
			{	
				Clear();
				Hide();
				UpdateStates();
				_active = false;
			}
		}
		
		private void Clear()
		{
			if (_xml != null)
				_xml.Close();
			if (_stream != null)
				_stream.Close();
			// Resets the layout cursor so the next Show lays out from the top again.
			_y = 0;
			_pos = 0;
			_lasty = 0;
			_isInGoup = false;
		}
		
		private void UpdateStates()
		{
			if(_changeStates)
			{
				Application.SetApplicationState(ApplicationState.MainMenu);
			}		
		}

		private float _scrollPosition = 0;
		private void UpdateScroll()
		{
			if(_scroll)
			{
            	// The frame delta is capped at 0.05 s so a long frame cannot jump the text. For
            	// example, a 0.2 s frame at speed 40 moves 2 units, not 8. The float accumulator
            	// keeps fractional movement that the int Y would lose.
            	_scrollPosition -= Mathf.Min(Application.GuiSystem.DeltaTime, 0.05f) * _settings.ScrollSpeed;
				_credits.Y = (int)_scrollPosition;
			}
		}

		public bool IsActive ()
		{
			return _background != null && _background.Parent != null && _active;
		}
		
		public void Show (bool changeStates = true)
		{
			_active = true;
			_scroll = false;
			_changeStates = changeStates;
			_background.Parent = Application.GuiSystem.Screen;
			
			// Starts the content 10 units below the screen bottom so it scrolls in from out of
			// view.
			_scrollPosition = Application.GuiSystem.Screen.Height + 10;
			_credits.Y = (int)_scrollPosition;
			
			Application.InputManager.RegisterAction(InputAction.EscapeAction, OnInputActionActivated, 50);
			Application.InputManager.RegisterAction(InputAction.BackAction, OnInputActionActivated, 50);
			Application.InputManager.RegisterAction(InputAction.MainAction, OnMainActionHandler, 50);
			Application.InputManager.RegisterAction(InputAction.SecondaryAction, OnInputActionActivated, 50);

			if(!_changeStates)
				Application.InputManager.RegisterAction(InputAction.SelectAction, OnInputActionActivated, 50);
			
			if(Application.ApplicationState == ApplicationState.Credits)
				Application.GuiSystem.GuiCamera.GetComponent<AudioListener>().enabled = true;
			
			// Starts the fade-in. Its "show" completion triggers InitCreditsFromXml.
			_background.Show(false);
			_active = true;
		}

		public void Show (ApplicationActionCompleteCallback actionCallback)
		{
			_actionCallback = actionCallback;
			Show(false);
		}
		
		public void Hide () {
			_active = false;
			_scroll = false;
			Application.InputManager.UnRegisterAction(InputAction.SecondaryAction, OnInputActionActivated, 50);
			Application.InputManager.UnRegisterAction(InputAction.MainAction, OnMainActionHandler, 50);
			Application.InputManager.UnRegisterAction(InputAction.EscapeAction, OnInputActionActivated, 50);
			Application.InputManager.UnRegisterAction(InputAction.BackAction, OnInputActionActivated, 50);
			
			// Uses the same _changeStates that Show used, so the Select registration is undone
			// only if it was made.
			if(!_changeStates)
				Application.InputManager.UnRegisterAction(InputAction.SelectAction, OnInputActionActivated, 50);
			
			_background.Hide(false);
		}

		private int CreateFunctionLabel(int y, string function)
		{
			string functionString = function;
			
			// Places the label at y inside the content sprite and returns the y just below it. The
			// title and name helpers follow the same pattern.
			Label functionLabel = Application.GuiElementFactory.Create<Label>(string.Format("Credits/{0}", functionString), _credits);
			functionLabel.HAnchor = Container.HorizontalAlignment.Center;
			functionLabel.HOrigin = Container.HorizontalAlignment.Center;
			functionLabel.VAnchor = Container.VerticalAlignment.Top;
			functionLabel.VOrigin = Container.VerticalAlignment.Top;
			functionLabel.Text = functionString;
			functionLabel.ZDepth = _background.ZDepth-1;
			functionLabel.FontName = _settings.FunctionFontName;
			functionLabel.FontSize = _settings.FunctionFontSize;
			functionLabel.Y = y;
			y += functionLabel.Height;

			return y;
		}
		private int CreateTitleLabel(int y, string title)
		{
			string nameTitle = title;
			
			Label nameTitleLabel = Application.GuiElementFactory.Create<Label>(string.Format("Credits/{0}", nameTitle), _credits);
			nameTitleLabel.HAnchor = Container.HorizontalAlignment.Center;
			nameTitleLabel.HOrigin = Container.HorizontalAlignment.Center;
			nameTitleLabel.VAnchor = Container.VerticalAlignment.Top;
			nameTitleLabel.VOrigin = Container.VerticalAlignment.Top;
			nameTitleLabel.ZDepth = _background.ZDepth-1;
			nameTitleLabel.Text = title;
			nameTitleLabel.FontName = _settings.TitleFontName;
			nameTitleLabel.FontSize = _settings.TitleFontSize;
			nameTitleLabel.Y = y;

			
			return y + nameTitleLabel.Height;
		}
		
		private int CreateNameLabel(int y, string name, string parent = null, Container.HorizontalAlignment hAlign = Container.HorizontalAlignment.Center)
		{	
			string nameString = name;
			
			// For a null name nothing is created and y is returned unchanged.
			if(nameString != null)
			{
				Label nameLabel = Application.GuiElementFactory.Create<Label>(string.Format("Credits/{0}", nameString), _credits);
				nameLabel.HAnchor =  hAlign;
				nameLabel.HOrigin = hAlign;
				nameLabel.VAnchor = Container.VerticalAlignment.Top;
				nameLabel.VOrigin = Container.VerticalAlignment.Top;
				nameLabel.ZDepth = _background.ZDepth-1;
				nameLabel.Text = name;
				
				if (parent == "group") {
					nameLabel.FontName = _settings.GroupNameFontName;
					nameLabel.FontSize = _settings.GroupNameFontSize;
				} else {
					nameLabel.FontName = _settings.NameFontName;
					nameLabel.FontSize = _settings.NameFontSize;
				}
				nameLabel.Y = y;
				y += nameLabel.Height;
				
			}
			
			return y;

		}
		
		private bool OnMainActionHandler (InputAction action, InputManager.InputState state, bool handled)
		{
			if(IsActive())
				Cancel();
			
			// Returns true whether or not a cancel happened.
			return true;
		}
		
		private bool OnInputActionActivated(InputAction action, InputManager.InputState state, bool handled)
		{
			if(IsActive())
				Cancel();
			
			return true;
		}
		
	}
}
