/*
 * Supplies console-specific main and in-game menu views when the base manager asks for a view,
 * passing on the quit flag given at construction; every other view type goes to the base
 * implementation.
 */
using GalsaNia.UnityPlugins.Game.View.Menu.Main;
using GalsaNia.UnityPlugins.Game.View.Menu.Main.Consoles;


namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Consoles
{
	public class ConsolesBookMenuViewManager : BookMenuViewManager
	{
		bool _allowQuitGame;

		public ConsolesBookMenuViewManager(AbstractGameApplication application, bool allowQuit)
			: base(application)
		{
			_allowQuitGame = allowQuit;
		}

		protected override T InstantiateView<T>()
		{
			if (typeof(T) == typeof(MainMenuView))
				return new ConsolesMainMenuView(Application.GuiElementFactory, this, _allowQuitGame) as T;

			if (typeof(T) == typeof(IngameMenuView))
				return new ConsolesIngameMenuView(Application.GuiElementFactory, this) as T;

			return base.InstantiateView<T>();
		}
	}
}
