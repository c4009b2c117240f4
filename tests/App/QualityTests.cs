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
			// the camera of the menu book's in-game view, registered with the effect manager by the book view
			ImageEffects book = app.Application.GeneratedGameObject.transform.Find("Special_Menu_Book(Clone)/IngameView/Camera").GetComponent<ImageEffects>();
			EffectManager effects = app.Application.EffectManager;
			Quality old = app.Application.Config.Data.Quality;
			try {
				Assert.True(effects.IsEffectSupported<DreamEffect>());
				SetQuality(Quality.Low);
				Assert.Equal(Quality.Low, app.Application.QualityManager.CurrentQuality);
				Assert.Equal(0, QualitySettings.GetQualityLevel());
				Assert.False(book.enabled);

				SetQuality(Quality.Medium);
				Assert.Equal(Quality.Medium, app.Application.QualityManager.CurrentQuality);
				Assert.Equal(1, QualitySettings.GetQualityLevel());
				Assert.True(book.enabled);
			}
			finally {
				SetQuality(old);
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
