/*
 * Test behaviour that replays the configured clips on Space, joystick button 7 or an on-screen
 * button. It also shows an FPS readout and a time-scale button, and takes screenshots on F1 to F4;
 * Backspace toggles the panel.
 */
using System;
using UnityEngine;

namespace  GalsaNia.UnityPlugins.Game.Behaviours.Test
{
	public class AnimationPlayback : MonoBehaviour
	{
		[Serializable]
		public class PlaybackProvider
		{
			public Animation component;
			public AnimationClip clip;

			internal void Play()
			{
				if ( component == null ) return;
				if ( clip == null ) return;

				if ( component.isPlaying ) component.Stop();
				// The clip is set to play once before StopAll starts it, so each playback ends
				// instead of looping.
				component[clip.name].wrapMode = WrapMode.Once;
				component.Play( clip.name, PlayMode.StopAll );
			}
		}


		public PlaybackProvider[] providers;

		public void Update()
		{
			if ( Input.GetKeyDown( KeyCode.Space ) || Input.GetKeyDown( KeyCode.JoystickButton7 ) ) Playback();

			// Averages over windows longer than half a second: 31 frames in 0.51 s gives 60 after
			// the int cast.
			accum += Time.deltaTime;
			frames++;
			if ( accum > updateInterval )
			{
				lastFps = (int) ( frames / accum );
				accum = 0.0f;
				frames = 0.0f;
			}

			if ( Input.GetKeyDown( KeyCode.Backspace ) ) _show = !_show;

			// F2 to F4 pass a supersize factor, saving the image at 2, 3 or 4 times screen
			// resolution.
			if ( Input.GetKeyDown( KeyCode.F1 ) ) Application.CaptureScreenshot( GetScreenshotFilename() );
			else if ( Input.GetKeyDown( KeyCode.F2 ) ) Application.CaptureScreenshot( GetScreenshotFilename(), 2 );
			else if ( Input.GetKeyDown( KeyCode.F3 ) ) Application.CaptureScreenshot( GetScreenshotFilename(), 3 );
			else if ( Input.GetKeyDown( KeyCode.F4 ) ) Application.CaptureScreenshot( GetScreenshotFilename(), 4 );
		}

		private string GetScreenshotFilename()
		{
			return DateTime.Now.ToString( "HH-mm-ss" ) + ".png";
		}

		public void OnGUI()
		{
			if ( _show )
			{
				if ( UnityEngine.GUI.Button( new Rect( 10, 10, 300, 50 ), "Play Aimation!" ) ) Playback();

				// Each click lowers the scale by 0.1; once at or below 0.1, the next click
				// restores 1.
				if ( UnityEngine.GUI.Button( new Rect( 10, 70, 300, 50 ), "Time Scale: " + Time.timeScale ) )
				{
					if ( Time.timeScale <= 0.1f ) Time.timeScale = 1.0f;
					else Time.timeScale -= 0.1f;
				}

				UnityEngine.GUI.Label( new Rect( 10, 120, 300, 25 ), lastFps + " fps" );
			}
		}

		private void Playback()
		{
			foreach ( var provider in providers )
			{
				if ( provider != null ) provider.Play();
			}
		}

		private float updateInterval = 0.5f;
		private float accum = 0;
		private float frames = 0;
		private int lastFps = 0;
		bool _show = true;
	}
}
