using System.IO;
using System.Linq;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.DebugView;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace Tests.App
{
	/// <summary>The debug modes' own code. At the Android application's debug level (None) the overlay holds only its
	/// Versions mode and F12 does nothing, so a test makes the mode the overlay adds at QA level and gives it the keys
	/// its options read (the arrow keys and Return choose an option).</summary>
	[Collection("App")]
	public class DebugViewTests
	{
		readonly GameApp app;

		public DebugViewTests(GameApp app) { this.app = app; }

		/// <summary>
		/// Each number is how many Down presses come before Return. For example, 2, 3 gives Down,
		/// Down, Return, then Down, Down, Down, Return.
		/// </summary>
		void Choose(DebugMode mode, params int[] options)
		{
			foreach (int option in options) {
				for (int i = 0; i < option; i++) Press(mode, KeyCode.DownArrow);
				Press(mode, KeyCode.Return);
			}
		}

		void Press(DebugMode mode, KeyCode key)
		{
			InputFeed.KeyDown(key);
			// The mode is updated directly, because at the None level the overlay does not hold it
			// and does not feed it keys.
			mode.Update();
			app.Frames(2);
		}

		[Fact]
		public void TheChapterModeStartsTheChosenChapter()
		{
			app.NewGame();
			Choose(new ChapterDebugMode(app.Application.DebugView), 2, 3);	// episode_01, e01c02 (below Development: at its start scene)
			app.Until(() => app.Application.ApplicationState == ApplicationState.Ingame && app.Application.GetCurrentChapterName() == "e01c02", "chapter e01c02");
		}

		[Fact]
		public void CtrlAltSWritesASnapshot()
		{
			app.NewGame();
			// Control and Alt go down before S, so all three are pressed within the frames that
			// app.Key runs.
			InputFeed.KeyDown(KeyCode.LeftControl);
			InputFeed.KeyDown(KeyCode.LeftAlt);
			app.Key(KeyCode.S);
			// The directory last by name is read as the newest snapshot.
			string snapshot = Directory.GetDirectories(Path.Combine(app.UserPath, "snapshots")).OrderBy(d => d).Last();
			Assert.Contains("episode_01:", File.ReadAllText(Path.Combine(snapshot, "version.log")));
		}

		[Fact]
		public void ABenchmarkRunWritesItsReport()
		{
			// Kept so that the finally block can restore it after the benchmark's run.
			bool rated = app.Application.AppRater.Done;
			Press(new BenchmarkMode(app.Application.DebugView), KeyCode.Return);	// Run Benchmark
			try {
				// the app rater asks in the library scene; its question pauses the game, and the benchmark's clock, until answered
				app.Until(() => Engine.QuitRequested || app.Application.NotificationView.IsActive(), "the benchmark", 300);
				if (!Engine.QuitRequested) {
					// Dislike, then no feedback: the pair of answers that ends the question
					// without opening a market link.
					MenuJobsTests.TouchGuiElement(app, "NotificationView/Option(AppRaterNotification_dontLike)");
					app.Frames(15);
					MenuJobsTests.TouchGuiElement(app, "NotificationView/Option(AppRaterNotification_noFeedback)");
				}
				// The benchmark is finished only once it has asked to quit.
				app.Until(() => Engine.QuitRequested, "the benchmark", 300);
			} finally {
				// the benchmark ends by quitting the application; the other tests go on with it as it was
				Engine.QuitRequested = false;
				app.Application.SceneManager.SendLogicEnter = true;
				app.Application.SceneManager.ClearScenesBeforeChange = false;
				app.Application.SceneManager.ShowBusyViewOnLoad = false;
				app.Application.AppRater.Done = rated;
			}
			string report = Path.Combine(app.UserPath, "test");
			Assert.Contains("href=\"episode_01.html#e01c02\"", File.ReadAllText(Path.Combine(report, "index.html")));
			string episode = File.ReadAllText(Path.Combine(report, "episode_01.html"));
			foreach (string data in new[] { "<a name=\"e01c01\">", "<a name=\"scenes_e01c01_hall\">", "Loading Time:", "mono used:", "Fps" })
				Assert.Contains(data, episode);
			app.MainMenu();
		}
	}
}
