/*
 * Drives the settings, credits and notifications through the shared GameApp. Book pages are
 * touched with Click, with the book's own pick or at fixed book coordinates, and the in-game menu
 * is reached with Escape. Notifications are added directly and answered by tapping an option or
 * with Escape. A changed setting is checked in Config, in the music source and in the saved file,
 * and is read back by a new Config. Each test starts in the main menu or in a new game.
 */
using System;
using System.IO;
using System.Linq;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.Notification;
using GalsaNia.UnityPlugins.Game.View;
using GalsaNia.UnityPlugins.Game.View.Menu.Common;
using GalsaNia.UnityPlugins.Game.View.Menu.Main;
using UnityEngine;
using Xunit;

namespace Tests.App
{
	/// <summary>Settings, credits and notifications from the main and in-game menus.</summary>
	[Collection("App")]
	public class MenuJobsTests
	{
		readonly GameApp app;

		public MenuJobsTests(GameApp app) { this.app = app; }

		[Fact]
		public void SettingChangedAndAppliedIsSavedAndReadBackAfterARestart()
		{
			app.MainMenu();
			app.Click(app.Application.BookView.CurrentView, "Settings");
			app.Until(() => app.Application.BookView.CurrentView is SettingsMenuView, "the settings page");
			Config config = app.Application.Config;
			float music = config.Data.MusicVolume;

			// The book's own pick and click on the music volume entry; the test asserts only that
			// the value changes.
			Pick(app.Application.BookView.CurrentView.PageLeft, "MusicVolume");
			app.Click(app.Application.BookView.CurrentView, "Apply");
			app.Until(() => app.Application.BookView.CurrentView is MainMenuView, "the main menu after Apply");
			float changed = config.Data.MusicVolume;
			Assert.NotEqual(music, changed);
			app.Frames(15);
			// After the frames, the audio source named music_source plays at the sound manager's
			// music volume, to three decimal places.
			Assert.Equal(app.Application.SoundManager.GetMusicVolume(), GameObject.Find("music_source").GetComponent<AudioSource>().volume, 3);
			// The saved file holds the new value as the float's default ToString writes it.
			Assert.Contains("<music>" + changed + "</music>", File.ReadAllText(Path.Combine(app.UserPath, "config.xml")));

			// A second Config of the same runtime type, built with the application and
			// initialised, reads the file back as a restart would.
			Config restarted = (Config)Activator.CreateInstance(config.GetType(), app.Application);
			restarted.Init();
			Assert.Equal(changed, restarted.Data.MusicVolume);
		}

		[Fact]
		public void CreditsFromTheMainMenuScrollToTheirEndAndReturn()
		{
			app.MainMenu();
			app.Click(app.Application.BookView.CurrentView, "Credits");
			app.Until(() => app.Application.ApplicationState == ApplicationState.Credits, "the credits");
			// The last name's label must appear before the credits end on their own; Find returns
			// null until then.
			app.Until(() => Find("Credits/The Bout2 team") != null, "the credits' last name");
			app.Until(() => app.Application.ApplicationState == ApplicationState.MainMenu, "the credits' end");
		}

		[Fact]
		public void SettingsFromTheInGameMenuAreTouchedOnTheBookAndGoBackToIt()
		{
			app.NewGame();
			float music = app.Application.Config.Data.MusicVolume;
			app.Key(KeyCode.Escape);
			app.Until(() => app.Application.BookView.CurrentView is IngameMenuView, "the in-game menu");
			TouchBook(810, 245); // Settings on the right page
			Assert.IsType<SettingsMenuView>(app.Application.BookView.CurrentView);
			TouchBook(400, 211); // the music volume on the left page
			TouchBook(780, 174); // Apply
			// IsAssignableFrom accepts any IngameMenuView subtype as the book's view after Apply.
			Assert.IsAssignableFrom<IngameMenuView>(app.Application.BookView.CurrentView);
			Assert.NotEqual(music, app.Application.Config.Data.MusicVolume);

			music = app.Application.Config.Data.MusicVolume;
			TouchBook(810, 245);
			TouchBook(400, 211);
			TouchBook(130, 624); // Back on the left page
			Assert.IsAssignableFrom<IngameMenuView>(app.Application.BookView.CurrentView);
			// Back leaves the volume as it was before the second change.
			Assert.Equal(music, app.Application.Config.Data.MusicVolume);
			app.MainMenu();
		}

