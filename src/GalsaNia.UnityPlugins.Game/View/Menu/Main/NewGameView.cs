/*
 * Fills the right page of the menu book with one button per episode the chapter loader lists.
 * Clicking a button starts a new game with that episode's id. An episode is disabled while it is
 * marked locked and the config has not unlocked it. Show checks this again each time the view
 * appears, and with a controller it focuses the first episode button.
 */
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Book;
using GalsaNia.UnityPlugins.Game.View.Properties;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.Menu.Main
{
    public class NewGameView : AbstractSubBookView
    {
        private List<LabelButton> _episodes = new List<LabelButton>();
        private GlobalSpecialMenuBookSettings _bookSettings = null;

        public NewGameView(GuiElementFactory guiElementFactory, BookMenuViewManager owner) : base(guiElementFactory, owner) { }

        public override void Init()
        {
            // _bookSettings has to be set before anything calls InitPageRight, which reads its
            // TextColors.
            _bookSettings = Owner.Application.BookView.Settings;
            base.Init();
        }

        protected override void InitPageRight(Page page)
        {
            InitEpisodes(page);
        }

        private void InitEpisodes(Page page)
        {
            UpdateLabels(page);
        }

        private void UpdateLabels(Page page)
        {
            // Destroys the buttons of any earlier build, so repeated calls do not stack duplicate
            // buttons.
            foreach (LabelButton l in _episodes)
                GuiElementFactory.Destroy(l);
            _episodes.Clear();

            foreach (EpisodeInfo ep in Owner.Application.ChapterLoader.Episodes)
            {
                LabelButton label = GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/" + ep.Id, page);
                label.Colors = _bookSettings.TextColors;
                // The episode id is both the localization key and the key that
                // UpdateEpisodeAvailability uses to look the episode up again.
                label.LocaKey = ep.Id;
                label.OnClicked += GetEpisodeOnClickHandler(ep.Id);
                if (ep.Locked && !Owner.Application.Config.IsUnlocked(ep.Id))
                    label.Disable();
                _episodes.Add(label);
            }
        }
        /// <summary>
        /// Each call captures its own id, so every button starts its own episode.
        /// </summary>
        private System.EventHandler GetEpisodeOnClickHandler(string id) {
            return delegate {
                Owner.Main.StartNewGame(id);
            };
        }

        public override void Show()
        {
            // Rechecking on every Show lets an episode unlocked since the buttons were built
            // become clickable.
            UpdateEpisodeAvailability();

            if (Owner.Application.InputManager.IsController())
                Owner.Book.PickDrawable(_episodes[0]);
        }

        private void UpdateEpisodeAvailability() {
            foreach (LabelButton lb in _episodes)
            {
                var info = Owner.Application.ChapterLoader.GetEpisodeInfo(lb.LocaKey);
                if (!info.Locked || Owner.Application.Config.IsUnlocked(info.Id))
                    lb.Enable();
                else lb.Disable();
            }
        }
    }
}
