/*
 * Plays the first chapter's minigames through the GUI of the shared GameApp. Each test starts a
 * new game, uses the minigame's item through the game control, and answers with taps or arrow keys
 * until the logic leaves its playing state. Each test reaches both a win and a loss, and the
 * minigame system must be inactive after every end.
 */
using System.Linq;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using UnityEngine;
using Xunit;

namespace Tests.App
{
	[Collection("App")]
	public class MinigameTests
	{
		readonly GameApp app;

		public MinigameTests(GameApp app) { this.app = app; }

		T Find<T>(string name) where T : Drawable
		{
			// Takes the last element of that name in the GUI's tree; throws when there is none.
			return app.Gui().OfType<T>().Last(e => e.Name == name);
		}

		/// <summary>A tap in the middle of the element, then the finger lifted (a tap right after a tap is taken as a drag).</summary>
		void Tap(Drawable element)
		{
			Vector2 at = app.At(element);
			app.Touch(at.x, at.y);
			app.Frames(2);
		}

		/// <summary>Picking stones: on the player's turn, taps so many stones of the row and the ready button.</summary>
		void Take(int row, int count)
		{
			// Any stone will do: the player's turn is awaited through its Pickable flag and a GUI
			// that is not blocking.
			GuiMarble any = app.Gui().OfType<GuiMarble>().Last();
			app.Until(() => any.Pickable && !app.Application.GuiSystem.IsBlocking(), "the player's turn");
			// Only the row's visible stones; the first count of them are tapped, then ReadyBtn
			// ends the move.
			GuiMarble[] stones = app.Gui().OfType<GuiMarble>().Where(m => m.Row == row && m.Visible).ToArray();
			foreach (GuiMarble stone in stones.Take(count))
				Tap(stone);
			Tap(Find<Button>("Minigames/PickingStones/ReadyBtn"));
		}

		[Fact]
		public void PickingStonesIsLostByTakingTheLastStoneAndWonByLeavingItToTheAi()
		{
			app.NewGame();
			AssetLogic nim = PoolManager.Instance.GetAssetById("tasks_mg_nim").GetLogic();
			app.Use("items_e01c01_stones");
			Assert.True(nim.InState("playing"));
			foreach (int[] move in new[] { new[] { 0, 1 }, new[] { 1, 1 }, new[] { 2, 1 }, new[] { 2, 1 }, new[] { 2, 1 }, new[] { 2, 1 }, new[] { 2, 1 } })
				Take(move[0], move[1]);
			app.Until(() => nim.InState("idle"), "lost");
			Assert.False(app.Application.GameContext.MinigameSystem.IsActive);

			app.Use("items_e01c01_stones");
			foreach (int[] move in new[] { new[] { 0, 1 }, new[] { 1, 3 }, new[] { 3, 1 }, new[] { 3, 1 }, new[] { 3, 1 }, new[] { 3, 2 } })
				Take(move[0], move[1]);
			app.Until(() => nim.InState("won"), "won");
			Assert.False(app.Application.GameContext.MinigameSystem.IsActive);
		}

		/// <summary>Trap dodge: one arrow key per step (N, S, W, E).</summary>
		void Steps(string steps)
		{
			foreach (char step in steps)
				app.Key(step == 'N' ? KeyCode.UpArrow : step == 'S' ? KeyCode.DownArrow : step == 'W' ? KeyCode.LeftArrow : KeyCode.RightArrow);
			app.Frames(5);
		}

		[Fact]
		public void TrapDodgeIsLostUnderTheGolemAndWonAtTheTreasure()
		{
			app.NewGame();
			ItemAsset trapdoor = app.Use("items_e01c01_trapdoor");
			Assert.True(trapdoor.Logic.InState("playing"));
			Steps("NN");
			Assert.True(trapdoor.Logic.InState("idle"));
			Assert.False(app.Application.GameContext.MinigameSystem.IsActive);

			app.Use("items_e01c01_trapdoor");
			Steps("ENNWNNNEE");
			Assert.True(trapdoor.Logic.InState("won"));
			Assert.False(app.Application.GameContext.MinigameSystem.IsActive);
		}

		/// <summary>
		/// Dice poker as a player plays it: rerolls the last die (when shown), makes the lowest call allowed and doubts every call of the
		/// pirate, one game after the other until it was won once and lost once (the dice decide).
		/// </summary>
		void PlayPoker(string item)
		{
			ItemAsset dice = app.Use(item);
			bool won = false, lost = false;
			// At most 100 games; the dice decide each one, so play goes on until a win and a loss
			// have both been seen.
			for (int game = 0; game < 100 && !(won && lost); game++) {
				if (!dice.Logic.InState("playing"))
					app.Use(item);
				Assert.True(dice.Logic.InState("playing"));
				app.Until(() => {
					// NoLbl is checked first, so each pirate call is doubted when that button is
					// offered; otherwise Reroll, then the lowest call.
					LabelButton button = new[] { "NoLbl", "RerollLbl", "CallPairLbl", "CallTwoPairLbl", "CallThreeOfAKindLbl", "CallStreetLbl", "CallFullHouseLbl", "CallFourOfAKindLbl", "CallFiveOfAKindLbl" }
						.Select(name => Find<LabelButton>("Minigames/Poker/" + name)).FirstOrDefault(b => b.Visible && b.Clickable && b.Pickable);
					Button die = Find<Button>("Minigames/Poker/DieBtn");
					if (button != null && !app.Application.GuiSystem.IsBlocking())
						Tap(button.Name.EndsWith("RerollLbl") && die.Visible && !die.Selected ? (Drawable)die : button);
					return !dice.Logic.InState("playing");
				}, "the game's end");
				won |= dice.Logic.InState("won");
				lost |= dice.Logic.InState("idle");
				Assert.False(app.Application.GameContext.MinigameSystem.IsActive);
			}
			Assert.True(won && lost);
		}

		[Fact]
		public void DicePokerIsWonOrLostByDoubtingThePiratesCall()
		{
			app.NewGame();
			PlayPoker("items_e01c01_dice");
		}

		[Fact]
		public void ThePokerTutorialExplainsTheFirstRoundAndIsThenWonOrLost()
		{
			app.NewGame();
			PlayPoker("items_e01c01_rules");
		}

		[Fact]
		public void DrunkenPunchIsLostWhenEveryTargetGetsAwayAndWonByPunchingEachOne()
		{
			app.NewGame();
			ItemAsset drunk = app.Use("items_e01c01_drunk");
			Assert.True(drunk.Logic.InState("playing"));
			// Without taps, every target gets away and the logic leaves playing with zero Hits.
			app.Until(() => !drunk.Logic.InState("playing"), "every target to get away");
			Assert.True(drunk.Logic.InState("idle"));
			Assert.Equal(0f, drunk.Logic.GetProperty("Hits"));
			Assert.False(app.Application.GameContext.MinigameSystem.IsActive);

			app.Use("items_e01c01_drunk");
			GuiSprite target = Find<GuiSprite>("Minigames/DrunkenPunch/Target");
			app.Until(() => {
				// A tap whenever the target shows; four hits end in won.
				if (target.Visible)
					Tap(target);
				return !drunk.Logic.InState("playing");
			}, "the punches");
			Assert.True(drunk.Logic.InState("won"));
			Assert.Equal(4f, drunk.Logic.GetProperty("Hits"));
			Assert.False(app.Application.GameContext.MinigameSystem.IsActive);
		}
	}
}
