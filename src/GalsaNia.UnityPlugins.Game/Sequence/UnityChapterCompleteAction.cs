/*
 * Sequence action that tells the application the chapter is complete and finishes in the same call
 * that starts it.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityChapterCompleteAction : ChapterCompleteAction, IUnityAction
    {
        private AbstractGameApplication _application;

        /// <summary>
        /// Has to be called before Start, which uses the stored application.
        /// </summary>
        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            base.Start();
            _application.ChapterComplete();
            Done = true;
        }
    }
}
