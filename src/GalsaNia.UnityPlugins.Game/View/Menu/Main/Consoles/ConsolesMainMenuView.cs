/*
 * Main-menu variant that fills the right page with continue, new game, credits and settings
 * entries, and adds quit only when allowQuitGame is true. It keeps the base name "MainMenuView".
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI.Book;

namespace GalsaNia.UnityPlugins.Game.View.Menu.Main.Consoles
{
	class ConsolesMainMenuView : MainMenuView
	{
		bool _allowQuitGame;

		protected override string Name{get{return "MainMenuView";}}

		public ConsolesMainMenuView(GuiElementFactory guiElementFactory, BookMenuViewManager owner, bool allowQuitGame)
			: base(guiElementFactory, owner)
		{
			_allowQuitGame = allowQuitGame;
		}

		protected override void InitPageRight(Page page)
		{
			InitContinueGame(page);
			InitNewGame(page);
			InitCredits(page);
			InitSettings(page);
			if (_allowQuitGame)
				InitQuitGame(page);
		}
	}
}
