/*
 * Application component that plays a video's speech and sound-effect audio, steps its subtitles,
 * and shows a subclass-supplied texture on a centered GUI sprite. Load finds the resource's
 * chapter path, loads both clips from per-video asset bundles, reads subtitles and enables the GUI
 * camera's audio listener. Play, Pause, Resume and Stop drive both audio sources, and Unload
 * reverses Load and reports to any callback. Under AutoPlay, OnUpdate keeps subtitles in time and
 * unloads once the audio stops.
 */
using System.IO;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.Game.Core;
using System;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.InputProvider;

namespace GalsaNia.UnityPlugins.Game.Media
{
	[RequireApplicationComponent(typeof(ApplicationComponents.Config))]
	public abstract class AbstractVideoPlayer : AbstractApplicationComponent
	{
		#region Properties

		protected GuiSprite _screen = null;
		// subtitles
		SubtitlePlayer _subtitle = new SubtitlePlayer();
		// sound
		protected AudioSource _speech = null;
		AssetBundle _speechBundle = null;
		AudioSource _sfx = null;
		AssetBundle _sfxBundle = null;

		protected string _resource = null;
		protected string _path = null;
		
		// autoplay
		private ApplicationActionCompleteCallback _onComplete = null;
		/// <summary>
		/// Idle frames to wait before auto-unloading; -1 unloads on the first frame with nothing
		/// playing.
		/// </summary>
		private int _unloadDelay = -1;
		/// <summary>
		/// Records whether the listener was already enabled, so Unload disables only one that Load
		/// turned on.
		/// </summary>
		private bool _alWasActive = false;
		#endregion Properties

		public AbstractVideoPlayer(AbstractGameApplication application) : base(application)
		{
		}

		public override void Init ()
		{
			base.Init ();

			_screen = new GuiSprite ("Video/Screen");
			_screen.HAnchor = GUI.Container.HorizontalAlignment.Center;
			_screen.HOrigin = GUI.Container.HorizontalAlignment.Center;
			_screen.VAnchor = GUI.Container.VerticalAlignment.Center;
			_screen.VOrigin = GUI.Container.VerticalAlignment.Center;
			_screen.ZDepth = 300;
			_screen.Visible = true;
			UpdateBackgroundSize();
		}

		public override void OnScreenResolutionChanged(Resolution oldResotion, Resolution newResolution)
		{
		}

		private void UpdateBackgroundSize()
		{
		}

		public virtual bool Load(string resouce)
		{
			_alWasActive	= false;

			_resource = resouce;
			// For resource "intro", _path is "intro" under the current chapter's video folder, and
			// Subtitles then looks for "intro.txt".
			_path = System.IO.Path.Combine(PathUtil.GetChapterVideoPath(Application.GetCurrentEpisodeName(), Application.GetCurrentChapterName()), _resource);

			_speech = Application.SoundManager.CreateAudioSource();
			if (_speech != null)
			{
				_speech.volume = Application.Config.Data.SpeachVolume;
				_speech.clip = LoadSpeechFromBundle<AudioClip>(_resource);
			}

			_sfx = Application.SoundManager.CreateAudioSource();
			if (_sfx != null)
			{
				_sfx.volume = Application.Config.Data.SpeachVolume;
				_sfx.clip = LoadSfxFromBundle<AudioClip>(_resource);
			}

			Application.CameraManager.DeactivateActiveCameras();

			// enable audio listener -.-
			_alWasActive = Application.GuiSystem.GuiCamera.GetComponent<AudioListener>().enabled;
            if (!_alWasActive)
                Application.GuiSystem.GuiCamera.GetComponent<AudioListener>().enabled = true;

			StreamReader reader = this.Subtitles;
			if (reader != null)
			{
				_subtitle.Load(reader);
				reader.Close();
			}

			// Success means the speech clip loaded; a video with only sfx returns false, so
			// AutoPlay skips Play and unloads after its delay.
			return _speech != null && _speech.clip != null;
		}
		
		public virtual void Play()
		{
			if (_speech != null && _speech.clip != null)
				_speech.Play();
			if (_sfx != null && _sfx.clip != null)
				_sfx.Play();

			// The screen sprite is attached and the cursor disabled only when the subclass
			// provides a texture.
			if (Canves != null)
			{
				_screen.Parent = Application.GuiSystem.Screen;
				Debug.Log(string.Format("### set screen to {0}x{1}", _screen.Width, _screen.Height));
				_screen.SourceRegion = new Rect(0f,0f,0f,0f);
				_screen.TextureAtlas	= Canves;

				Application.Cursor.Disable();
			}
		}
		
		public virtual void Pause()
		{
			if (_speech != null && _speech.clip != null)
				_speech.Pause();
			if (_sfx != null && _sfx.clip != null)
				_sfx.Pause();
		}
		
		public virtual void Resume() 
		{
			if (_speech != null && _speech.clip != null)
				_speech.Play();
			if (_sfx != null && _sfx.clip != null)
				_sfx.Play();
		}

		public virtual void Stop()
		{
			if (_speech != null && _speech.clip != null)
				_speech.Stop();
			if (_sfx != null && _sfx.clip != null)
				_sfx.Stop();
		}
		
