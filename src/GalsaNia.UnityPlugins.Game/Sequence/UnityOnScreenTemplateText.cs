/*
 * Connects an on-screen template text action to the in-game text view. SetApplication must run
 * before Start so the view is known. Start adds the referenced text asset, keyed by its id, with
 * position, target screen and values. Complete or Abort takes it off the view again.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Sequence;

using GalsaNia.UnityPlugins.Game.View.InGame;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.UnityPlugins.Game.Sequence 
{
	public class UnityOnScreenTemplateText : OnScreenTemplateTextAction, IUnityAction {

		public void SetApplication( AbstractGameApplication application )
		{
			_view = application.InGameViewManager.OnScreenTextView;
		}
		
		protected override void Start() 
		{
			base.Start();
            GalsaNia.Game.Core.Assets.TextAsset asset = Text.ReferencedAsset as GalsaNia.Game.Core.Assets.TextAsset;
            _view.Add( asset.Id, asset, this.X, this.Y, TargetScreen, Values);
		}
		
		protected override void Complete()
		{
            // A persistent text stays on screen after completion, whereas Abort below removes it
            // in every case.
            if (!Persistent) _view.Remove(Text.ReferencedAsset.Id);
			base.Complete();
		}

        public override void Abort()
        {
            base.Abort();
            _view.Remove(Text.ReferencedAsset.Id);
        }

        private OnScreenTextView _view = null;
	}
}
