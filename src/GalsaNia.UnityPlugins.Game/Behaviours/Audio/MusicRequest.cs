/*
 * Component that only stores, as Inspector-editable fields with defaults, the settings for
 * requesting a music track; it has no behaviour of its own.
 */
using GalsaNia.UnityPlugins.Game.Audio;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{
	[AddComponentMenu("GalsaNia/Audio/Music Request")]
	public class MusicRequest : MonoBehaviour
	{
		public string musicId;
		public MusicItem.MusicPlayMode playMode;
		public float fadeTime = 1f;
        public float volume = 1f;
		public int priority = 50;
        public float minDelay = 60f;
        public float maxDelay = 360f;
	}
}
