using System.IO;
using System.Linq;
using GalsaNia.UnityPlugins.Game;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace Tests.App
{
	/// <summary>The debug overlay the Android application creates, driven by its keys: F12 opens it, PageUp/PageDown
	/// change the mode, the arrow keys and Return choose a mode's option.</summary>
	[Collection("App")]
	public class DebugViewTests
	{
		readonly GameApp app;

		public DebugViewTests(GameApp app) { this.app = app; }

		void InMode(int mode)
		{
			if (!app.Application.DebugView.Enabled) app.Key(KeyCode.F12);
			for (int i = 0; i < mode; i++) app.Key(KeyCode.PageUp);
		}

		void Close(int mode)
		{
			for (int i = 0; i < mode; i++) app.Key(KeyCode.PageDown);
			app.Key(KeyCode.F12);
		}

		void Choose(int option)
		{
			for (int i = 0; i < option; i++) app.Key(KeyCode.DownArrow);
			app.Key(KeyCode.Return);
		}

		[Fact]
		public void TheChapterModeStartsTheChosenChapter()
		{
			app.NewGame();
			InMode(1);
			try {
				Choose(2);	// episode_01
				Choose(3);	// e01c02
				Choose(2);	// its start scene
				app.Until(() => app.Application.ApplicationState == ApplicationState.Ingame && app.Application.GetCurrentChapterName() == "e01c02", "chapter e01c02");
			} finally {
				Close(1);
			}
		}

		[Fact]
		public void TheSnapshotKeyWritesASnapshotOnceItsTextFieldIsConfirmed()
		{
			app.NewGame();
			app.Key(KeyCode.F11);
			app.Until(() => app.Application.Paused, "the snapshot's text field");
			app.Key(KeyCode.Return);
			app.Until(() => !app.Application.Paused, "the snapshot");
			string snapshot = Directory.GetDirectories(Path.Combine(app.UserPath, "snapshots")).OrderBy(d => d).Last();
			Assert.Contains("<chapter>e01c01</chapter>", File.ReadAllText(Path.Combine(snapshot, "snapshot.xml")));
		}

		[Fact]
		public void ABenchmarkRunWritesItsReport()
		{
			bool rated = app.Application.AppRater.Done;
			InMode(2);
			Choose(0);	// Run Benchmark
			Close(2);
			try {
				// the app rater asks in the library scene; its question pauses the game, and the benchmark's clock, until answered
				app.Until(() => Engine.QuitRequested || app.Application.NotificationView.IsActive(), "the benchmark", 300);
				if (!Engine.QuitRequested) {
					MenuJobsTests.TouchGuiElement(app, "NotificationView/Option(AppRaterNotification_dontLike)");
					app.Frames(15);
					MenuJobsTests.TouchGuiElement(app, "NotificationView/Option(AppRaterNotification_noFeedback)");
				}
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
