/*
 * Checks the minigames' rules directly on their logic objects, without the application: poker
 * hands from fixed dice, picking stones moves and AI answers, and trap dodge steps with the events
 * they raise.
 */
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.Minigames.PickingStones;
using GalsaNia.UnityPlugins.Game.Minigames.Poker;
using GalsaNia.UnityPlugins.Game.Minigames.TrapDodge;
using Xunit;

namespace Tests.App
{
	/// <summary>The rules the minigames rest on: a poker hand's rank, a move of picking stones, a step of trap dodge.</summary>
	public class MinigameRuleTests
	{
		/// <summary>
		/// Each row gives every rank flag the hand holds, cast to int; 6,4,1,3,5 holds a pair and a
		/// street, and five sixes hold every rank listed.
		/// </summary>
		[Theory]
		[InlineData(new[] { 2, 4, 1, 3, 5 }, (int)(PokerRollResult.Street))]
		[InlineData(new[] { 2, 4, 1, 2, 5 }, (int)(PokerRollResult.Pair))]
		[InlineData(new[] { 2, 4, 4, 2, 5 }, (int)(PokerRollResult.Pair | PokerRollResult.TwoPair))]
		[InlineData(new[] { 1, 1, 1, 2, 2 }, (int)(PokerRollResult.Pair | PokerRollResult.ThreeOfAKind | PokerRollResult.FullHouse))]
		[InlineData(new[] { 3, 6, 3, 6, 3 }, (int)(PokerRollResult.ThreeOfAKind | PokerRollResult.FourOfAKind | PokerRollResult.FiveOfAKind))]
		[InlineData(new[] { 6, 4, 1, 3, 5 }, (int)(PokerRollResult.Pair | PokerRollResult.Street))]
		[InlineData(new[] { 6, 6, 6, 6, 6 }, (int)(PokerRollResult.Pair | PokerRollResult.TwoPair | PokerRollResult.ThreeOfAKind | PokerRollResult.Street | PokerRollResult.FullHouse | PokerRollResult.FourOfAKind | PokerRollResult.FiveOfAKind))]
		public void APokerHandRanksByItsSameDiceAndRunsWithTheSixAsJoker(int[] dice, int rank)
		{
			PokerRoll roll = new PokerRoll();
			roll.FakeRoll(dice);
			Assert.Equal((PokerRollResult)rank, roll.GetResult());
		}

		[Fact]
		public void APickingStonesMoveTakesFromOneRowAndTheAiAnswersToAZeroNimSumOrLeavesTheLastStone()
		{
			NimGame nim = new NimGame();
			nim.NewGame(4);
			Assert.Equal(new[] { 1, 3, 5, 7 }, nim._rows);
			// The rows start at 1, 3, 5 and 7, so taking 8 from row 3 fails.
			Assert.False(nim.Take(3, 8));
			Assert.True(nim.Take(3, 1));
			// After a turn has taken from row 3, another row is refused.
			Assert.False(nim.Take(2, 1));
			Assert.True(nim.Take(3, 1));
			Assert.True(nim.EndTurn());
			nim.PlayAiTurn();
			// After the player's two stones the rows are 1, 3, 5, 5, with nim sum 2; the AI takes
			// 2 from the row of 3, leaving nim sum 0.
			Assert.Equal(new[] { 1, 1, 5, 5 }, nim._rows);
			Assert.Equal(2, nim.TurnCount);

			nim._rows = new List<int> { 0, 0, 1, 3 };
			nim.PlayAiTurn();
			// A zero nim sum here would leave 0, 0, 1, 1; instead the AI empties the last row and
			// leaves the single stone.
			Assert.Equal(new[] { 0, 0, 1, 0 }, nim._rows);
			Assert.False(nim.IsEmpty());
		}

		[Fact]
		public void ATrapDodgeStepPushesABoulderIntoAPitAndMovesTheGolemTowardTheAvatar()
		{
			RoomState room = RoomState.FromString("5 2\n0 0\n0 8 0 4 0\n0 0 0 0 C");
			TrapDodgeLogic logic = new TrapDodgeLogic();
			List<string> moves = new List<string>();
			logic.BoulderMoveEvent += (s, e) => moves.Add("boulder " + e.From + " > " + e.To + " " + e.Type);
			logic.GolemMoveEvent += (s, e) => moves.Add("golem " + e.From + " > " + e.To + " " + e.Type);

			room = logic.Act(room, TrapDodgeLogic.Action.MoveEast);
			// One step east raises both events, the boulder's move into the pit first.
			Assert.Equal(new[] { "boulder 1 0 > 3 0 FilledPit", "golem 4 1 > 3 1 Golem" }, moves);
			Assert.Equal(new Position(1, 0), room.AvatarPosition);
			Assert.Empty(room.BoulderPositions);
			Assert.Equal(TrapDodgeLogic.State.Default, logic.EvalState(room));

			room = logic.Act(room, TrapDodgeLogic.Action.MoveEast);
			Assert.Equal(new[] { new Position(2, 1) }, room.GolemPositions);
			room = logic.Act(room, TrapDodgeLogic.Action.MoveSouth);
			Assert.Equal(TrapDodgeLogic.State.PlayerLost, logic.EvalState(room));
		}
	}
}
