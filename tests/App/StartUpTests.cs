using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using Xunit;

namespace Tests.App
{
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

			if (app.Application.ApplicationState == ApplicationState.Splash) {
				app.Touch(640, 360);
				app.Until(() => app.Application.ApplicationState != ApplicationState.Splash, "the start screen");
			}
			if (app.Application.ApplicationState == ApplicationState.Start) {
				app.Frames(10);
				app.Touch(640, 360);
				app.Until(() => app.Application.ApplicationState == ApplicationState.MainMenu, "the main menu");
			}
			Assert.Equal(ApplicationState.MainMenu, app.Application.ApplicationState);
		}
	}
}
