using System;
using System.Diagnostics;
using System.IO;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents.Android;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace Tests.App
{
	/// <summary>
	/// The program as the host starts it: the start scene's object with the OBB plug-in stand-in and the start script,
	/// then the stand-in's player loop. One application per test run (the application is a static singleton); the user
	/// folder is a temporary one holding a link to the game's Data.
	/// </summary>
	public sealed class GameApp
	{
		public const float FrameTime = 1f / 30f;
		public readonly string UserPath;

		public GameApp()
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "Game.csproj")))
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			UserPath = Path.Combine(Path.GetTempPath(), "bout2-tests-" + Process.GetCurrentProcess().Id);
			Directory.CreateDirectory(UserPath);
			string data = Path.Combine(UserPath, "Data");
			if (!Directory.Exists(data))
				Process.Start("ln", "-s \"" + Path.Combine(root, "Data") + "\" \"" + data + "\"").WaitForExit();
			Engine.PersistentDataPath = UserPath;

			GameObject start = new GameObject("start");
			start.AddComponent<AndroidOBBInterface>();
			start.AddComponent<StartScript>();
			Until(() => Application != null && Application.ApplicationState == ApplicationState.Splash, "splash");
		}

		public AbstractGameApplication Application { get { return AbstractGameApplication.Instance; } }

		public void Frames(int count)
		{
			for (int i = 0; i < count; i++)
				Engine.Frame(FrameTime);
		}

		/// <summary>Runs frames until the condition holds (some loads wait on the wall clock, so real time counts).</summary>
		public void Until(Func<bool> condition, string what, double seconds = 60)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition()) {
				Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out waiting for " + what);
				Engine.Frame(FrameTime);
			}
		}

		public void Touch(float x, float y) { InputFeed.Touch(x, y); Frames(2); }

		public void Key(KeyCode key) { InputFeed.KeyDown(key); Frames(2); }
	}

	[CollectionDefinition("App")]
	public class AppCollection : ICollectionFixture<GameApp> { }
}
