using UnityEngine;

namespace GalsaNia.UnityPlugins.Game
{
	/// <summary>
	/// Held by the "start" scene: starts the application and shows the splash screens once it is initialized.
	/// </summary>
	[AddComponentMenu("")] // hide this script from the component menu
	public class StartScript : MonoBehaviour
	{
		public void Start()
		{
			// Subscribes only while no instance exists yet. If the application is already
			// initialized, this script does not switch to the splash state.
			if (AbstractGameApplication.Instance == null)
				AbstractGameApplication.AppInitComplete += OnAppInitComplete;
			AbstractGameApplication.Initialize();
		}

		private void OnAppInitComplete()
		{
			// Unsubscribes itself so the splash state is set only once.
			AbstractGameApplication.AppInitComplete -= OnAppInitComplete;
			AbstractGameApplication.Instance.SetApplicationState(ApplicationState.Splash);
		}
	}
}
