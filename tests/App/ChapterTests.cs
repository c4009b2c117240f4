using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.GUI;
using Xunit;

namespace Tests.App
{
	/// <summary>
	/// A new game and the play of its chapters. The scene objects a finger picks (items, characters) are held by the
	/// levels, which are not written, so the tests call the game control as the input manager does for a picked one.
	/// </summary>
	[Collection("App")]
	public class ChapterTests
	{
		readonly GameApp app;

		public ChapterTests(GameApp app) { this.app = app; }

		static T Asset<T>(string id) where T : Asset { return (T)PoolManager.Instance.GetAssetById(id); }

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
			app.NewGame();
			ItemAsset key = Asset<ItemAsset>("items_e01c01_key"), door = Asset<ItemAsset>("items_e01c01_door");
			Control.UseUtem(key);
			app.Until(() => Context.Inventory.Contains(key) && Control.MayInteract(), "the key in the inventory");

			app.Tap(app.Gui().Single(d => d.Name == "EdgeMenuView/InventoryButton"));
			app.Until(() => app.Application.InGameViewManager.InventoryView.IsActive, "the inventory");
			Assert.True(app.Gui().OfType<ItemAssetButton>().Single(slot => slot.ItemAsset == key).Visible);
			app.Tap(app.Gui().Single(d => d.Name == "EdgeMenuView/InventoryButton"));
			app.Until(() => !app.Application.InGameViewManager.InventoryView.IsActive, "the inventory closed");

			Control.SetHandItem(key);
			Control.UseUtem(door);
			app.Until(() => door.Logic.InState("open"), "the door open");
			Assert.False(Context.Inventory.Contains(key));
			Assert.Null(Context.HandItem);
			app.Until(() => app.Application.ApplicationState == ApplicationState.Ingame && app.Application.GetCurrentChapterName() == "e01c02", "the next chapter");
		}

		[Fact]
		public void ADialogOptionChosenRunsItsSequence()
		{
			app.NewGame();
			ActionSequence hello = Asset<ActionSequence>("sequences_e01c01_hello");
			Control.UseUtem(Asset<Character>("characters_e01c01_guard"));
			app.Until(() => Options().Length == 2, "the dialog's options");

			app.Tap(Options()[0]);
			app.Until(() => hello.GetActions().All(a => a.Done) && !Context.SequencePlayer.IsActive, "the topic's sequence");
			app.Until(() => Options().Length == 2, "the options again");
			app.Tap(Options()[1]);
			app.Until(() => !Context.DialogSystem.IsActive, "the dialog's end");
		}

		Drawable[] Options()
		{
			return app.Gui().Where(d => d.Name == "DialogView/Option" && d.Visible).OrderBy(d => d.ScreenRect.y).ToArray();
		}

		[Fact]
		public void ASequenceWithUnityActionsPlaysToItsEnd()
		{
			app.NewGame();
			ActionSequence showcase = Asset<ActionSequence>("sequences_e01c01_showcase");
			Control.UseUtem(Asset<ItemAsset>("items_e01c01_door"));
			app.Until(() => Context.SequencePlayer.IsActive, "the sequence");
			app.Until(() => !Context.SequencePlayer.IsActive, "the sequence's end");

			Assert.All(showcase.GetActions(), action => Assert.True(action.Done, action.GetType().Name));
			Assert.Equal(new[] { "AchievementDisableAction", "AchievementFlagAction", "AchievementGrantAction", "AchievementIncrementAction", "AttachAction", "ConditionAction", "LeaveAction", "LogicalAndAction", "PostureAction", "ScriptAction", "VisualStateAction", "WaitAction" },
				showcase.GetActions().Where(a => !a.GetType().Name.StartsWith("Unity")).Select(a => a.GetType().Name).OrderBy(n => n));
			Assert.True(Context.GlobalSystem.HasFlag("showcase"));
			Assert.Equal(ApplicationState.Ingame, app.Application.ApplicationState);
		}

		[Fact]
		public void TheLastChapterCompletedReturnsToTheMainMenuWithTheNextEpisodeUnlocked()
		{
			app.StartChapter("e01c02");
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
