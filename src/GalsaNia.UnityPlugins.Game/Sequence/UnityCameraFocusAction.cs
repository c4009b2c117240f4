/*
 * Sequence action that hands its Target, Zoom, Pan and Duration to the application's camera
 * manager when started. SetApplication must run before Start.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityCameraFocusAction : CameraFocusAction, IUnityAction
    {
        private AbstractGameApplication _application;

        #region IUnityAction Members

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            _application.CameraManager.Focus(Target, Zoom, Pan, Duration);
        }

        #endregion
    }
}
