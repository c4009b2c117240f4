/*
 * Keeps the in-game menu pages of IngameMenuView unchanged, only giving Name the value
 * "IngameMenuView".
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.View.Menu.Main.Consoles
{
	class ConsolesIngameMenuView : IngameMenuView
	{
		protected override string Name{get{return "IngameMenuView";}}

		public ConsolesIngameMenuView(GuiElementFactory guiElementFactory, BookMenuViewManager owner)
			: base(guiElementFactory, owner)
		{
		}
	}
}
