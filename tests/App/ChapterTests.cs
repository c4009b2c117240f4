using GalsaNia.UnityPlugins.Game;
using Xunit;

namespace Tests.App
{
	[Collection("App")]
	public class ChapterTests
	{
		readonly GameApp app;

		public ChapterTests(GameApp app) { this.app = app; }

		[Fact]
		public void ANewGameReachesIngameInTheEpisodesFirstScene()
		{
			app.NewGame();
			Assert.Equal("e01c01", app.Application.GetCurrentChapterName());
			Assert.Equal("scenes_e01c01_hall", app.Application.GameContext.GameState.GetCurrentSceneId());
			Assert.Equal("scenes_e01c01_hall", app.Application.SceneManager.LoadedScene);
		}
	}
}
