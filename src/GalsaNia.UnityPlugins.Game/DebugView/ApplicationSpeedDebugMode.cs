/*
 * Offers a debug menu that sets the application's game speed from a fixed list of factors, from 0
 * up to 16. The option list is rebuilt on every scene change and stays empty until the first one.
 * Update and PrintContent forward to the OptionsCollection, and Description reports the current
 * GameSpeed.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	internal class ApplicationSpeedDebugMode : DebugMode 
	{
		private OptionsCollection _options = new OptionsCollection();

		public override string Name {
			get { return "ApplicationSpeed"; }
		}

		public override string Description {
			get {return "GameSpeed: " + this.View.Application.GameSpeed;}
		}

		public ApplicationSpeedDebugMode(DebugView view) : base(view)
		{
			
		}

		public override void Update ()
		{
			_options.Update ();
		}

		public override void OnSceneChanged(GalsaNia.UnityPlugins.Game.SceneChange.SceneChangeRequest request)
		{
			_options.Clear ();
			float[] speed_factors = new float[]{ 0f, 0.033f, 0.1f, 0.2f, 0.5f, 1.0f, 2.0f, 4.0f, 8.0f, 16.0f };
			for (int i = 0; i < speed_factors.Length; ++i)
			{
				float speedValue = speed_factors[i];
				// speedValue is declared inside the loop, so each lambda captures its own copy;
				// capturing i instead would make every option read the index after the loop has
				// ended.
				_options.AddOption(speedValue.ToString(), ()=>this.View.Application.GameSpeed = speedValue);
			}

			base.OnSceneChanged(request);
		}

		public override void PrintContent ()
		{
			_options.PrintContent ();
		}
	}
}
