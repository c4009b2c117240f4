/*
 * An in-game menu variant for tablets that keeps the Name "IngameMenuView". It puts the main menu
 * on the left page and, on the right page, continue, save, load and settings in that order.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.View.Menu.Main;
using GalsaNia.UnityPlugins.Game.GUI.Book;

namespace GalsaNia.UnityPlugins.Game.View.Menu.Main.Tablets {

    /// <summary>
    ///   Displays the optionsview on the tablet.
    /// </summary>
    class TabletsIngameMenuView : IngameMenuView {

        protected override string Name {
            get { return "IngameMenuView"; }
        }

        public TabletsIngameMenuView(GuiElementFactory guiElementFactory, BookMenuViewManager owner)
            : base(guiElementFactory, owner) {
        }

        protected override void InitPageLeft(Page page) {
            InitMainMenu(page);
        }

        protected override void InitPageRight(Page page) {
            InitContinueGame(page);
            InitSaveGame(page);
            InitLoadGame(page);
            InitSettings(page);
        }
    }
}
