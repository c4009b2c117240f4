/*
 * MonoBehaviour that passes Unity's frame, GUI, pause and quit callbacks on to the game
 * application given through SetApplication; until that call, every callback does nothing. Update
 * is forwarded from the start, while LateUpdate, OnGUI and OnQuit wait for Initialized, and before
 * that OnGUI draws a moving text indicator.
 */
using UnityEngine;
using System.Collections;

namespace GalsaNia.UnityPlugins.Game
{
	[AddComponentMenu("")] // hide this script from the component menu
	public class ApplicationScript : MonoBehaviour
	{
		private AbstractGameApplication application = null;
		private int _frames = 0;
		public void SetApplication(AbstractGameApplication application)
		{
			this.application = application;
		}

		public void Update()
		{
			if (application != null)
				application.OnUpdate();
		}

		public void LateUpdate()
		{
			if (application != null && application.Initialized)
				application.OnLateUpdate();
		}

		public void OnGUI()
		{
			if (application == null)
				return;
			
			if (application.Initialized)
				application.OnGui();
			else
				UnityEngine.GUI.Label(new Rect(Screen.width / 2 - 50, Screen.height * 3 / 4, 100, 20), ApplicationLoadingString());
		}
		
		private string ApplicationLoadingString()
		{
			_frames++;
			// The arrow moves one slot every 5 calls and wraps after 20 slots; at _frames 57 it
			// sits at 11, giving 11 dashes, ">", then 8 dashes. OnGUI can run several times per
			// frame, so this counts calls, not frames.
			int walkingFoot = (_frames / 5) % 20;
			
			return new string('-',walkingFoot)+ ">" + new string('-',19-walkingFoot);
		}
		
		public void OnApplicationPause(bool paused)
		{
			if (application != null)
				application.OnApplicationPause(paused);
		}
		
		public void OnApplicationQuit()
		{
			if (application != null)
			{
				if (application.Initialized)
					application.OnQuit();
			}
		}

		/// <summary>
		/// Lets code outside MonoBehaviours start coroutines hosted on this component.
		/// </summary>
		public Coroutine RunAsync(IEnumerator operation)
		{
			return StartCoroutine(operation);
		}
	}
}
