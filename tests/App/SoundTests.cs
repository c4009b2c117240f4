using GalsaNia.UnityPlugins.Game;
using UnityEngine;
using Xunit;

namespace Tests.App
{
	/// <summary>Music, speech and video as the program joins them (issue 9).</summary>
	[Collection("App")]
	public class SoundTests
	{
		readonly GameApp app;

		public SoundTests(GameApp app) { this.app = app; }

		AudioSource Music { get { return app.Application.GeneratedGameObject.transform.Find("music_source").GetComponent<AudioSource>(); } }

		void MainMenu()
		{
			if (app.Application.ApplicationState == ApplicationState.Splash) {
				app.Touch(640, 360);
				app.Until(() => app.Application.ApplicationState != ApplicationState.Splash, "the start screen");
			}
			if (app.Application.ApplicationState == ApplicationState.Start) {
				app.Frames(10);
				app.Touch(640, 360);
				app.Until(() => app.Application.ApplicationState == ApplicationState.MainMenu, "the main menu");
			}
		}

		[Fact]
		public void MusicFollowsTheApplicationState()
		{
			MainMenu();
			app.Frames(60);
			Assert.True(Music.isPlaying);
			Assert.Equal("main_theme", Music.clip.name);
		}

		[Fact]
		public void TheMusicVolumeSettingReachesTheMusic()
		{
			MainMenu();
			app.Frames(60);
			float old = app.Application.Config.Data.MusicVolume;
			try {
				app.Application.Config.Data.MusicVolume = 0.5f;
				app.Application.Config.ApplyChanges();
				app.Frames(30);
				Assert.Equal(0.5f * SoundManagerMusicMod, Music.volume, 3);
			}
			finally {
				app.Application.Config.Data.MusicVolume = old;
				app.Application.Config.ApplyChanges();
				app.Frames(30);
			}
			Assert.Equal(old * SoundManagerMusicMod, Music.volume, 3);
		}

		static float SoundManagerMusicMod { get { return GalsaNia.UnityPlugins.Game.ApplicationComponents.SoundManager.MUSIC_VOLUME_MOD; } }
	}
}
