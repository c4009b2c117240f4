/*
 * Sequence action that shows its referenced text asset in the in-game on-screen text view at X, Y
 * on TargetScreen, keyed by the asset's Id. Completion removes it unless Persistent, and Abort
 * always removes it.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.View.InGame;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
	internal class UnityOnScreenTextAction : OnScreenTextAction, IUnityAction
	{
		private OnScreenTextView _view = null;

		public void SetApplication(AbstractGameApplication application)
		{
			// The view is cached here, so SetApplication must come before Start.
			_view = application.InGameViewManager.OnScreenTextView;
		}

		protected override void Start()
		{
			base.Start();
			TextAsset asset = Text.ReferencedAsset as TextAsset;
			_view.Add(asset.Id, asset, X, Y, TargetScreen);
		}

		protected override void Complete()
		{
			if (!Persistent)
				_view.Remove(Text.ReferencedAsset.Id);
			base.Complete();
		}

		public override void Abort()
		{
			base.Abort();
			_view.Remove(Text.ReferencedAsset.Id);
		}
	}
}
