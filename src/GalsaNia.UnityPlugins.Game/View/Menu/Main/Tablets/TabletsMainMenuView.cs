/*
 * Tablet layout of the main menu. The left page gets the credits and a title label, and the right
 * page gets the continue, new game, load game and settings entries, in that order. It relies on
 * the base `MainMenuView` for those initialisers.
 */
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Book;
using UnityEngine;
using Label = GalsaNia.UnityPlugins.Game.GUI.Label;
using Page = GalsaNia.UnityPlugins.Game.GUI.Book.Page;

namespace GalsaNia.UnityPlugins.Game.View.Menu.Main.Tablets
{
    class TabletsMainMenuView : MainMenuView
    {
        protected override string Name { get { return "MainMenuView"; } }

        private Label _titleLeft = null;
        public TabletsMainMenuView(GuiElementFactory guiElementFactory, BookMenuViewManager owner) : base(guiElementFactory, owner) {}

        protected override void InitPageLeft(Page page)
        {
            InitCredits(page);

            // The label is named after the page with "/Title" appended; for example, a page named
            // "Left" gives "Left/Title". Its normal and high colours both come from the book's
            // label text colour.
            _titleLeft = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/Title", page);
            _titleLeft.Color = Owner.Book.Settings.LabelTextColor;
            _titleLeft.HighColor = Owner.Book.Settings.LabelTextColor;
        }

        protected override void InitPageRight(Page page)
        {
            InitContinueGame(page);
            InitNewGame(page);
            InitLoadGame(page);
            InitSettings(page);
        }
    }
}
