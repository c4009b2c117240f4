/*
 * Load page of the book menu. It adds a Load button to the right page and loads the selected
 * savegame through SavegameManager, either from that button or from a click on a list entry that
 * is already selected.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Book;
using System;

namespace GalsaNia.UnityPlugins.Game.View.Menu.Common
{
	public class LoadGameView : AbstractLoadSaveGameView
	{
		#region Elements

		private LabelButton _load = null;
		#endregion


		public LoadGameView(GuiElementFactory guiElementFactory, BookMenuViewManager owner)
			: base(guiElementFactory, owner)
		{
		}

		#region Init

		protected override void InitPageRight(Page page)
		{
			base.InitPageRight(page);

			_load = GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Load", page);
			_load.Colors = Owner.Book.Settings.TextColors;
			_load.OnClicked += OnLoadClickedHandler;
		}
		#endregion

		#region Event Handlers

		protected override void OnSaveGameClickedHandler(object sender, EventArgs args)
		{
			// Runs before the base handler, so a second click on the selected entry loads it,
			// judged by the state from before this click is handled.
			if (_selectedItem != null && _savegames[_selectedItem] == sender && _savegames[_selectedItem].CurrentState == LabelButton.State.Selected) LoadSelectedSaveGame();
			
			base.OnSaveGameClickedHandler(sender, args);
		}

		private void OnLoadClickedHandler(object sender, EventArgs args)
		{
			LoadSelectedSaveGame();
		}

		private void LoadSelectedSaveGame()
		{
			// With nothing selected, both load paths do nothing.
			if (_selectedItem != null) SavegameManager.Load(_selectedItem.SaveGame, OnLoadOperationEventHandler);
		}

		private void OnLoadOperationEventHandler(object sender, Savegame.SavegameLoadOperationEventArgs e)
		{
			if (e.Result != Savegame.LoadOperationResult.Success)
			{
			}
		}
		#endregion
	}
	
}
