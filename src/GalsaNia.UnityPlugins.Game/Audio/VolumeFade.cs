using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Audio
{
	/// <summary>
	/// A fading step for volume adjustments.
	/// </summary>
	public class VolumeFade
	{
		/// <summary>
		/// Fading AudioSource.
		/// </summary>
		/// <value>
		/// The source.
		/// </value>
		private AudioSource _source;

		/// <summary>
		/// Gets or sets the start volume.
		/// </summary>
		/// <value>
		/// The start volume.
		/// </value>
		private float _startVolume;

		/// <summary>
		/// Gets or sets the target volume.
		/// </summary>
		/// <value>
		/// The target volume.
		/// </value>
		private float _targetVolume;

		/// <summary>
		/// Gets or sets the time.
		/// </summary>
		/// <value>
		/// The time, the fading will have to take.
		/// </value>
		private float _time;

		/// <summary>
		/// Fading time spent so far.
		/// </summary>
		private float _currentTime;

		/// <summary>
		/// The callback.
		/// </summary>
		private ApplicationActionCompleteCallback _callback;

		/// <summary>
		/// Init this instance.
		/// </summary>
		public VolumeFade(AudioSource source, float start, float target, float time, ApplicationActionCompleteCallback callback = null)
		{
			_source = source;
			_startVolume = start;
			_targetVolume = target;
			_time = time;
			_currentTime = 0;
			_callback = callback;
		}

		/// <summary>
		/// Cancel this instance.
		/// </summary>
		public void Cancel()
		{
			// Cancel only reports Canceled; the volume stays wherever the last step left it.
			if (_callback != null) _callback(ApplicationActionResult.Canceled);
		}

		/// <summary>
		/// Adds the time.
		/// </summary>
		/// <param name="deltaTime">Delta time.</param>
		/// <returns><code>true</code> if the fading is done, <code>false</code> otherwise.</returns>
		public bool AddTime(float deltaTime)
		{
			_currentTime += deltaTime;
			// The comparison is strict, so a step that lands exactly on _time still lerps to the
			// target, and the fade only finishes on the next step.
			if (_currentTime > _time)
			{
				_source.volume = _targetVolume;
				if (_callback != null) _callback(ApplicationActionResult.Success);
				return true;
			}
			else
			{
				// Mathf.Lerp clamps t to [0, 1]. For example, start 0, target 1, time 2 and 0.5
				// elapsed give a volume of 0.25.
				_source.volume = Mathf.Lerp(_startVolume, _targetVolume, _currentTime / _time);
				return false;
			}
		}

		/// <summary>
		/// Two fades count as equal when their sources hash alike, so a fade can be looked up by
		/// its AudioSource alone.
		/// </summary>
		public override int GetHashCode()
		{
			return _source.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return obj != null && GetHashCode() == obj.GetHashCode();
		}
	}
}
