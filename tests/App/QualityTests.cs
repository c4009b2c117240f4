using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.PostFX;
using UnityEngine;
using Xunit;
using Quality = GalsaNia.UnityPlugins.Game.ApplicationComponents.QualityManager.QualityLevel;

namespace Tests.App
{
	/// <summary>Graphics quality and image effects as the program joins them (issue 10).</summary>
	[Collection("App")]
	public class QualityTests
	{
		readonly GameApp app;

		public QualityTests(GameApp app) { this.app = app; }

		void SetQuality(Quality quality)
		{
			app.Application.Config.Data.Quality = quality;
			app.Application.Config.ApplyChanges();
			app.Frames(2);
		}

		[Fact]
		public void TheQualitySettingReachesTheImageEffects()
		{
			// a shot's camera with image effects, handed the effect manager as the scene manager does after a level load
			GameObject shot = new GameObject("shot");
			shot.AddComponent<Camera>();
			ImageEffects camera = shot.AddComponent<ImageEffects>();
			EffectManager effects = app.Application.EffectManager;
			camera.SetComponent(effects);
			Quality old = app.Application.Config.Data.Quality;
			try {
				Assert.True(effects.IsEffectSupported<DreamEffect>());
				SetQuality(Quality.Low);
				Assert.Equal(Quality.Low, app.Application.QualityManager.CurrentQuality);
				Assert.Equal(0, QualitySettings.GetQualityLevel());
				Assert.False(camera.enabled);

				SetQuality(Quality.Medium);
				Assert.Equal(Quality.Medium, app.Application.QualityManager.CurrentQuality);
				Assert.Equal(1, QualitySettings.GetQualityLevel());
				Assert.True(camera.enabled);
			}
			finally {
				SetQuality(old);
				Object.Destroy(shot);
			}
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
			dof.SupportedOverride = EffectSupportedOverride.NotSupported;
			Assert.False(dof.IsSupported(Quality.Ultra));
		}
	}
}
