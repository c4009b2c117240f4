/*
 * Drives the running game through its in-game menu and its save, load and continue pages the way a
 * player would, then checks the scene, inventory, item logic states, flags and autosave records
 * that result. Tests start a game with NewGame, open the menu with Escape through OpenIngameMenu,
 * and move between pages with Touch for entries GameApp.Click finds on a page and Pick for list
 * rows and Prev/Next, which sit in the list's container. Helpers mostly wait on conditions with
 * app.Until rather than fixed frame counts, except where the book's page animations need about 35
 * frames. Tests leave the menu with CloseIngameMenu, by going to the main menu, or by loading a
 * game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.Savegame;
using GalsaNia.UnityPlugins.Game.View.Menu.Common;
using GalsaNia.UnityPlugins.Game.View.Menu.Main;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace Tests.App
{
	/// <summary>The in-game menu, saving, loading and continuing, through the book's pages as a user picks them.</summary>
	[Collection("App")]
	public class SaveLoadTests
	{
		readonly GameApp app;

		public SaveLoadTests(GameApp app) { this.app = app; }

		AbstractGameApplication App { get { return app.Application; } }

		/// <summary>
		/// A load or continue puts new asset instances into the pool, so tests look items up again
		/// after one instead of reusing a reference they hold.
		/// </summary>
		static ItemAsset Item(string id) { return PoolManager.Instance.GetPool<ItemPool>().GetTypedAssetById(id); }

		[Fact]
		public void TheIngameMenuOpensOnEscapeAndItsEntriesLeadToTheirPages()
		{
			NewGame();
			OpenIngameMenu();
			Touch("IngameMenuView/Right/SaveGame");
			Assert.IsType<SaveGameView>(App.BookView.CurrentView);
			Touch("SaveGameView/Left/Back");
			Touch("IngameMenuView/Right/LoadGame");
			Assert.IsType<LoadGameView>(App.BookView.CurrentView);
			Touch("LoadGameView/Left/Back");
			Touch("IngameMenuView/Right/Settings");
			Assert.IsType<SettingsMenuView>(App.BookView.CurrentView);
			Touch("SettingsMenuView/Left/Back");
			// Back from the settings page lands on the in-game menu's first page again.
			Assert.IsAssignableFrom<IngameMenuView>(App.BookView.CurrentView);
			CloseIngameMenu();
			Assert.Equal(ApplicationState.Ingame, App.ApplicationState);

			// Continue goes back to the autosave made when the scene was entered
			ItemAsset key = Item("items_e01c01_key");
			TakeKey();
			OpenIngameMenu();
			Touch("IngameMenuView/Right/Continue");
			// Waiting for the scene manager as well as the Ingame state makes sure the items
			// checked next belong to the reloaded scene.
			app.Until(() => App.ApplicationState == ApplicationState.Ingame && !App.SceneManager.IsLoading, "the autosave");
			Assert.NotSame(key, Item("items_e01c01_key"));
			Assert.True(Item("items_e01c01_key").Logic.InState("lying"));

			OpenIngameMenu();
			Touch("IngameMenuView/Left/MainMenu");
			app.Until(() => App.ApplicationState == ApplicationState.MainMenu, "the main menu");
			// Returning to the main menu drops the game context.
			Assert.Null(App.GameContext);
		}

		[Fact]
		public void EscapeOpensTheIngameMenuOnlyInAChapter()
		{
			app.MainMenu();
			App.StartEpisode("episode_01"); // as the new-game page does
			// The loop ends as soon as the book closes, which happens while the state is still
			// Loading; the next assertion depends on that.
			app.Until(() => App.ApplicationState != ApplicationState.Loading || !App.BookView.Active, "the book to close while loading");
			Assert.Equal(ApplicationState.Loading, App.ApplicationState); // the load waits a second of real time
			// Escape pressed during the load must leave the state unchanged.
			app.Key(KeyCode.Escape);
			Assert.Equal(ApplicationState.Loading, App.ApplicationState);
			app.Until(() => App.ApplicationState == ApplicationState.Ingame && !App.SceneManager.IsLoading, "the chapter");
			OpenIngameMenu();
			CloseIngameMenu();
		}

		[Fact]
		public void AGameSavedAndLoadedAgainHasTheSameSceneInventoryLogicStatesAndFlags()
		{
			NewGame();
			App.GameContext.GlobalSystem.AddFlag("saved_flag");
			string scene = App.GameContext.GameState.GetCurrentSceneId();
			// The flag is set before saving and removed after, and the key is taken after, so the
			// checks after loading show the save's state was restored.
			Save("saved game");

			ItemAsset key = TakeKey();
			Assert.True(App.GameContext.Inventory.Contains(key));
			App.GameContext.GlobalSystem.RemoveFlag("saved_flag");

			OpenIngameMenu();
			Touch("IngameMenuView/Right/LoadGame");
			// Listing is newest first, so the game just saved heads the first page.
			Assert.Equal("saved game", Listed().First());
			Touch("LoadGameView/Right/Load");
			app.Until(() => App.ApplicationState == ApplicationState.Ingame && !App.SceneManager.IsLoading, "the loaded game");

			// Fetched again, since the load replaced the asset taken above.
			key = Item("items_e01c01_key");
			Assert.Equal(scene, App.GameContext.GameState.GetCurrentSceneId());
			Assert.True(key.Logic.InState("lying"));
			Assert.True(Item("items_e01c01_door").Logic.InState("locked"));
			Assert.False(App.GameContext.Inventory.Contains(key));
			Assert.True(App.GameContext.GlobalSystem.HasFlag("saved_flag"));
		}

		[Fact]
		public void ContinueLoadsTheLatestAutosave()
		{
			// Taken before NewGame, so the autosave's creation time must be at or after it.
			DateTime started = DateTime.Now;
			NewGame();
			AbstractSavegameItem autosave = App.SavegameManager.AutosaveItem;
			Assert.True(autosave.CreationDateTime >= started);
			Assert.Equal("scenes_e01c01_hall", autosave.CurrentScene);

			// Changing the key's state after the autosave means finding it lying again proves the
			// continued game came from the autosave.
			TakeKey();

			OpenIngameMenu();
			Touch("IngameMenuView/Left/MainMenu");
			// Also waits for the main menu page, where the Continue entry lives.
			app.Until(() => App.ApplicationState == ApplicationState.MainMenu && App.BookView.CurrentView is MainMenuView, "the main menu");
			Touch("MainMenuView/Right/Continue");
			app.Until(() => App.ApplicationState == ApplicationState.Ingame && !App.SceneManager.IsLoading, "the continued game");
			Assert.True(Item("items_e01c01_key").Logic.InState("lying"));
			Assert.Equal("scenes_e01c01_hall", App.GameContext.GameState.GetCurrentSceneId());
		}

		[Fact]
		public void AutosavesAfterASequenceWhenAskedForAndAtTheEpisodesEnd()
		{
			NewGame();
			DateTime entered = App.SavegameManager.AutosaveItem.CreationDateTime;
			// Turned off in finally, so later tests sharing the application do not autosave after
			// their sequences.
			App.ActionAutosave = true;
			try {
				App.GameControl.UseUtem((ItemAsset)PoolManager.Instance.GetAssetById("characters_e01c01_guard"));
				app.Until(() => app.DialogOptions().Length == 2, "the guard's topics");
				app.Tap(app.DialogOptions()[0]);
				app.Until(() => App.GameContext.SequencePlayer.IsActive, "the topic's sequence");
				app.Until(() => app.DialogOptions().Length == 2, "the topics again");
				// While the dialog still shows its topics the autosave is still the one from
				// entering the scene.
				Assert.Equal(entered, App.SavegameManager.AutosaveItem.CreationDateTime); // not while the dialog blocks
				app.Tap(app.DialogOptions()[1]);
				app.Until(() => !App.GameContext.DialogSystem.IsActive, "the dialog's end");
			}
			finally {
				App.ActionAutosave = false;
			}
			// The autosave follows once the dialog has ended.
			app.Until(() => App.SavegameManager.AutosaveItem.CreationDateTime > entered, "the autosave after the sequence", 10);

			app.StartChapter("e01c02");
			App.GameControl.UseUtem(Item("items_e01c02_table"));
			app.Until(() => App.GameContext.MinigameSystem.IsActive, "the minigame");
			// Winning the minigame ends the episode and returns to the main menu; the autosave
			// then records the completed episode and the next one.
			App.Minigames.SendEvent("win");
			app.Until(() => App.ApplicationState == ApplicationState.MainMenu, "the main menu");
			AbstractSavegameItem autosave = App.SavegameManager.AutosaveItem;
			Assert.True(autosave.EpisodeCompleteSavegame);
			Assert.Equal("episode_02", autosave.TargetedEpisode);
			Assert.Equal("e01c02", autosave.Chapter);
		}

		[Fact]
		public void TheLoadPagesListTheSavedGamesNewestFirst()
		{
			NewGame();
			// Five saves: with four rows to a page, as these assertions expect, list 1 opens the
			// second page.
			string[] names = { "list 1", "list 2", "list 3", "list 4", "list 5" };
			foreach (string name in names)
				Save(name);

			OpenIngameMenu();
			Touch("IngameMenuView/Right/LoadGame");
			Assert.Equal(new[] { "list 5", "list 4", "list 3", "list 2" }, Listed().Take(4));
			Pick("LoadGameView/Right/Next");
			Assert.Equal("list 1", Listed().First());
			Pick("LoadGameView/Right/Prev");
			Assert.Equal("list 5", Listed().First());
			CloseIngameMenu();
		}

		[Fact]
		public void SavingOverAnExistingGameAsksFirst()
		{
			NewGame();
			// Saved first, so the save page lists an existing entry of that name to pick.
			Save("overwritten");
			AbstractSavegameItem saved = App.SavegameManager.GetSavegames().First(s => s.Name == "overwritten");
			DateTime first = saved.CreationDateTime;
			int count = App.SavegameManager.GetSavegames().Count();

			OpenIngameMenu();
			Touch("IngameMenuView/Right/SaveGame");
			Pick("SaveGameView/Right/Content/Name(overwritten)");
			Touch("SaveGameView/Right/Save");
			Assert.True(App.NotificationView.IsActive());
			// The notification waits for confirmation, and the saved game is left untouched until
			// then.
			Assert.Equal(first, saved.CreationDateTime);

			app.Tap(app.Gui().First(e => e.Name == "NotificationView/Option(notification_ok)"));
			app.Until(() => !App.NotificationView.IsActive(), "the notification to close");
			Assert.True(saved.CreationDateTime > first);
			// Confirming overwrites the same savegame item in place: same count, same object,
			// newer time.
			Assert.Equal(count, App.SavegameManager.GetSavegames().Count());
			Assert.Same(saved, App.SavegameManager.GetSavegames().First(s => s.Name == "overwritten"));
			CloseIngameMenu();
		}

		#region helpers

		ItemAsset TakeKey()
		{
			// app.Use acts on the key; the test then waits for its logic to reach the taken state.
			ItemAsset key = app.Use("items_e01c01_key");
			app.Until(() => key.Logic.InState("taken"), "the key taken");
			return key;
		}

		/// <summary>A new game, once the book of an earlier test has closed (Escape opens the menu only then).</summary>
		void NewGame()
		{
			// Waits until no load is running and the book of an earlier test is not still open
			// over a chapter.
			app.Until(() => App.ApplicationState != ApplicationState.Loading && !(App.ApplicationState == ApplicationState.Ingame && App.BookView.Active), "the book to close");
			app.NewGame();
			app.Until(() => !App.SceneManager.IsLoading, "the first scene");
		}

		void OpenIngameMenu()
		{
			// Escape opens the menu only with the book closed.
			app.Until(() => !App.BookView.Active, "the book to close");
			app.Key(KeyCode.Escape);
			// Both state and page are awaited so the next Touch finds the menu's entries.
			app.Until(() => App.ApplicationState == ApplicationState.IngameMenu && App.BookView.CurrentView is IngameMenuView, "the in-game menu");
		}

		/// <summary>Escape: from a page of the in-game menu back to its first page, from there back to the game.</summary>
		void CloseIngameMenu()
		{
			// Each Escape goes back one page; 35 frames before each press leave time for the page
			// animation, until the state leaves the menu.
			while (App.ApplicationState == ApplicationState.IngameMenu) {
				app.Frames(35);
				app.Key(KeyCode.Escape);
			}
			app.Until(() => !App.BookView.Active, "the book to close");
		}

		/// <summary>Saves through the in-game menu's save page under the name typed into its new-game entry.</summary>
		void Save(string name)
		{
			OpenIngameMenu();
			Touch("IngameMenuView/Right/SaveGame");
			// Picking the new-game row puts the text input there; InputFeed.Text types the name
			// and two frames let it reach the field.
			Pick("SaveGameView/Right/Content/Name(newgame)");
			InputFeed.Text(name);
			app.Frames(2);
			Touch("SaveGameView/Right/Save");
			// Saving returns to the in-game menu's first page.
			app.Until(() => App.BookView.CurrentView is IngameMenuView, "the in-game menu after saving");
			CloseIngameMenu();
		}

		IEnumerable<string> Listed()
		{
			// Rows from both pages ordered by their Y coordinate, the order the listing assertions
			// rely on.
			return Elements().OfType<TextInputButton>().OrderBy(b => b.Y).Select(b => b.Text);
		}

		IEnumerable<AbstractGuiElement> Elements()
		{
			// With no page open the result is empty, so Until conditions can poll this during
			// transitions.
			if (App.BookView.CurrentView == null)
				return Enumerable.Empty<AbstractGuiElement>();
			return GameApp.Elements(App.BookView.CurrentView.PageLeft).Concat(GameApp.Elements(App.BookView.CurrentView.PageRight));
		}

		/// <summary>Touches the entry of the book's open page where the screen shows it (GameApp.Click).</summary>
		void Touch(string name)
		{
			// The entry name is the last path segment, for example "IngameMenuView/Right/SaveGame"
			// gives "SaveGame"; the full name is only used to wait until the page shows it.
			string entry = name.Substring(name.LastIndexOf('/') + 1);
			app.Until(() => Elements().Any(e => e.Name == name), name);
			app.Click(App.BookView.CurrentView, entry);
			app.Frames(2);
		}

		/// <summary>
		/// Picks an element of the page's list (its rows, Previous and Next lie in the list's container, where GameApp.Click
		/// does not look) as BookMenuView's picking does, then clicks it.
		/// </summary>
		void Pick(string name)
		{
			app.Until(() => Elements().Any(e => e.Name == name), name);
			app.Frames(35); // the book's page animations take a second
			Drawable element = Elements().OfType<Drawable>().First(e => e.Name == name);
			App.BookView.PickDrawable(element);
			// Fails the test with the element's name if the pick did not register as a click.
			Assert.True(App.BookView.Clicked(), name);
			app.Frames(2);
		}

		#endregion
	}
}
