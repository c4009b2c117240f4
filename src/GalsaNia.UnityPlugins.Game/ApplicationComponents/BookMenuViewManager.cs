/*
 * Drives the book-style menu. It builds the menu pages once in Init, then turns Application state
 * changes into page flips on the shared BookMenuView. Depending on _mode, either the main-menu
 * page or the in-game page is the root. The back input is registered at Init only for controller
 * input, and OnConfigChanged adds or removes it when the input type switches. That input flips
 * back to the root page or, from gameplay, requests the in-game menu. InstantiateView is the hook
 * that platform subclasses override to substitute their own page types, and Init must run before
 * any state change so the pages exist.
 */
using System;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.Config;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.View;
using GalsaNia.UnityPlugins.Game.View.Menu.Common;
using GalsaNia.UnityPlugins.Game.View.Menu.Main;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
	[RequireApplicationComponent(typeof(BookMenuView))]
	public class BookMenuViewManager:AbstractViewManager
	{
		#region Member Variables

		private BookMenuView _book;
		
		#endregion

		#region Properties
		
		public BookMenuView Book 
		{
			get { return _book; }
		}

		internal MainMenuView Main { get; private set; }
		internal IngameMenuView IngameMain { get; private set; }
		internal NewGameView NewGame { get; private set; }
		internal LoadGameView LoadGameA { get; private set; }
		internal LoadGameView LoadGameB { get; private set; }
		internal SaveGameView SaveGameA { get; private set; }
		internal SaveGameView SaveGameB { get; private set; }
		internal SettingsMenuView Settings { get; private set; }

		#endregion

		#region MainMenu Mode

		public enum Mode
		{
			MainMenu,
			Ingame,
			Invalid
		}
		
		/// <summary>
		/// Tracks which root page Back returns to. Invalid means no menu is open, which
		/// OnBackActionHandler treats as a request to open the in-game menu.
		/// </summary>
		Mode _mode = Mode.Invalid;

		#endregion

		public BookMenuViewManager (AbstractGameApplication application) : base(application)
		{
			_book = application.BookView;
		}

		public override void Init ()
		{
			// Read again here so _book reflects Application.BookView at Init time as well as at
			// construction.
			_book = Application.BookView;

			Main = CreateView<MainMenuView> ();
			Settings = CreateView<SettingsMenuView> ();
			IngameMain = CreateView<IngameMenuView> ();
			NewGame = CreateView<NewGameView> ();

			// Two pages of each load and save kind are created and linked to each other with
			// SetParner, so each knows its counterpart.
			LoadGameA = CreateView<LoadGameView> ();
			LoadGameB = CreateView<LoadGameView> ();
			LoadGameA.SetParner (LoadGameB);
			LoadGameB.SetParner (LoadGameA);

			SaveGameA = CreateView<SaveGameView> ();
			SaveGameB = CreateView<SaveGameView> ();
			SaveGameA.SetParner (SaveGameB);
			SaveGameB.SetParner (SaveGameA);

			if (Application.InputManager.IsController())
				Application.InputManager.RegisterAction (InputAction.BackAction, OnBackActionHandler, 50);

			base.Init ();
		}

		public override void OnApplicationStateChanged (ApplicationState oldState, ApplicationState newState) 
		{
			base.OnApplicationStateChanged (oldState, newState);

			// Start closes the book with ForceClose, while any other unlisted state uses Close,
			// which flips to an empty page to the right.
			if (newState == ApplicationState.MainMenu)
			{
				_mode = Mode.MainMenu;
				Open (Main);
			}
			else if (newState == ApplicationState.IngameMenu)
			{
				_mode = Mode.Ingame;
				Open (IngameMain);
			}
			else if (newState == ApplicationState.Start)
			{
				_mode = Mode.Invalid;
				ForceClose ();
			}
			else
			{
				_mode = Mode.Invalid;
				Close ();
			}
		}

		public override void OnConfigChanged (ConfigData oldConfig, ConfigData newConfig)
		{
			base.OnConfigChanged (oldConfig, newConfig);

			if (oldConfig.Input == InputType.Classic && newConfig.Input == InputType.Controller )
				Application.InputManager.RegisterAction (InputAction.BackAction, OnBackActionHandler, 50);

			if (oldConfig.Input == InputType.Controller && newConfig.Input == InputType.Classic )
				Application.InputManager.UnRegisterAction (InputAction.BackAction, OnBackActionHandler, 50);
		}
		
		protected override T InstantiateView<T>()
		{
			// Every view type built this way needs a public constructor taking the GUI element
			// factory and this manager; Activator throws otherwise.
			return Activator.CreateInstance (typeof(T), new object[]{Application.GuiElementFactory, this}) as T;
		}

		#region Book Open Methods

		internal void Open (AbstractBookView abstractBookView, BookMenuView.FlipDirection flipDir = BookMenuView.FlipDirection.Left)
		{
			_book.OpenView (abstractBookView, flipDir);
		}

		internal void Close ()
		{
			_book.OpenView (null, BookMenuView.FlipDirection.Right);
		}

		internal void ForceClose ()
		{
			_book.ForceClose ();
		}

		/// <summary>
		/// Returns true when it flipped a page. In MainMenu mode it always flips to Main, even if
		/// Main is already shown. In Ingame mode it returns false when IngameMain is already
		/// current, so the input stays unhandled.
		/// </summary>
		internal bool Back ()
		{
			if (_mode == Mode.MainMenu) 
			{
				_book.OpenView (Main, BookMenuView.FlipDirection.Right);
				return true;
			} else if (_mode == Mode.Ingame )
			{
				if (_book.CurrentView != IngameMain)
				{
					_book.OpenView (IngameMain, BookMenuView.FlipDirection.Right);
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Event Handler
		
		protected bool OnBackActionHandler (InputAction type, InputManager.InputState state, bool handled)
		{
			// Returns false without acting when input isn't touch and the GUI system reports
			// picks.
			if( !Application.InputManager.IsTouch () && Application.GuiSystem.HasPicks () ) return false;

			if (state == InputManager.InputState.Activated) 
			{
				// With no menu open the action is consumed either way, but it opens the in-game
				// menu only while the book is inactive and the game is in the Ingame state.
				if (_mode == Mode.Invalid) 
				{
					if( !_book.Active && Application.ApplicationState == ApplicationState.Ingame )
						Application.SetApplicationState (ApplicationState.IngameMenu);
					return true;
				}

				return Back ();
			}

			return false;
		}

		#endregion
	}
	
	#region Tablets

	namespace Tablets
	{
		using GalsaNia.UnityPlugins.Game.View.Menu.Main.Tablets;
		public class TabletsBookMenuViewManager : BookMenuViewManager
		{
			public TabletsBookMenuViewManager (AbstractGameApplication application) : base (application)
			{}

			/// <summary>
			/// Swaps in tablet subclasses for the main and in-game menu pages; every other type
			/// falls through to the Activator-based base.
			/// </summary>
			protected override T InstantiateView<T>()
			{
				// Hack for nicer pattern.
				if (typeof(T) == typeof(MainMenuView))
					return new TabletsMainMenuView (Application.GuiElementFactory, this) as T;
				else if (typeof(T) == typeof(IngameMenuView))
					return new TabletsIngameMenuView (Application.GuiElementFactory, this) as T;

				return base.InstantiateView<T> ();
			}
		}
	}
	
	#endregion
	
	#region iOS
	
	namespace iOS
	{
		using Tablets;
		using View.Menu.Main;
		using GalsaNia.UnityPlugins.Game.View.Menu.Main.IOS;
		public class IosBookMenuViewManager : TabletsBookMenuViewManager
		{
			public IosBookMenuViewManager( AbstractGameApplication application ) : base ( application ) { }

			/// <summary>
			/// Only the main menu gets an iOS page; IngameMenuView still resolves to the tablet
			/// page through the base override.
			/// </summary>
			protected override T InstantiateView <T>() 
			{
				// Hack for nicer pattern.
				if ( typeof ( T ) == typeof ( MainMenuView ) )
					return ( new IosMainMenuView ( Application.GuiElementFactory, this ) ) as T;

				return base.InstantiateView <T>();						
			}
		}
	}

	#endregion
}
