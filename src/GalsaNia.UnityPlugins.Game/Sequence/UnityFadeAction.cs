/*
 * Sequence action that fades the GUI curtain to the action's target color over its Time,
 * converting each channel to float. It marks itself done when the curtain's callback fires,
 * whatever the result, and SetApplication must run before Start.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
	public class UnityFadeAction : FadeAction, IUnityAction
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
			Color color = new Color((float)TargetColor.Red, (float)TargetColor.Green, (float)TargetColor.Blue, (float)TargetColor.Alpha);

			_application.GuiSystem.Curtain.Fade(color, Time, (GUI.Curtain.FadeActionResult result) => Done = true);
		}
	}
}
