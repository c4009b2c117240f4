/*
 * Loading screen for tablets that, while shown, passes the tablets chapter loader's caching
 * progress to the iOS busy view on every update, and the value 100 once the loader is no longer
 * installing. Init takes both objects from the application with as casts, and OnUpdate expects
 * both to be non-null while the view is active.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents.IOS;
using GalsaNia.UnityPlugins.Game.View;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Tablets
{
    public class TabletsLoadingScreenView : LoadingScreenView
    {
        private TabletsChapterLoader _loader;
        private IosBusyView _busyView;
        /// <summary>
        /// Show sets this and Hide clears it, so progress is only pushed while the screen is
        /// visible.
        /// </summary>
        private bool _active = false;

        public TabletsLoadingScreenView(AbstractGameApplication application)
            : base(application)
        {

        }

        public override void Init()
        {
            _loader = Application.ChapterLoader as TabletsChapterLoader;
            _busyView = Application.BusyView as IosBusyView;

            base.Init();
        }

        protected override void Show()
        {
            _active = true;
            base.Show();
        }

        protected override void Hide()
        {
            _active = false;
            base.Hide();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (_active)
            {
                if (_loader.IsInstalling)
                    _busyView.SetProgress(_loader.GetCachingProgress());
                else
                {
                    _busyView.SetProgress(100);
                }
            }
        }
    }
}
