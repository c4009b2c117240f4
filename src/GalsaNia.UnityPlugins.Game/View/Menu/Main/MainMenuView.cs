/*
 * Builds the first book spread of the main menu. The left page stays empty, and the right page
 * gets Continue, NewGame, LoadGame, Credits, Settings and Quit in that order. Each time the view
 * is shown, it logs the names of the created entries and disables Continue when there is no
 * autosave and LoadGame when there is no savegame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Book;

namespace GalsaNia.UnityPlugins.Game.View.Menu.Main
{
    /// <summary>
    /// The first pages of the book in the main menu. The platform views choose which entries the pages hold.
    /// </summary>
    public class MainMenuView : AbstractBookView
    {
        /// <summary>
        /// Kept so that Show can enable or disable them; they stay null unless InitContinueGame or
        /// InitLoadGame has run, for example in a subclass that builds other entries.
        /// </summary>
        private LabelButton _continue = null;
        private LabelButton _load = null;
        /// <summary>
        /// Names of all created entries in creation order, used only for the log line in Show.
        /// </summary>
        private readonly List<string> _entries = new List<string>();

        public MainMenuView(GuiElementFactory guiElementFactory, BookMenuViewManager owner) : base(guiElementFactory, owner) { }

        protected override void InitPageLeft(Page page)
        {
        }

        protected override void InitPageRight(Page page)
        {
            InitContinueGame(page);
            InitNewGame(page);
            InitLoadGame(page);
            InitCredits(page);
            InitSettings(page);
            InitQuitGame(page);
        }

        public override void Show()
        {
            base.Show();
            UnityEngine.Debug.Log("Main menu: " + string.Join(", ", _entries.ToArray()));

            // The entry states are checked on every Show, so they reflect savegames made or
            // deleted since the last time.
            if (_continue != null)
                SetEnabled(_continue, Owner.Application.SavegameManager.AutosaveItem != null);

            if (_load != null)
                SetEnabled(_load, Owner.Application.SavegameManager.GetSavegames().Any());
        }

        /// <summary>
        /// Starts the given episode from its first chapter.
        /// </summary>
        public void StartNewGame(string episodeId)
        {
            Owner.Application.StartEpisode(episodeId);
        }

        #region Entries

        protected void InitContinueGame(Page page)
        {
            _continue = CreateEntry(page, "Continue", delegate { Owner.Application.SavegameManager.LoadAutosave(); });
        }

        protected void InitNewGame(Page page)
        {
            // Opens the NewGame book view rather than starting a game itself.
            CreateEntry(page, "NewGame", delegate { Owner.Open(Owner.NewGame); });
        }

        protected void InitLoadGame(Page page)
        {
            _load = CreateEntry(page, "LoadGame", delegate {
                Owner.LoadGameA.SetPage(0);
                Owner.Open(Owner.LoadGameA);
            });
        }

        protected void InitSettings(Page page)
        {
            CreateEntry(page, "Settings", delegate { Owner.Open(Owner.Settings); });
        }

        protected void InitCredits(Page page)
        {
            CreateEntry(page, "Credits", delegate { Owner.Application.SetApplicationState(ApplicationState.Credits); });
        }

        protected void InitQuitGame(Page page)
        {
            CreateEntry(page, "Quit", delegate { Owner.Application.Shutdown(); });
        }

        private LabelButton CreateEntry(Page page, string name, EventHandler onClicked)
        {
            LabelButton entry = GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/" + name, page);
            entry.Colors = Owner.Book.Settings.TextColors;
            entry.OnClicked += onClicked;
            // Recording the name here keeps _entries in step with the buttons actually built.
            _entries.Add(name);
            return entry;
        }

        private static void SetEnabled(LabelButton entry, bool enabled)
        {
            if (enabled)
                entry.Enable();
            else
                entry.Disable();
        }

        #endregion
    }
}
