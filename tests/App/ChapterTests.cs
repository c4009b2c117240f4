/*
 * Plays the first episode's chapters through the shared GameApp, acting as a player would with
 * touches, taps, drags or calls on the game control. Each test enters a chapter with NewGame,
 * StartChapter or a Hall, and then waits with Until for the game to answer before it asserts. Hall
 * places the objects a finger picks before the new game starts. Disposing it removes them and
 * leaves the app in the main menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.App
{
	/// <summary>
	/// A new game and the play of its chapters. The chapters' levels are not written: where a finger picks a scene object,
	/// the test places the hall's camera and objects as its level would hold them; elsewhere it calls the game control
	/// as the input manager does for a picked object.
	/// </summary>
	[Collection("App")]
	public class ChapterTests
	{
		/// <summary>
		/// The collection's single GameApp, handed to each test class of the App collection; its
		/// state carries over from one test to the next.
		/// </summary>
		readonly GameApp app;

		public ChapterTests(GameApp app) { this.app = app; }

		static T Asset<T>(string id) where T : Asset { return (T)PoolManager.Instance.GetAssetById(id); }

		/// <summary>
		/// Read anew on each use: the game context belongs to the current game and is null again in
		/// the main menu, as the last test asserts.
		/// </summary>
		GameContext Context { get { return app.Application.GameContext; } }

		UnityGameControl Control { get { return app.Application.GameControl; } }

		[Fact]
		public void ANewGameReachesIngameInTheEpisodesFirstScene()
		{
			app.NewGame();
			Assert.Equal("e01c01", app.Application.GetCurrentChapterName());
			Assert.Equal("scenes_e01c01_hall", app.Application.GameContext.GameState.GetCurrentSceneId());
			Assert.Equal("scenes_e01c01_hall", app.Application.SceneManager.LoadedScene);
		}

		[Fact]
		public void AnItemTakenGoesToTheInventoryAndIsUsedOnAnother()
		{
			using (Hall hall = new Hall(app)) {
				ItemAsset key = Asset<ItemAsset>("items_e01c01_key"), door = Asset<ItemAsset>("items_e01c01_door");
				hall.Touch("items_e01c01_key");
				app.Until(() => Context.Inventory.Contains(key) && Control.MayInteract(), "the key in the inventory");

				app.Tap(app.Gui().Single(d => d.Name == "EdgeMenuView/InventoryButton"));
				app.Until(() => app.Application.InGameViewManager.InventoryView.IsActive && !app.Application.GuiSystem.IsBlocking(), "the inventory");
				ItemAssetButton slot = app.Gui().OfType<ItemAssetButton>().Single(s => s.ItemAsset == key);
				Assert.True(slot.Visible);

				app.Drag(app.At(slot), hall.At("items_e01c01_door")); // the key taken into the hand, let go on the door
				// Using the key on the door opens the door, takes the key out of the inventory and
				// leaves the hand empty; then the game goes on to chapter e01c02.
				app.Until(() => door.Logic.InState("open"), "the door open");
				Assert.False(Context.Inventory.Contains(key));
				Assert.Null(Context.HandItem);
				app.Until(() => app.Application.ApplicationState == ApplicationState.Ingame && app.Application.GetCurrentChapterName() == "e01c02", "the next chapter");
			}
		}

		[Fact]
		public void ADialogOptionChosenRunsItsSequence()
		{
			using (Hall hall = new Hall(app)) {
				ActionSequence hello = Asset<ActionSequence>("sequences_e01c01_hello");
				hall.Touch("characters_e01c01_guard");
				// The guard's dialog shows two options, ordered top first; the first runs a
				// topic's sequence, the second ends the dialog.
				app.Until(() => app.DialogOptions().Length == 2, "the dialog's options");

				app.Tap(app.DialogOptions()[0]);
				// Waits until every action of the hello sequence is done and the sequence player
				// has stopped.
				app.Until(() => hello.GetActions().All(a => a.Done) && !Context.SequencePlayer.IsActive, "the topic's sequence");

				app.Until(() => app.DialogOptions().Length == 2, "the options again");
				app.Tap(app.DialogOptions()[1]);
				app.Until(() => !Context.DialogSystem.IsActive, "the dialog's end");
			}
		}

		[Fact]
		public void APartyMembersButtonMakesItTheCurrentCharacterWithItsInventory()
		{
			using (new Hall(app)) {
				Character hero = Asset<Character>("characters_hero"), guard = Asset<Character>("characters_e01c01_guard");
				ItemAsset key = Asset<ItemAsset>("items_e01c01_key");
				Assert.True(app.Application.Party.CharactersPlaced);
				Context.Inventory.AddItem(key); // the hero's
				// Finds a party button by its name and its tooltip key, for example
				// "party_characters_e01c01_guard" for the guard; Single fails if none or two
				// match.
				Func<Character, Drawable> button = c => app.Gui().Single(d => d.Name == "PartyView/Button" && ((Button)d).ToolTipLocaKey == "party_" + c.Id);
				Assert.True(button(guard).Visible);

				app.Tap(button(guard));
				app.Until(() => Context.CurrentCharacter == guard, "the guard as the current character");
				// The inventory follows the current character by its id, so the key added for the
				// hero is absent for the guard and back for the hero.
				Assert.Equal(guard.Id, Context.Inventory.CurrentCharacter);
				Assert.False(Context.Inventory.Contains(key));

				app.Tap(button(hero));
				app.Until(() => Context.CurrentCharacter == hero, "the hero again");
				Assert.True(Context.Inventory.Contains(key));
			}
		}

		/// <summary>
		/// A new game in the hall with the camera of its default shot and its key, guard and door as its level would hold
		/// them (an identified object with a collider on the picking layer); disposed, they are taken away in the main menu.
		/// </summary>
		sealed class Hall : IDisposable
		{
			readonly GameApp app;
			readonly List<GameObject> placed = new List<GameObject>();

			public Hall(GameApp app)
			{
				this.app = app;
				ShotIdentifier shot = Keep(new GameObject("shot_default")).AddComponent<ShotIdentifier>();
				shot.gameObject.AddComponent<Camera>();
				shot.shotName = "default";
				shot.transitions = new List<ShotIdentifier.ShotTransition>();
				shot.specialCaseTags = new List<string>();
				// Key and guard share the table position. At depth 10 with x of -2, 0 and 2, each
				// object projects to its own screen point.
				Place("items_e01c01_key", "positions_e01c01_table", -2);
				Place("characters_e01c01_guard", "positions_e01c01_table", 0);
				Place("items_e01c01_door", "positions_e01c01_door", 2);
				app.NewGame();
			}

			GameObject Keep(GameObject placedObject)
			{
				// A Unity scene load would otherwise destroy the object; the list lets At find it
				// and Dispose remove it.
				Object.DontDestroyOnLoad(placedObject);
				placed.Add(placedObject);
				return placedObject;
			}

			void Place(string id, string position, float x)
			{
				GameObject item = Keep(new GameObject(id) { layer = LayerMask.NameToLayer("Asset Picking") });
				item.transform.position = new Vector3(x, 0, 10);
				item.AddComponent<BoxCollider>();
				SceneObjectIdentifier identifier = item.AddComponent<SceneObjectIdentifier>();
				identifier.AssetId = id;
				identifier.PositionIds = new List<string> { position };
			}

			/// <summary>A touch where the current shot shows the object, once the GUI's effects have run.</summary>
			public void Touch(string id)
			{
				app.Until(() => !app.Application.GuiSystem.IsBlocking(), "the GUI's effects");
				Vector2 at = At(id);
				app.Touch(at.x, at.y);
			}

			public Vector2 At(string id)
			{
				// Single throws for an id that this Hall did not place.
				return app.Application.CameraManager.CurrentCamera.Camera.WorldToScreenPoint(placed.Single(o => o.name == id).transform.position);
			}

			public void Dispose()
			{
				// Object.Destroy takes effect at the end of a frame, and MainMenu runs frames, so
				// the objects are gone once it returns.
				placed.ForEach(Object.Destroy);
				app.MainMenu();
			}
		}

		[Fact]
		public void ASequenceWithUnityActionsPlaysToItsEnd()
		{
			app.NewGame();
			ActionSequence showcase = Asset<ActionSequence>("sequences_e01c01_showcase");
			// No touch here: the door is used straight through UseUtem, then the sequence player
			// is awaited to start and to stop.
			Control.UseUtem(Asset<ItemAsset>("items_e01c01_door"));
			app.Until(() => Context.SequencePlayer.IsActive, "the sequence");
			app.Until(() => !Context.SequencePlayer.IsActive, "the sequence's end");

			Assert.All(showcase.GetActions(), action => Assert.True(action.Done, action.GetType().Name));
			// The names are sorted and compared element by element, so a missing, extra or
			// repeated action type fails; types named Unity... are not compared.
			Assert.Equal(new[] { "AchievementDisableAction", "AchievementFlagAction", "AchievementGrantAction", "AchievementIncrementAction", "AttachAction", "ConditionAction", "LeaveAction", "LogicalAndAction", "PostureAction", "ScriptAction", "VisualStateAction", "WaitAction" },
				showcase.GetActions().Where(a => !a.GetType().Name.StartsWith("Unity")).Select(a => a.GetType().Name).OrderBy(n => n));
			Assert.True(Context.GlobalSystem.HasFlag("showcase"));
			Assert.Equal(ApplicationState.Ingame, app.Application.ApplicationState);
		}

		[Fact]
		public void TheLastChapterCompletedReturnsToTheMainMenuWithTheNextEpisodeUnlocked()
		{
			app.StartChapter("e01c02");
			// Otherwise an unlock saved by an earlier test would let the assertion below pass by
			// itself.
			app.Application.Config.Data.Unlocks.Remove("episode_02"); // another test may have completed the episode
			Control.UseUtem(Asset<ItemAsset>("items_e01c02_table"));
			app.Until(() => Context.MinigameSystem.IsActive, "the minigame");

			app.Application.Minigames.SendEvent("win");
			app.Until(() => app.Application.ApplicationState == ApplicationState.MainMenu, "the main menu");
			Assert.True(app.Application.Config.IsUnlocked("episode_02"));
			Assert.Null(app.Application.GameContext);
		}
	}
}
