using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GUI = GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.View;
using GalsaNia.UnityPlugins.Game.View.Menu.Main;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace Tests.App
{
	/// <summary>
	/// The program as the host starts it: the start scene (the OBB plug-in stand-in, the start script, the camera),
	/// then the stand-in's player loop. One application per test run (the application is a static singleton); the user
	/// folder is a temporary one holding a link to the game's Data.
	/// </summary>
	public sealed class GameApp
	{
		/// <summary>
		/// Each frame advances 1/30 s of game time, so Frames(30) is one second and Frames(35) is
		/// slightly more.
		/// </summary>
		public const float FrameTime = 1f / 30f;
		public readonly string UserPath;

		public GameApp()
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the test binaries until it reaches the folder holding Game.csproj. The
			// trailing slash is trimmed so that each step drops one directory.
			while (!File.Exists(Path.Combine(root, "Game.csproj")))
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			// The process id keeps runs that happen at the same time out of each other's user
			// folder.
			UserPath = Path.Combine(Path.GetTempPath(), "bout2-tests-" + Process.GetCurrentProcess().Id);
			Directory.CreateDirectory(UserPath);
			string data = Path.Combine(UserPath, "Data");
			// The symbolic link is made only once per folder, and ln must exist on the host.
			if (!Directory.Exists(data))
				Process.Start("ln", "-s \"" + Path.Combine(root, "Data") + "\" \"" + data + "\"").WaitForExit();
			Engine.PersistentDataPath = UserPath;
			PoolManager.Instance.Unload(); // the process-wide pools may hold what a core test left

			UnityEngine.Application.LoadLevel("start");
			// Application is null until the start scene's script has created it.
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
				// The condition is checked before every frame, so a condition that already holds
				// runs no frame. The timeout is measured in wall time, not frames.
				Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out waiting for " + what);
				Engine.Frame(FrameTime);
			}
		}

		public void Touch(float x, float y) { InputFeed.Touch(x, y); Frames(2); }

		public void Key(KeyCode key) { InputFeed.KeyDown(key); Frames(2); }

		/// <summary>A finger put down, moved in steps to the other point and lifted there.</summary>
		public void Drag(Vector2 from, Vector2 to)
		{
			InputFeed.TouchDown(from.x, from.y);
			Frames(2);
			// Ten equal steps. From (0, 0) to (100, 50), step 3 touches (30, 15) and step 10
			// touches the end point.
			for (int step = 1; step <= 10; step++) {
				InputFeed.TouchMove(from.x + (to.x - from.x) * step / 10, from.y + (to.y - from.y) * step / 10);
				Frames(2);
			}
			InputFeed.TouchUp();
			Frames(2);
		}

		/// <summary>
		/// Brings the app to the main menu from any state as a user would: touches through splash, start screen and
		/// credits, Escape in a chapter and the in-game menu's MainMenu entry; a sub page of the book is left by its Back.
		/// </summary>
		public void MainMenu()
		{
			// At most 20 steps. Each step must change the state or the book's page within 30
			// seconds, or the wait fails.
			for (int step = 0; step < 20; step++) {
				ApplicationState state = Application.ApplicationState;
				AbstractBookView view = Application.BookView.CurrentView;
				if (state == ApplicationState.MainMenu)
					break;
				if (state == ApplicationState.Splash || state == ApplicationState.Start || state == ApplicationState.Credits) {
					Frames(10);
					Touch(640, 360);
				}
				else if (state == ApplicationState.Ingame)
					Key(KeyCode.Escape);
				else if (state == ApplicationState.IngameMenu && Application.BookView.CurrentView != null)
					Click(Application.BookView.CurrentView, Application.BookView.CurrentView is IngameMenuView ? "MainMenu" : "Back");
				else
					Frames(10);
				// A changed page counts as progress too, because Back inside the in-game menu
				// leaves the state as it is.
				Until(() => Application.ApplicationState != state || Application.BookView.CurrentView != view, state + " to end", 30);
			}
			Until(() => Application.ApplicationState == ApplicationState.MainMenu, "the main menu");
			Until(() => Application.BookView.CurrentView != null, "the main menu's page");
			// A sub page of the main menu, such as settings, is left by its Back.
			if (!(Application.BookView.CurrentView is MainMenuView))
				Click(Application.BookView.CurrentView, "Back");
			Until(() => Application.BookView.CurrentView is MainMenuView, "the main menu's first page");
			Settled();
		}

		/// <summary>From the main menu: NewGame, then the episode on the new-game page, until Ingame in its first scene.</summary>
		public void NewGame(string episode = "episode_01")
		{
			MainMenu();
			Click(Application.BookView.CurrentView, "NewGame");
			Until(() => Application.BookView.CurrentView is NewGameView, "the new-game page");
			Click(Application.BookView.CurrentView, episode);
			// 120 seconds, because the first scene's load can be slow.
			Until(() => Application.ApplicationState == ApplicationState.Ingame, "Ingame", 120);
			Settled();
		}

		/// <summary>
		/// Waits for the busy indicator of an autosave (a chapter's start, an episode's end) to be gone: it shows for
		/// three seconds, and its fade out takes the GUI's touches, also on the main menu's book.
		/// </summary>
		void Settled()
		{
			Until(() => !Gui().Any(d => d.Name == "BusyView/Scroll" && d.Visible) && !Application.GuiSystem.IsBlocking(), "the busy indicator gone");
		}

		/// <summary>Starts a chapter of the episode from the main menu as a loaded game does, until Ingame in it.</summary>
		public void StartChapter(string chapter, string episode = "episode_01")
		{
			MainMenu();
			// First throws if the episode has no chapter of that name.
			ChapterInfo info = Application.ChapterLoader.GetEpisodeInfo(episode).Chapters.First(c => c.ChapterName == chapter);
			Application.StartChapter(episode, chapter, null, info.StartScene);
			Until(() => Application.ApplicationState == ApplicationState.Ingame, "Ingame in " + chapter, 120);
			Settled();
		}

		/// <summary>Uses a scene's item as the input manager uses the item under the cursor.</summary>
		public ItemAsset Use(string item)
		{
			ItemAsset asset = PoolManager.Instance.GetPool<ItemPool>().GetTypedAssetById(item);
			// The item is set under the cursor first, because UseCurrentItem uses that item.
			Application.GameControl.SetMouseOverItem(asset);
			Application.GameControl.UseCurrentItem();
			Frames(5);
			return asset;
		}

		/// <summary>The drawables of the GUI's screen (the in-game views), shown or not.</summary>
		public IEnumerable<Drawable> Gui()
		{
			return Elements(Application.GuiSystem.Screen).OfType<Drawable>();
		}

		/// <summary>The element and all below it.</summary>
		internal static IEnumerable<AbstractGuiElement> Elements(AbstractGuiElement element)
		{
			// Depth first: each element comes before its children.
			return new[] { element }.Concat(element.Children.SelectMany(Elements));
		}

		/// <summary>The dialog's shown topic options, top first.</summary>
		public Drawable[] DialogOptions()
		{
			// The options are sorted by ScreenRect.y ascending.
			return Gui().Where(d => d.Name == "DialogView/Option" && d.Visible).OrderBy(d => d.ScreenRect.y).ToArray();
		}

		/// <summary>Taps the middle of a GUI element at the screen coordinates a user would touch.</summary>
		public void Tap(Drawable element)
		{
			Until(() => !Application.GuiSystem.IsBlocking(), "the GUI's effects"); // taps wait for running effects
			Vector2 at = At(element);
			Touch(at.x, at.y);
		}

		/// <summary>The screen point of a GUI element's middle.</summary>
		public Vector2 At(Drawable element)
		{
			return Application.GuiSystem.Screen.ScreenToTarget(element.ScreenRect.center);
		}

		/// <summary>
		/// Touches the book page's entry of that name where the screen shows it. The book picks a touch by a ray from its
		/// camera onto its pages' quad and the hit's place on the page; that mapping is probed at two screen points and
		/// inverted for the middle of the entry.
		/// </summary>
		public void Click(AbstractBookView view, string entry)
		{
			Frames(35); // the book's page animations take a second
			// a touch is taken by the GUI while its effects run, and the book picks nothing while it animates
			Until(() => !Application.GuiSystem.IsBlocking() && !Application.BookView.IsBlocking(), "the GUI's effects and the book's animations");
			// The first button whose name ends in "/" plus the entry, looked for on both pages.
			LabelButton button = view.PageLeft.Children.Concat(view.PageRight.Children).OfType<LabelButton>()
				.First(b => b.Name.EndsWith("/" + entry));
			Assert.True(button.IsClickable(), entry + " is not clickable");
			// The button's grandparent is the screen of the page it lies on.
			GUI.Screen page = (GUI.Screen)button.Parent.Parent;
			// Two touch points are probed, 800 apart in x and 400 apart in y, and the mapping is
			// taken as linear on each axis. If a.x is 100, b.x is 500 and c.x is 300, the touch
			// goes to x = 200 + 200 * 800 / 400 = 600.
			Vector2 a = PagePoint(page, new Vector2(200, 200)), b = PagePoint(page, new Vector2(1000, 600)), c = button.ScreenRect.center;
			Touch(200 + (c.x - a.x) * 800 / (b.x - a.x), 200 + (c.y - a.y) * 400 / (b.y - a.y));
		}

		/// <summary>Where a touch at the screen point lies on the book's page, as BookMenuView picks it.</summary>
		Vector2 PagePoint(GUI.Screen page, Vector2 at)
		{
			// In the in-game menu the book is seen by the camera under IngameView, not by the
			// current camera.
			Camera camera = Application.ApplicationState == ApplicationState.IngameMenu
				? UnityEngine.Object.FindObjectsOfType<Camera>().First(c => c.transform.parent != null && c.transform.parent.name == "IngameView")
				: Application.CameraManager.CurrentCamera.Camera;
			RaycastHit hit;
			// The ray goes only 10 units and hits only the Gui layer. A miss fails the test.
			Assert.True(Physics.Raycast(camera.ScreenPointToRay(at), out hit, 10, 1 << LayerMask.NameToLayer("Gui")), "the book at " + at);
			return page.UVToScreen(hit.textureCoord);
		}
	}

	/// <summary>
	/// One GameApp serves every class in the App collection, and xUnit runs a collection's tests
	/// one at a time.
	/// </summary>
	[CollectionDefinition("App")]
	public class AppCollection : ICollectionFixture<GameApp> { }
}
