/*
 * Base for book-menu views that list savegames. The right page shows up to MAX_SAVEGAMES buttons
 * for the current page plus prev/next links, and the left page shows the selected entry's episode,
 * chapter, playtime and image. Init stores the savegame manager that SavegameItems reads, so it
 * must run before content is built. Show clears the selection, rebuilds the list through
 * UpdateContent and selects the first entry. Paging does not redraw this view: it sets the page on
 * the partner view and asks the book to open that partner with a flip, so SetParner must be called
 * before navigating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Book;
using GalsaNia.UnityPlugins.Game.Savegame;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.Menu.Common
{
    public abstract class AbstractLoadSaveGameView : AbstractSubBookView
    {
        /// <summary>
        /// Buttons per page, and also the item-index stride between pages.
        /// </summary>
        protected const int MAX_SAVEGAMES = 4;

        private const int PADDING = 10;

        private AbstractSavegameManager _manager;

        private Label _episode;
        private Label _chapter;
        private Label _playtimeLabel;
        private Label _playtime;
        private GuiSprite _image;
        
        private Container _content;
        /// <summary>
        /// Keyed by SavegameData, which does not override Equals, so lookups match by instance and
        /// each button is reached through the metadata object created with it.
        /// </summary>
        protected Dictionary<SavegameData, TextInputButton> _savegames = new Dictionary<SavegameData, TextInputButton>();

        private LabelButton _prev;
        private LabelButton _next;
        protected int _page = 0;
        /// <summary>
        /// Index of the last page; -1 until UpdatePageCount runs, or when there are no savegames.
        /// </summary>
        private int _pageCount = -1;

        /// <summary>
        /// The view opened when flipping pages; it receives the new page number before it is shown.
        /// </summary>
        protected AbstractLoadSaveGameView _partner;
        protected SavegameData _selectedItem;

        /// <summary>
        /// Y position for the next button, advanced as buttons are stacked and reset before each
        /// rebuild.
        /// </summary>
        private int _nextItemPos = 0;

        public AbstractLoadSaveGameView(GuiElementFactory guiElementFactory, BookMenuViewManager owner)
            : base(guiElementFactory, owner)
        {
        }


        protected class SavegameData
        {
            public string Name { get; private set; }
            public string Episode { get; private set; }
            public string Chapter { get; private set; }
            public TimeSpan TimePlayed { get; private set; }

            public AbstractSavegameItem SaveGame { get; private set; }
            public AbstractSavegameItem.SavegameType Type { get; private set; }

            public SavegameData(AbstractSavegameItem savegame)
            {
                this.SaveGame = savegame;
                this.Name = savegame.Name;
                this.Episode = savegame.Episode;
                this.Chapter = savegame.Chapter;
                this.TimePlayed = savegame.TimePlayed;
                this.Type = savegame.Type;
            }

            /// <summary>
            /// Used for entries without a savegame item; SaveGame stays null and Type keeps its
            /// default.
            /// </summary>
            public SavegameData(string name, string episode, string chapter, TimeSpan time)
            {
                Name = name;
                Episode = episode;
                Chapter = chapter;
                TimePlayed = time;
            }

            internal void SetName(string name)
            {
                Name = name;
            }
        }

        protected AbstractSavegameManager SavegameManager
        {
            get
            {
                return _manager;
            }
        }


        public void SetParner(AbstractLoadSaveGameView partner)
        {
            _partner = partner;
        }

        protected IEnumerable<TextInputButton> GetTextInputButtons()
        {
            return _savegames.Values;
        }

        public override void Init()
        {
            _manager = this.Owner.Application.SavegameManager;
            base.Init();
        }

        protected override void InitPageLeft(Page page)
        {
            base.InitPageLeft(page);

            _episode = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/Episode", page);
            _episode.Color = Owner.Book.Settings.LabelTextColor;
            _episode.HighColor = Owner.Book.Settings.LabelTextColor;

            _chapter = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/Chapter", page);
            _chapter.Color = Owner.Book.Settings.LabelTextColor;
            _chapter.HighColor = Owner.Book.Settings.LabelTextColor;

            _playtimeLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/PlayTimeLabel", page);
            _playtimeLabel.Color = Owner.Book.Settings.LabelTextColor;
            _playtimeLabel.HighColor = Owner.Book.Settings.LabelTextColor;

            _playtime = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/PlayTime", page);
            _playtime.Color = Owner.Book.Settings.LabelTextColor;
            _playtime.HighColor = Owner.Book.Settings.LabelTextColor;

            _image = GuiElementFactory.CreatePropertyBound<GuiSprite>(page.Name + "/Image", page);    
        }

        protected override void InitPageRight(Page page)
        {   
            _content = GuiElementFactory.CreatePropertyBound<Container>(page.Name + "/Content", page);
           
            _prev = GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Prev", _content);
            _prev.Colors = Owner.Book.Settings.TextColors;
            _prev.OnClicked += new EventHandler(OnPrevClickedHandler);

            _next = GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Next", _content);
            _next.Colors = Owner.Book.Settings.TextColors;
            _next.OnClicked += new EventHandler(OnNextClickedHandler);
        }

        private void OnPrevClickedHandler(object sender, EventArgs args)
        {
            OpenPage(_page - 1);
        }

        private void OnNextClickedHandler(object sender, EventArgs args)
        {
            OpenPage(_page + 1);
        }

        private void OpenPage(int page)
        {
            // Going back flips right to the requested page; any other request opens the page after
            // the current one with a left flip.
            if (page < _page)
                OpenPage(page, BookMenuView.FlipDirection.Right);
            else
                OpenPage(_page + 1, BookMenuView.FlipDirection.Left);
        }

        private void OpenPage(int page, BookMenuView.FlipDirection flipDir)
        {
            // Out-of-range pages are ignored: with _pageCount 2, a request for page 3 does
            // nothing.
            if (page >= 0 && page <= _pageCount)
            {
                _partner.SetPage(page);
                Owner.Book.OpenView(_partner, flipDir);
            }
        }

        public void SetPage(int page)
        {
            // Recounts first so the valid range reflects the current savegames; an invalid page
            // leaves _page unchanged.
            UpdatePageCount();

            if (page >= 0 && page <= _pageCount)
            {
                _page = page;
            }
        }

        public override void Show()
        {
            base.Show();
            // Selection is cleared before rebuilding, because the old buttons are destroyed and
            // their keys removed.
            _nextItemPos = 0;
            _selectedItem = null;
            HideSaveGameView();
            UpdateContent();

            if (_savegames.Count > 0)
                ShowSaveGameView(_savegames.Keys.First());
        }

        public void UpdateContent()
        {
            // Order matters: old buttons are destroyed and the position reset before new ones are
            // stacked, and the page count is refreshed before prev/next visibility is derived from
            // it.
            ClearContent();
            _nextItemPos = 0;
            CreateContent();
            UpdatePageCount();
            UpdateNavationLabels();
        }

        protected virtual void CreateContent(int offset = 0)
        {
            // Starts at the first index of the current page, shifted back by offset, and stops at
            // MAX_SAVEGAMES buttons counting any already in _savegames; page 1 with offset 0 reads
            // items 4 to 7.
            for (int i = _page * MAX_SAVEGAMES - offset; i < SavegameItems.Length && _savegames.Count < MAX_SAVEGAMES; i++)
            {
                AbstractSavegameItem item = SavegameItems[i];
                CreateSaveGameItem(item);
            }
        }

        private void UpdateNavationLabels()
        {
            // Prev appears only after the first page and next only before the last, so both are
            // hidden when there is a single page.
            _prev.Pickable = _page > 0;
            _prev.Visible = _page > 0;

            _next.Pickable = _page < _pageCount;
            _next.Visible = _page < _pageCount;
        }

        private void UpdatePageCount()
        {
            // For 9 savegames this is ceil(2.25) - 1 = 2, meaning pages 0 to 2; with none it is
            // -1.
            _pageCount = Mathf.CeilToInt(SavegameItems.Length / (float) MAX_SAVEGAMES) - 1;
        }

        private void ClearContent()
        {
            // Each button is destroyed before the map is cleared, so no stale button stays in the
            // container.
            foreach (var item in _savegames.Values)
                GuiElementFactory.Destroy(item, false);

            _savegames.Clear();
        }

        protected void CreateSaveGameItem(AbstractSavegameItem savegame)
        {
            CreateSaveGameItem(savegame.CreationDateTime, new SavegameData(savegame));
        }

        protected void CreateSaveGameItem(string name, string episode, string chapter, TimeSpan timePlayed, DateTime creationDateTime)
        {
            CreateSaveGameItem(creationDateTime, new SavegameData(name, episode, chapter, timePlayed));
        }

        protected void CreateSaveGameItem(DateTime creationDateTime, SavegameData meta)
        {
            var saveGameBtn = GuiElementFactory.Create<TextInputButton>(_content.Name + "/Name(" + meta.Name + ")", _content);
            saveGameBtn.FontName = "book";
            saveGameBtn.FontSize = 24;
            saveGameBtn.Colors = Owner.Book.Settings.TextColors;
            saveGameBtn.OnClicked += OnSaveGameClickedHandler;
            // Buttons are stacked using the running offset, and their picking bounds are scaled by
            // 2 vertically.
            saveGameBtn.Y = _nextItemPos;
            saveGameBtn.PickingBoundsScale = new Vector2(1, 2);

            string label = meta.Name;
            // Autosaves and the entry named "newgame" show localized text instead of their stored
            // name.
            if (meta.Type == AbstractSavegameItem.SavegameType.Autosave)
                label = Localize("loadgame_autosave");
            else if (meta.Name == "newgame")
                label = Localize("loadgame_newgame");

            saveGameBtn.Text = label; 
            
            var saveGameBtnInfo = GuiElementFactory.Create<Label>(_content.Name + "/Info(" + meta.Name + ")", saveGameBtn);
            saveGameBtnInfo.FontName = "book";
            saveGameBtnInfo.FontSize = 18;
            saveGameBtnInfo.VAnchor = Container.VerticalAlignment.Bottom;
            saveGameBtnInfo.VOrigin = Container.VerticalAlignment.Top;
            saveGameBtnInfo.HighColor = Owner.Book.Settings.DisabledTextColor;
            saveGameBtnInfo.Color = Owner.Book.Settings.DisabledTextColor;
            saveGameBtnInfo.Text = string.Format("{0}, {1}", FormatLocalized(creationDateTime), GetChapterName(meta.Chapter));
            // The info line under the button shows creation date, time and chapter, and takes no
            // picks or clicks.
            saveGameBtnInfo.Pickable = false;
            saveGameBtnInfo.Clickable = false;
            saveGameBtnInfo.Y = -20;

            // The next entry starts below both the button and its info label, plus PADDING.
            _nextItemPos += saveGameBtn.Height + saveGameBtnInfo.Height + PADDING;
            // Add throws if the same metadata instance is added twice.
            _savegames.Add(meta, saveGameBtn);
        }

        protected virtual void OnSaveGameClickedHandler(object sender, EventArgs args)
        {
            // Finds the metadata whose button raised the event; Single throws unless exactly one
            // entry matches.
            ShowSaveGameView(_savegames.Single(pair => pair.Value == sender).Key);
        }

        private String FormatLocalized(DateTime date)
        {
            var dateTimeFormat = Owner.Application.Config.GetCultureInfo().DateTimeFormat;
            // Collapses any run of y into "yy" so years show two digits, e.g. "dd.MM.yyyy" becomes
            // "dd.MM.yy".
            dateTimeFormat.ShortDatePattern = Regex.Replace(dateTimeFormat.ShortDatePattern, @"y+", "yy");
            // "d" and "t" are the short date and short time patterns of the configured culture.
            return String.Format("{0} {1}", date.ToString("d",dateTimeFormat), date.ToString("t",dateTimeFormat));
        }

        public String FormatLocalized(string format, params object[] values)
        {
            return String.Format(Owner.Application.Config.GetCultureInfo(), format, values);
        }

        private string GetEpisodeName(string episode)
        {
            // Episode names are localized by their raw key, whereas chapters get a "chapter_"
            // prefix.
            return Localize(string.Format("{0}", episode));
        }

        protected string GetChapterName(string chapter)
        {
            return Localize(string.Format("chapter_{0}", chapter));
        }

        private void HideSaveGameView()
        {
            _episode.Hide(false);
            _chapter.Hide(false);
            _image.Hide(false);
            _playtime.Hide(false);
            _playtimeLabel.Hide(false);
        }

        private void ShowSaveGameView()
        {
            _episode.Show(false);
            _chapter.Show(false);
            _image.Show(false);
            _playtime.Show(false);
            _playtimeLabel.Show(false);
        }

        private void ShowSaveGameView(SavegameData data)
        {
            // Reselecting the current entry returns early, so the details are not rebuilt.
            if (_selectedItem == data)
                return;

            // fix state of gamepad/touch clicked item
            if (Owner.Application.InputManager.IsController() || Owner.Application.InputManager.IsTouch())
                Owner.Book.PickDrawable(_savegames[data]);

            SetSelectedItem(data);

            // A null episode leaves the previous episode text in place.
            if (data.Episode != null)
                _episode.Text = GetEpisodeName(data.Episode);
            _chapter.Text = GetChapterName(data.Chapter);
            // Shows only the Hours and Minutes components padded to two digits, e.g. 2 h 5 min
            // gives "02:05".
            _playtime.Text = FormatLocalized("{0:00}:{1:00}", data.TimePlayed.Hours, data.TimePlayed.Minutes);
            // The preview image is looked up by chapter under "SaveGameView/".
            _image.TextureAtlas = Owner.Application.ResourceManager.GetGuiTexture("SaveGameView/" + data.Chapter);

            ShowSaveGameView();
        }

        private void SetSelectedItem(SavegameData data)
        {
            // The previous entry is unselected and its new-game text restored before _selectedItem
            // is reassigned, because UpdateNewGameItem reads _selectedItem.
            if (_selectedItem != null)
            {
                _savegames[_selectedItem].Unselect();
                UpdateNewGameItem();
            }

            _savegames[data].Select();
            _selectedItem = data;
        }

        /// <summary>
        /// Ends text editing on the selected button and, for the "newgame" entry, restores the
        /// localized placeholder when the typed name is empty; a selected item is required.
        /// </summary>
        protected void UpdateNewGameItem()
        {
            _savegames[_selectedItem].EditMode = false;
            if (string.IsNullOrEmpty(_savegames[_selectedItem].Text) && _selectedItem.Name == "newgame")
                _savegames[_selectedItem].Text = Localize("loadgame_newgame");
        }

        virtual protected AbstractSavegameItem[] SavegameItems
        {
            get
            {
                // Every read asks the manager again and builds a new array; subclasses can
                // override it to supply a different list.
                return SavegameManager.GetSavegames().ToArray();
            }
        }
    }
}
