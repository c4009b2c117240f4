using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using Xunit;

namespace Tests.App
{
	/// <summary>
	/// The App collection shares one GameApp among its tests, so this test may find the app in
	/// whatever state an earlier test left.
	/// </summary>
	[Collection("App")]
	public class StartUpTests
	{
		readonly GameApp app;

		public StartUpTests(GameApp app) { this.app = app; }

		[Fact]
		public void StartsThroughSplashAndStartScreenToTheMainMenu()
		{
			Assert.True(app.Application.Initialized);
			foreach (AbstractApplicationComponent component in app.Application.Components)
				Assert.True(component.IsInitialized, component.GetType().Name);

			app.MainMenu(); // touches through splash and start screen (another test may have left a chapter running)
			Assert.Equal(ApplicationState.MainMenu, app.Application.ApplicationState);
		}
	}
}
