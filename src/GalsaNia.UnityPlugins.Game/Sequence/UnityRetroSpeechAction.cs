/*
 * A sequence action that shows spoken text in the retro text view and marks itself Done when the
 * view reports a result. SetApplication must be called before Start.
 */
using UnityEngine;

using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Sequence.Actions;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
	public class UnityRetroSpeechAction : RetroSpeechAction, IUnityAction
	{
		private AbstractGameApplication _application;

		public void SetApplication (AbstractGameApplication application)
		{
			_application = application;
		}

		protected override void Start ()
		{
			base.Start ();

			_application.InGameViewManager.RetroTextView.ShowText (Text.ReferencedAsset as SpokenTextAsset, Append, delegate(ApplicationActionResult result) {
				Done = true;
			});
		}
	}
}
