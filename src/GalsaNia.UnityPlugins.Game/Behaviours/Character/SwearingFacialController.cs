/*
 * Wraps the character's speech provider so that a NoisemakerBehaviour's honk state can fake
 * talking. SetSpeechProvider subscribes to HonkStateChanged and passes the wrapper to the base
 * controller. While FakeAudioLevel is set, the wrapper reports talking and a level that swings
 * between 0 and 1 over time since the level loaded.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character {
	public class SwearingSpeachProvider : ISpeachProvider {
		ISpeachProvider _wrapped = null;
		public bool FakeAudioLevel = false;
		public SwearingSpeachProvider(ISpeachProvider wrapped) {
			_wrapped = wrapped;
		}

		public float GetCurrentAudioLevel() {
			if (FakeAudioLevel) return 0.5f * Mathf.Sin(Time.timeSinceLevelLoad) + 0.5f;
			else return _wrapped.GetCurrentAudioLevel();
		}

		public bool IsTalking {
			get { return FakeAudioLevel || _wrapped.IsTalking; }
		}
	}

	[AddComponentMenu("GalsaNia/Character/Face Swearing")]
	public class SwearingFacialController : FacialController {
		public GameObject NoiseMaker = null;
		SwearingSpeachProvider _decorator = null;

		public override void SetSpeechProvider(ISpeachProvider provider) {
			if (NoiseMaker != null) {
				var NoisyObj = NoiseMaker.GetComponent<NoisemakerBehaviour>();
				NoisyObj.HonkStateChanged += OnHonkStateChanged;
			}
			_decorator = new SwearingSpeachProvider(provider);
			base.SetSpeechProvider(_decorator);
		}

		/// <summary>
		/// Needs SetSpeechProvider to have created _decorator before any honk event arrives.
		/// </summary>
		void OnHonkStateChanged(bool active) {
			_decorator.FakeAudioLevel = active;
		}
	}
}
