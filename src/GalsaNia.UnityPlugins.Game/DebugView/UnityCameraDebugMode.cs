/*
 * A debug view mode that lists each camera in Camera.allCameras by name with its enabled state,
 * inside a vertical box. Below the list it prints an options collection, which it also updates
 * every frame.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	/// <summary>
	/// Provides information about the currently active render camera.
	/// </summary>
	public class UnityCameraDebugMode : DebugMode
	{
		private OptionsCollection _options;

		public override string Name {
			get {
				return "Debug Unity Cameras";
			}
		}

		public override string Description {
			get {
				return "Shows currently active render camera";
			}
		}

		public UnityCameraDebugMode(DebugView view) : base(view) {
			_options = new OptionsCollection();
		}

		public override void Update()
		{
			_options.Update();
		}


		public override void PrintContent()
		{
			GUILayout.BeginVertical(GetBackgroundStyle());
			foreach (Camera cam in Camera.allCameras)
			{
				GUILayout.Label(cam.name + ":\n" + (cam.enabled ? "active" : "inactive"));
			}
			GUILayout.EndVertical();

			_options.PrintContent();
		}
	}
}