		public virtual bool IsPlaying()
		{
			return (_speech != null ? _speech.isPlaying : false) || (_sfx != null ? _sfx.isPlaying : false);
		}
		
		public virtual bool Unload()
		{
			Application.Cursor.Enable();

			if (!_alWasActive)
				Application.GuiSystem.GuiCamera.GetComponent<AudioListener>().enabled = false;

			Application.CameraManager.ActivateDeactivatedCameras();

			_screen.Parent = null;

			_resource = null;
			_unloadDelay = -1;
			// The playback state is taken before Stop, so the callback reports Canceled for an
			// interrupted video and Success for one that ended.
			bool playing = IsPlaying();
			if (IsPlaying())
				Stop();
			// Unload(true) also frees the assets loaded from each bundle; setting the fields to
			// null makes the next Load open fresh bundles.
			if (_speechBundle != null)
				_speechBundle.Unload(true);
			if (_sfxBundle != null)
				_sfxBundle.Unload(true);
			_speechBundle = null;
			_sfxBundle = null;
			_subtitle.Unload();

			if (_speech != null)
				UnityEngine.Object.DestroyImmediate(_speech);
			if (_sfx != null)
				UnityEngine.Object.DestroyImmediate(_sfx);
			if (_onComplete != null)
			{
				// The callback may start another video through AutoPlay and so replace
				// _onComplete; the field is cleared only if it still holds the same callback, so a
				// chained video keeps its own.
				ApplicationActionCompleteCallback tmp = _onComplete;

				if (playing)
					tmp(ApplicationActionResult.Canceled);
				else
					tmp(ApplicationActionResult.Success);
				if (tmp == _onComplete)
					_onComplete = null;
			}
			return true;
		}

		public override void OnUpdate ()
		{
			UpdateSubtitle();
			UpdateAutoUnload();
		}

		private void UpdateAutoUnload()
		{
			// Auto-unload runs only under AutoPlay. After a failed Load the delay is 1, so the
			// first idle frame drops it to 0 and the second unloads.
			if (_onComplete != null)
			{
				if (!IsPlaying())
				{
					if (_unloadDelay-- <= 0)
						Unload();
				}
			}
		}
		
		protected void UpdateSubtitle()
		{
			if (!IsPlaying())
				return;

			// Subtitles follow the speech clip's time when there is one; otherwise they advance by
			// each frame's delta time.
			if (_speech != null && _speech.clip != null)
				_subtitle.SetTime(_speech.time);
			else
				_subtitle.AddTime(UnityEngine.Time.deltaTime);
		}

		public virtual void AutoPlay(string resource, ApplicationActionCompleteCallback onComplete)
		{
			_onComplete = onComplete;
			if (Load(resource))
				Play();
			else
				_unloadDelay = 1;
		}

		private T LoadSpeechFromBundle<T> (string id) where T : UnityEngine.Object
		{
			if (_speechBundle == null)
			{
				// The bundle is "<id>.data" in the chapter's video audio folder; it is opened once
				// and cached until Unload clears it, and a missing file gives a null clip.
				string bundle = System.IO.Path.Combine(PathUtil.GetChapterVideoAudioPath(Application.GetCurrentEpisodeName(), Application.GetCurrentChapterName()), string.Format("{0}.data", id));
				if (File.Exists(bundle))
				{
					_speechBundle = AssetBundle.CreateFromFile(bundle);
					_speechBundle.name = bundle;
				}
			}
			if (_speechBundle != null)
				return _speechBundle.Load(id, typeof(T)) as T;
			return default(T);
		}

		private T LoadSfxFromBundle<T> (string id) where T : UnityEngine.Object
		{
			if (_sfxBundle == null)
			{
				// The sfx bundle is "<id>Sfx.data" in the video folder itself and holds an asset
				// named "<id>Sfx"; "intro" gives "introSfx.data" holding "introSfx".
				string bundle = System.IO.Path.Combine(PathUtil.GetChapterVideoPath(Application.GetCurrentEpisodeName(), Application.GetCurrentChapterName()), string.Format("{0}Sfx.data", id));
				if (File.Exists(bundle))
				{
					_sfxBundle = AssetBundle.CreateFromFile(bundle);
					_sfxBundle.name = bundle;
				}
			}
			if (_sfxBundle != null)
				return _sfxBundle.Load(string.Format("{0}Sfx", id), typeof(T)) as T;
			return default(T);
		}

		private StreamReader Subtitles
		{
			get
			{
				string filename = string.Format("{0}.txt", _path);
				Debug.Log("loading subtitles from: "+ filename);
				if (System.IO.File.Exists(filename))
					return new StreamReader( System.IO.File.Open( filename, FileMode.Open, FileAccess.Read ) );
				return null;
			}
		}

		/// <summary>
		/// Any input during playback unloads the video, which reports Canceled; it always returns
		/// true.
		/// </summary>
		private bool OnInputActionActivated( InputAction action, bool handled )
		{
			if ( IsPlaying() )
				Unload();
			
			return true;
		}
		
		#region Abstraction
		/// <summary>
		/// Texture the subclass renders the video into; null leaves the screen sprite detached.
		/// </summary>
		public abstract Texture Canves {
			get;
		}
		#endregion



	}
}
