using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.PostFX;
using UnityEngine;
using Xunit;
using Quality = GalsaNia.UnityPlugins.Game.ApplicationComponents.QualityManager.QualityLevel;

namespace Tests.App
{
	/// <summary>Graphics quality and image effects as the program joins them.</summary>
	[Collection("App")]
	public class QualityTests
	{
		readonly GameApp app;

		public QualityTests(GameApp app) { this.app = app; }

		/// <summary>
		/// The setting reaches the quality manager and the cameras only through ApplyChanges. Two
		/// frames let it arrive.
		/// </summary>
		void SetQuality(Quality quality)
		{
			app.Application.Config.Data.Quality = quality;
			app.Application.Config.ApplyChanges();
			app.Frames(2);
		}

		/// <summary>A shot's camera with image effects, handed the effect manager as the scene manager does after a level load.</summary>
		ImageEffects ShotCamera()
		{
			GameObject shot = new GameObject("shot");
			shot.AddComponent<Camera>();
			ImageEffects camera = shot.AddComponent<ImageEffects>();
			camera.SetComponent(app.Application.EffectManager);
			app.Frames(1);
			return camera;
		}

		[Fact]
		public void TheQualitySettingReachesTheImageEffects()
		{
			// The camera exists before the quality changes, so it gets each change.
			ImageEffects camera = ShotCamera();
			EffectManager effects = app.Application.EffectManager;
			Quality old = app.Application.Config.Data.Quality;
			try {
				Assert.True(effects.IsEffectSupported<DreamEffect>());
				SetQuality(Quality.Low);
				Assert.Equal(Quality.Low, app.Application.QualityManager.CurrentQuality);
				// Unity's quality level index follows the setting: 0 at Low, 1 at Medium.
				Assert.Equal(0, QualitySettings.GetQualityLevel());
				// At Low no effect is supported, so the image effects component turns itself off.
				Assert.False(camera.enabled);

				SetQuality(Quality.Medium);
				Assert.Equal(Quality.Medium, app.Application.QualityManager.CurrentQuality);
				Assert.Equal(1, QualitySettings.GetQualityLevel());
				Assert.True(camera.enabled);
			}
			finally {
				// The app is shared, so the old setting is restored and the shot's camera taken
				// away even when an assert fails.
				SetQuality(old);
				Object.Destroy(camera.gameObject);
			}
		}

		[Fact]
		public void TheDreamEffectPlaysOnTheShotFromMediumQualityAndTheSequenceWaitsForIt()
		{
			// A new game is started only outside chapter e01c01, which spares a load.
			if (app.Application.ApplicationState != ApplicationState.Ingame || app.Application.GetCurrentChapterName() != "e01c01")
				app.NewGame();
			ImageEffects camera = ShotCamera();
			Quality old = app.Application.Config.Data.Quality;
			try {
				// at Low neither effect is supported: the actions end at once
				SetQuality(Quality.Low);
				Assert.InRange(PlayToItsEnd("sequences_e01c01_dream"), 0, 5);
				// from Medium the dream effect tweens for a second as the camera renders it (the camera has the quality
				// the quality manager broadcast); depth of field needs High
				SetQuality(Quality.Medium);
				Assert.InRange(PlayToItsEnd("sequences_e01c01_dream"), 29, 35);
			}
			finally {
				SetQuality(old);
				Object.Destroy(camera.gameObject);
			}
		}

		int PlayToItsEnd(string sequence)
		{
			ActionSequencePlayer player = app.Application.GameContext.SequencePlayer;
			player.PlaySequence((ActionSequence)PoolManager.Instance.GetAssetById(sequence), ActionSequencePlayer.MAIN_CHANNEL);
			int frames = 0;
			// The count is how many frames the sequence stayed active. It is capped at 300 so a
			// sequence that never ends fails the assert instead of hanging.
			for (; frames < 300 && player.IsActive; frames++)
				app.Frames(1);
			return frames;
		}

		[Fact]
		public void EachEffectHasTheQualityItNeeds()
		{
			DreamEffect dream = new DreamEffect();
			Assert.False(dream.IsSupported(Quality.Low));
			Assert.True(dream.IsSupported(Quality.Medium));
			DepthOfFieldScatter dof = new DepthOfFieldScatter();
			Assert.False(dof.IsSupported(Quality.Medium));
			Assert.True(dof.IsSupported(Quality.High));
			// The override wins over the quality: not supported even at Ultra.
			dof.SupportedOverride = EffectSupportedOverride.NotSupported;
			Assert.False(dof.IsSupported(Quality.Ultra));
		}
	}
}
