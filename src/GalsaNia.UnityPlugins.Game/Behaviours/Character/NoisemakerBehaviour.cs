using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character {
	// Honks while its audio source plays and tells listeners when the honk starts and stops.
	[AddComponentMenu("GalsaNia/Character/Noisemaker")]
	[RequireComponent(typeof(AudioSource))]
	public class NoisemakerBehaviour : MonoBehaviour {
		public event Action<bool> HonkStateChanged;
		bool _honking = false;

		void Update() {
			// The event fires only on a change, so listeners get one call per start and one per
			// stop.
			bool honking = GetComponent<AudioSource>().isPlaying;
			if (honking != _honking) {
				_honking = honking;
				if (HonkStateChanged != null)
					HonkStateChanged(honking);
			}
		}
	}
}
