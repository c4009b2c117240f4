/*
 * Drives the running game app to check three things: achievements granted from script calls, the
 * credits sequence at an episode's end returning to the main menu with its achievements, and the
 * app rater's notification opening a market link. Each test first puts the shared app in a known
 * state (NewGame, or MainMenu then StartChapter). It then acts through the loaded chapter's
 * ExportedFunctions or by touching GUI elements, and waits with Until or Frames for the app to
 * react. Granted finds which achievements were announced by listening to Engine.Log for the length
 * of one action. Every test ends with the app at the main menu.
 */
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace Tests.App
{
	/// <summary>Achievements, the credits' sequence action and the app rater in a chapter.</summary>
	[Collection("App")]
	public class AchievementTests
	{
		/// <summary>
		/// The game app xUnit passes in for the App collection; its state carries over from one
		/// test to the next.
		/// </summary>
		readonly GameApp app;

		public AchievementTests(GameApp app) { this.app = app; }

		[Fact]
		public void AchievementCountedToItsTotalWithItsFlagsIsGrantedOnceAndOneWithoutConditionsAtOnce()
		{
			// A new game gives a loaded chapter whose ExportedFunctions the test can call.
			app.NewGame();
			List<string> granted = Granted(() => {
				var script = app.Application.ChapterLoader.LoadedChapter.ExportedFunctions;
				script.IncrementAchievement("showcase_steps");
				script.AddAchievementFlag("showcase_steps", "showcase");
				// After one increment with the flag added, the achievement must still be off,
				// because one step is short of its total.
				Assert.False(app.Application.Achievements.GetAchievementState("showcase_steps"));
				script.IncrementAchievement("showcase_steps");
				script.IncrementAchievement("showcase_steps");
			});
			// Three increments in all grant it, and the log must announce the grant exactly once;
			// a repeated announcement would add a second entry to the list.
			Assert.Equal(new[] { "showcase_steps" }, granted);
			Assert.True(app.Application.Achievements.GetAchievementState("showcase_steps"));

			// An achievement without conditions is granted by this one call, with no counting or
			// flags.
			app.Application.ChapterLoader.LoadedChapter.ExportedFunctions.GrantAchievement("showcase");
			Assert.True(app.Application.Achievements.GetAchievementState("showcase"));
			app.MainMenu();
		}

		[Fact]
		public void CreditsActionAtTheEpisodesEndRunsToItsEndAndGrantsItsAchievements()
		{
			app.MainMenu();
			app.Application.StartChapter("episode_01", "e01c02");
			// Until keeps the app running until the state is Ingame; the text names what was
			// waited for.
			app.Until(() => app.Application.ApplicationState == ApplicationState.Ingame, "the last chapter");
			// as the chapter's logic does when the minigame is won
			app.Application.ChapterLoader.LoadedChapter.ExportedFunctions.PlaySequence("tasks_mg_nim", "won");
			// The won sequence must lead to the credits and then back to the main menu on its own,
			// with no further input from the test.
			app.Until(() => app.Application.CreditsView.IsActive(), "the credits");
			app.Until(() => app.Application.ApplicationState == ApplicationState.MainMenu, "the main menu after the credits");
			// (granted once per run of the program: another test may have been first)
			Assert.True(app.Application.Achievements.GetAchievementState("complete_credits"));
			// Both achievements come from that one run to the end of the credits.
			Assert.True(app.Application.Achievements.GetAchievementState("complete_e01c02"));
		}

		[Fact]
		public void AppRaterAsksInItsSceneAndOpensTheMarketOnceTheGameIsLiked()
		{
			app.MainMenu();
			app.Application.StartChapter("episode_01", "e01c02");
			app.Until(() => app.Application.ApplicationState == ApplicationState.Ingame, "the second chapter");
			// the yard's library door used as the input manager uses the item under the cursor: its chart goes to the library
			app.Use("items_e01c02_librarydoor");
			// The question is awaited first and the end of the scene load second, so the touches
			// below happen with the library loaded.
			app.Until(() => app.Application.NotificationView.IsActive(), "the app rater's question");
			app.Until(() => !app.Application.SceneManager.IsLoading, "the library");

			MenuJobsTests.TouchGuiElement(app, "NotificationView/Option(AppRaterNotification_like)");
			// The 15 frames between the two touches give the notification time to offer the rate
			// option after like is chosen.
			app.Frames(15);
			MenuJobsTests.TouchGuiElement(app, "NotificationView/Option(AppRaterNotification_rate)");
			Assert.StartsWith("market://", Engine.OpenedUrl);
			Assert.False(app.Application.AppRater.Enabled);
			Assert.False(app.Application.NotificationView.IsActive());
			app.MainMenu();
		}

		/// <summary>
		/// Returns the names of the achievements announced in the log while play runs, in the order
		/// they were announced. The name is the text between the first two single quotes, so
		/// "[Achievement] *** Achievement 'showcase_steps' ..." gives showcase_steps.
		/// </summary>
		List<string> Granted(System.Action play)
		{
			List<string> granted = new List<string>();
			System.Action<string, string, LogType> log = (text, trace, type) => {
				if (text.StartsWith("[Achievement] *** Achievement '"))
					granted.Add(text.Split('\'')[1]);
			};
			Engine.Log += log;
			try {
				play();
			}
			finally {
				// Removing the handler in finally stops it from collecting during later tests,
				// even when play throws an assertion failure.
				Engine.Log -= log;
			}
			return granted;
		}
	}
}
