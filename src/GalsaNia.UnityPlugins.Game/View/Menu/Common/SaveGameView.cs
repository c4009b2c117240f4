/*
 * The save-game page of the book menu lists default-type savegames, plus a "newgame" slot on the
 * first page, and saves the selected slot when Save is clicked. Saving over an existing savegame
 * first shows an overwrite confirmation, and its OK handler performs the save. A successful save
 * opens the in-game main page. Slot names can be typed except when a controller is in use.
 */
using System;
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Book;
using GalsaNia.UnityPlugins.Game.Notification;
using GalsaNia.UnityPlugins.Game.Savegame;
using GalsaNia.UnityPlugins.Game.View.Properties;

namespace GalsaNia.UnityPlugins.Game.View.Menu.Common {
	public class SaveGameView : AbstractLoadSaveGameView
	{
		/// <summary>
		/// Maximum length of a typed savegame name.
		/// </summary>
		private const int MAX_CHARS = 20;

		private LabelButton _save = null;

		private INotificationData _confirmOverwriteNotification;

		public SaveGameView(GuiElementFactory guiElementFactory, BookMenuViewManager owner) : base(guiElementFactory, owner) {
		}

		protected override void InitPageRight(Page page) {
			base.InitPageRight(page);

			_save = GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Save", page);
			_save.Colors = Owner.Book.Settings.TextColors;
			_save.OnClicked += OnSaveClickedHandler;
		}

		protected override void CreateContent(int offset = 0) {
			if(_page == 0) {
				CreateSaveGameItem("newgame", Owner.Application.GetCurrentEpisodeName(), Owner.Application.GetCurrentChapterName(), SavegameManager.CurrentTimePlayed, DateTime.Now);
			}

			base.CreateContent(_page > 0 ? 1 : 0);

			// Make TextInputButtons non-editable when in controller mode
			foreach (TextInputButton tib in GetTextInputButtons()) {
			    // if we are using a controller, make it non editable
			    tib.Editable = !Owner.Application.InputManager.IsController();
				tib.MaxChars = MAX_CHARS;
			}
		}

		protected override AbstractSavegameItem[] SavegameItems {
			get {
				// Only Default-type savegames are listed; other types are filtered out.
				return Array.FindAll(base.SavegameItems, delegate(AbstractSavegameItem savegame) { return savegame.Type == AbstractSavegameItem.SavegameType.Default; });
			}
		}

		private void OnSaveClickedHandler(object sender, EventArgs args) {
			if (_selectedItem != null) {
				_savegames[_selectedItem].EditMode = false;
				
				// A text that still starts with the localized new-game label is replaced by the
				// chapter name, and an empty text restores the newgame item instead of saving.
				if (!string.IsNullOrEmpty(_savegames[_selectedItem].Text)) {
					if (_savegames[_selectedItem].Text.StartsWith(Localize("loadgame_newgame"))) {
						_selectedItem.SetName(GetChapterName(_selectedItem.Chapter));
					} else {
						_selectedItem.SetName(_savegames[_selectedItem].Text);
					}

					// An existing SaveGame on the slot needs confirmation; otherwise a new save is
					// written directly.
					if (_selectedItem.SaveGame != null) {
						AskToOverwriteSavegame();
					} else {
						SavegameManager.Save(_selectedItem.Name, OnLoadOperationEventHandler);
					}
				} else {
					UpdateNewGameItem();
				}
			}
		}

		private void AskToOverwriteSavegame() {
			// The notification is created once and reused for later overwrite prompts.
			if (_confirmOverwriteNotification == null) {
				_confirmOverwriteNotification = NotificationFactory.Create("notification_overwrite_savegame", "notification_ok", "notification_cancel", OnOkClickedHandler, OnCancelClickedHandler, NotificationFactory.BaseNotificatonData.Priority.Info);
			}
			Owner.Application.Notifications.AddNotification(_confirmOverwriteNotification);
		}

		private void OnOkClickedHandler(object sender, EventArgs args) {
			Owner.Application.Notifications.RemoveNotification(_confirmOverwriteNotification);

			// Reads _selectedItem when OK is clicked, not when the prompt was shown.
			SavegameManager.Save(_selectedItem.Name, _selectedItem.SaveGame, OnLoadOperationEventHandler);
		}

		private void OnCancelClickedHandler(object sender, EventArgs args) {
			Owner.Application.Notifications.RemoveNotification(_confirmOverwriteNotification);
		}

		private void OnLoadOperationEventHandler(object sender, SavegameSaveOperationEventArgs e) {
			if (e.Result == SaveOperationResult.Success) Owner.Open(Owner.IngameMain, BookMenuView.FlipDirection.Right);
		}

		protected override void OnSaveGameClickedHandler(object sender, EventArgs args) {
			base.OnSaveGameClickedHandler(sender, args);

			// To differentiate between navigation and editing we checked the button's attribute here
			if (_selectedItem.Name == "newgame" && sender is TextInputButton) {
				TextInputButton tib = sender as TextInputButton;
				if (tib.EditMode && tib.Text.StartsWith(Localize("loadgame_newgame"))) {
					tib.Text = "";
				}
			}
		}
	}
}
