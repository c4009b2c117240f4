/*
 * Sequence action that auto-plays a video through the application's video player and finishes when
 * the completion callback fires. Abort unloads the player, which calls that callback if it is
 * still registered, so Done is set either way.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
	public class UnityVideoAction : VideoAction, IUnityAction
	{
		#region IUnityAction implementation
		private AbstractGameApplication _application = null;

		public void SetApplication(AbstractGameApplication application)
		{
			_application = application;
		}
		#endregion


		protected override void Start ()
		{
			_application.VideoPlayer.AutoPlay(VideoId, (ApplicationActionResult result) => { Done = true; });
		}

		public override void Abort ()
		{
			base.Abort ();
			_application.VideoPlayer.Unload();
		}
	}
}
