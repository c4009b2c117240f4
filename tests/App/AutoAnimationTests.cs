/*
 * Builds a small auto-animation config in code and checks two of its rules: how a chain of
 * transitions is found between visual states, and which idle or special GetRandomAnimation may
 * pick. Config links stand to sit and sit to lie, lets sit return to stand, and gives lie no way
 * out. The second test changes the timing of the wave special, so it works on a fresh config. It
 * reads the outcome only through repeated random draws.
 */
using System.Linq;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems;
using UnityEngine;
using Xunit;

namespace Tests.App
{
	/// <summary>How an auto-animated object chooses its next visual state and its next idle.</summary>
	public class AutoAnimationTests
	{
		/// <summary>
		/// Both breathe and wave play at random with playChance 1, so either can be drawn unless a
		/// rule holds it back: breathe is abortable, and wave waits 5 after it has played.
		/// </summary>
		static AutoAnimationConfig Config()
		{
			AutoAnimationConfig config = (AutoAnimationConfig)ScriptableObject.CreateInstance(typeof(AutoAnimationConfig));
			config.states.Add(new AutoAnimationState { name = "stand" });
			config.states.Add(new AutoAnimationState { name = "sit" });
			config.states.Add(new AutoAnimationState { name = "lie" });
			config.states[0].transitions.Add(new AutoAnimationTransitionItem { name = "sitdown", targetState = "sit" });
			config.states[1].transitions.Add(new AutoAnimationTransitionItem { name = "liedown", targetState = "lie" });
			config.states[1].transitions.Add(new AutoAnimationTransitionItem { name = "standup", targetState = "stand" });
			config.states[0].idles.Add(new AutoAnimationIdleItem { name = "breathe", randomPlay = true, playChance = 1, abortable = true });
			config.states[0].specials.Add(new AutoAnimationItem { name = "wave", randomPlay = true, playChance = 1, waitTime = 5 });
			return config;
		}

		[Fact]
		public void AStateIsReachedThroughTheShortestChainOfTransitions()
		{
			// The search runs on a Copy, so these checks pass only if the copy keeps the states
			// and their transitions.
			AutoAnimationConfig config = Config().Copy();
			// stand has no direct transition to lie, so the chain goes through sit: sitdown, then
			// liedown.
			Assert.Equal(new[] { "sitdown", "liedown" }, config.FindTransition("stand", "lie").Select(item => item.name));
			Assert.Equal(new[] { "standup" }, config.FindTransition("sit", "stand").Select(item => item.name));
			// lie has no transitions, so no chain back exists and the result is null rather than
			// an empty list.
			Assert.Null(config.FindTransition("lie", "stand"));
			// liedown is listed among sit's transitions, so sit is the state named.
			Assert.Equal("sit", config.GetStateNameContainingAnimation("liedown"));
		}

		[Fact]
		public void AnIdleIsChosenAmongTheRandomAnimationsThatMayPlayNow()
		{
			AutoAnimationState stand = Config().GetState("stand");
			Assert.True(stand.HasRandomAnimation(false));
			// while an animation is pending, only abortable ones may start
			for (int i = 0; i < 10; i++)
				Assert.Equal("breathe", stand.GetRandomAnimation(true).name);
			// a special played waits its time before it is chosen again
			stand.GetAnimation("wave").Done();
			// Ten draws that give only breathe show that wave is held back after Done.
			for (int i = 0; i < 10; i++)
				Assert.Equal("breathe", stand.GetRandomAnimation(false).name);
			stand.GetAnimation("wave").UpdateTime(5.1f);
			// Once more than wave's wait of 5 has passed, fifty draws must give wave at least
			// once.
			Assert.Contains("wave", Enumerable.Range(0, 50).Select(i => stand.GetRandomAnimation(false).name));
		}
	}
}
