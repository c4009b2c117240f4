/*
 * Builds the first book spread of the in-game menu. The left page gets a button back to the main
 * menu, and the right page gets Continue, SaveGame, LoadGame and Settings in that order.
 * CreateEntry makes each button from the factory under its page's path and hooks up its click
 * handler; subclasses can call the protected entry methods to build other sets.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Book;

namespace GalsaNia.UnityPlugins.Game.View.Menu.Main
{
    /// <summary>
    /// The first pages of the book in the in-game menu. The platform views choose which entries the pages hold.
    /// </summary>
    public class IngameMenuView : AbstractBookView
    {
        public IngameMenuView(GuiElementFactory guiElementFactory, BookMenuViewManager owner) : base(guiElementFactory, owner) { }

        protected override void InitPageLeft(Page page)
        {
            InitMainMenu(page);
        }

        protected override void InitPageRight(Page page)
        {
            InitContinueGame(page);
            InitSaveGame(page);
            InitLoadGame(page);
            InitSettings(page);
        }

        #region Entries

        protected void InitMainMenu(Page page)
        {
            CreateEntry(page, "MainMenu", delegate { Owner.Application.StopGame(true, ApplicationState.MainMenu); });
        }

        protected void InitContinueGame(Page page)
        {
            // Loads the autosave directly rather than opening a book view.
            CreateEntry(page, "Continue", delegate { Owner.Application.SavegameManager.LoadAutosave(); });
        }

        protected void InitSaveGame(Page page)
        {
            CreateEntry(page, "SaveGame", delegate {
                // Both book views open at their first page, whatever page they were left on.
                Owner.SaveGameA.SetPage(0);
                Owner.Open(Owner.SaveGameA);
            });
        }

        protected void InitLoadGame(Page page)
        {
            CreateEntry(page, "LoadGame", delegate {
                Owner.LoadGameA.SetPage(0);
                Owner.Open(Owner.LoadGameA);
            });
        }

        protected void InitSettings(Page page)
        {
            CreateEntry(page, "Settings", delegate { Owner.Open(Owner.Settings); });
        }

        private LabelButton CreateEntry(Page page, string name, EventHandler onClicked)
        {
            // The element path joins the page name and the entry name, so a page named Right and
            // the entry SaveGame give Right/SaveGame.
            LabelButton entry = GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/" + name, page);
            entry.Colors = Owner.Book.Settings.TextColors;
            entry.OnClicked += onClicked;
            return entry;
        }

        #endregion
    }
}
