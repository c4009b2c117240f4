/*
 * Sequence action that, on start, removes the on-screen text whose Id matches its referenced text
 * asset from the in-game text view.
 */
using GalsaNia.UnityPlugins.Game.View.InGame;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    internal class UnityRemoveOnScreenTextAction : GalsaNia.Game.Core.Assets.Sequence.Actions.RemoveOnScreenTextAction, IUnityAction
    {
        public void SetApplication(AbstractGameApplication application)
        {
            // Must run before Start, or _view is still null when Remove is called.
            _view = application.InGameViewManager.OnScreenTextView;
        }

        private OnScreenTextView _view = null;


        protected override void Start()
        {
            base.Start();

            _view.Remove( this.Text.ReferencedAsset.Id );
        }
    }
}
