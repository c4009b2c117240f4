using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Audio.EventSounds
{
	/// <summary>
	/// Soundasset: can be used if you want to configure a pool of audio clips for one <see cref="GameSound"/>.
	/// </summary>
	[Serializable]
	public class SoundAsset
	{
		/// <summary>
		/// The identifier.
		/// </summary>
		public string id;

		/// <summary>
		/// The clips.
		/// </summary>
		public AudioClip[] clips;

		/// <summary>
		/// Applies the settings.
		/// </summary>
		/// <param name="source">Source.</param>
		/// <param name="app">App.</param>
		public bool ApplySettings(AudioSource source, AbstractGameApplication app)
		{
			// The object is renamed even when no clip is found, so the hierarchy still shows which
			// asset was applied.
			source.gameObject.name = "EventSound: " + id;
			AudioClip clip = PickClip();
			if (clip != null)
			{
				source.clip = clip;
				return true;
			}
			else
			{
				Debug.LogWarning("The Sound Asset '" + id + "' has no clip!");
				return false;
			}
		}

		/// <summary>
		/// Picks the clip.
		/// </summary>
		/// <returns>The clip.</returns>
		protected AudioClip PickClip()
		{
			if (clips.Length == 0) return null;
			if (clips.Length == 1) return clips[0];
			// The integer Range excludes its upper bound, so the index runs from 0 to Length - 1.
			return clips[UnityEngine.Random.Range(0, clips.Length)];
		}
	}
}
