// Stand-in for UnityEngine's audio (AudioSource, AudioClip, AudioListener, AudioSettings): silent playback clocks.
namespace UnityEngine
{
	/// <summary>
	/// AudioSource plays nothing: its play head advances by unscaled time times pitch whenever it
	/// is read or changed, and it loops or stops at the clip's end.
	/// </summary>
	public enum AudioSpeakerMode { Raw = 0, Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }

	public sealed class AudioClip : Object
	{
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
		public int samples { get; private set; }
		public int frequency { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
		}
	}

	public sealed class AudioSource : Behaviour
	{
		AudioClip _clip;
		float _time, _stamp, _pitch = 1f, _volume = 1f;
		bool _playing, _paused;

		public AudioClip clip { get { return _clip; } set { Advance(); _clip = value; } }
		public bool loop { get; set; }
		public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
		public float pan { get; set; }
		public float panLevel { get; set; } = 1f;
		public int priority { get; set; } = 128;
		public bool playOnAwake { get; set; } = true;

		public float pitch { get { return _pitch; } set { Advance(); _pitch = value; } }

		public bool isPlaying { get { Advance(); return _playing && !_paused; } }

		public float time
		{
			get { Advance(); return _time; }
			set { Advance(); _time = value; }
		}

		// the play head runs on unscaled time (as Unity's audio ignores timeScale) at the pitch; a clip that is not looped stops at its end
		void Advance()
		{
			float now = Time.realtimeSinceStartup, dt = now - _stamp;
			_stamp = now;
			if (!_playing || _paused || dt <= 0f || _clip == null) return;
			_time += dt * _pitch;
			float len = _clip.length;
			if (_time < len) return;
			if (loop && len > 0f) _time %= len;
			else { _playing = false; _time = 0f; }
		}

		public void Play()
		{
			Advance();
			if (!_paused) _time = 0f;
			_paused = false;
			_playing = _clip != null;
		}

		public void Pause() { Advance(); _paused = _playing; }

		public void Stop()
		{
			Advance();
			_playing = _paused = false;
			_time = 0f;
		}

		/// <summary>
		/// Fills the buffer with silence, where Unity returns the samples being played.
		/// </summary>
		public void GetOutputData(float[] samples, int channel) { System.Array.Clear(samples, 0, samples.Length); }
	}

	public sealed class AudioListener : Behaviour { }

	public sealed class AudioSettings
	{
		public static AudioSpeakerMode driverCaps { get { return AudioSpeakerMode.Stereo; } }
		public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;
	}
}