		[Fact]
		public void CreditsCancelOnATouch()
		{
			app.MainMenu();
			app.Click(app.Application.BookView.CurrentView, "Credits");
			app.Until(() => app.Application.CreditsView.IsActive(), "the credits");
			app.Touch(640, 360);
			app.Until(() => app.Application.ApplicationState == ApplicationState.MainMenu, "the main menu");
			Assert.False(app.Application.CreditsView.IsActive());
		}

		[Fact]
		public void NotificationOptionTouchedCallsItsCallback()
		{
			app.MainMenu();
			string chosen = null;
			INotificationData notification = null;
			// Each callback removes this notification; the captured variable is set before any
			// option can be touched.
			notification = NotificationFactory.Create("notification_test", "notification_ok", "notification_cancel",
				delegate { chosen = "ok"; app.Application.Notifications.RemoveNotification(notification); },
				delegate { chosen = "cancel"; app.Application.Notifications.RemoveNotification(notification); });
			app.Application.Notifications.AddNotification(notification);
			app.Frames(15);

			TouchGuiElement(app, "NotificationView/Option(notification_ok)");
			// TouchGuiElement taps and then runs frames, so the callback has run by the time of
			// the assertion.
			Assert.Equal("ok", chosen);
			Assert.False(app.Application.NotificationView.IsActive());
		}

		[Fact]
		public void NotificationsQueueByPriorityAndBackCancels()
		{
			app.MainMenu();
			string closed = "";
			INotificationData info = null, warning = null;
			info = NotificationFactory.Create("notification_info", "notification_ok", "notification_cancel", null,
				delegate { closed += "info "; app.Application.Notifications.RemoveNotification(info); });
			warning = NotificationFactory.Create("notification_warning", "notification_ok", "notification_cancel", null,
				delegate { closed += "warning "; app.Application.Notifications.RemoveNotification(warning); },
				NotificationFactory.BaseNotificatonData.Priority.Warning);
			app.Application.Notifications.AddNotification(info);
			app.Application.Notifications.AddNotification(warning);
			app.Frames(15);
			// The warning, added second, is shown first because of its priority.
			Assert.Equal("notification_warning", Message());

			app.Key(KeyCode.Escape);
			app.Frames(15);
			Assert.Equal("notification_info", Message());
			app.Key(KeyCode.Escape);
			app.Frames(15);
			// Each Escape calls the shown notification's cancel callback, so closed records the
			// order in which they close.
			Assert.Equal("warning info ", closed);
			Assert.False(app.Application.NotificationView.IsActive());
		}

		/// <summary>The book's own path for a touched page element: picked, then clicked.</summary>
		void Pick(AbstractGuiElement page, string name)
		{
			// Waits for the page animations before the pick; Clicked must then report the click.
			app.Frames(35);
			app.Application.BookView.PickDrawable(page.Children.OfType<Drawable>().First(e => e.Name.EndsWith("/" + name)));
			Assert.True(app.Application.BookView.Clicked());
		}

		/// <summary>A touch on the book at screen coordinates, once its pages have turned.</summary>
		void TouchBook(float x, float y)
		{
			app.Frames(35);
			app.Touch(x, y);
			app.Frames(2);
		}

		string Message()
		{
			// Throws a NullReferenceException when no message label is in the GUI.
			return Find("NotificationView/Message").LocaKey;
		}

		/// <summary>A touch on the screen where the GUI element of that name lies.</summary>
		internal static void TouchGuiElement(GameApp app, string name)
		{
			// First throws when no element has the name; DebugViewTests uses this too.
			app.Tap(app.Gui().First(d => d.Name == name));
			app.Frames(2);
		}

		Label Find(string name)
		{
			// Returns null when no label has the name, which the credits test waits on.
			return app.Gui().OfType<Label>().FirstOrDefault(l => l.Name == name);
		}
	}
}
