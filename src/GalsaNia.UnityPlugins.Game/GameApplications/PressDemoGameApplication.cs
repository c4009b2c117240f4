/*
 * Sets the application state after chapter events: a fresh start of the episode's first chapter
 * and every completed chapter go to Info, while any other start, including loading the first
 * chapter, goes to Ingame.
 */
namespace GalsaNia.UnityPlugins.Game.GameApplications
{
    public abstract class PressDemoGameApplication : AbstractGameApplication
    {
        protected override void AppPostInit()
        {
        }

        protected override void PostStartChapterAsync(bool isLoad, string chapter)
        {
            if (!isLoad && this.ChapterLoader.LoadedEpisode.Chapters[0].ChapterName == chapter)
            {
                this.SetApplicationState(ApplicationState.Info);
            }
            else
                this.SetApplicationState(ApplicationState.Ingame);
        }

        protected override void PostChapterComplete()
        {
            this.SetApplicationState(ApplicationState.Info);
        }
    }
}
