/*
 * Runs a sequence shot action through the camera manager. Start switches to Shot with Tween and
 * sets Done in the callback, so SetApplication must be called before Start.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;


namespace GalsaNia.UnityPlugins.Game.Sequence {
	public class UnityShotAction : ShotAction, IUnityAction {
		private AbstractGameApplication _application;
		public void SetApplication(AbstractGameApplication application) {
			_application = application;
		}

		protected override void Start() {
			_application.CameraManager.SwitchShot(Shot, Tween, result => Done = true, true);
		}
	}
}
