/*
 * Plays the AudioSource on this object once and then destroys the object. Play stores the base
 * volume, the sound manager and the fade flag, applies the volume, starts playback and launches
 * DestroyOnComplete. That coroutine reapplies the volume every frame while the clip plays, then
 * destroys the object and reports success. Play must run first, because UpdateVolume reads the
 * manager it stores.
 */
using System.Collections;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{
	/// <summary>
	/// Simple AudioSource wrapper that destroys its object when the audio is finished playing
	/// </summary>
	[RequireComponent(typeof(AudioSource))]
	public class PlayAndDestroy : MonoBehaviour {
		private float _baseVolume;
		private bool _includeGlobalFade = true;
		private SoundManager _mgr;
	    public void Play(float volume, SoundManager mgr, ApplicationActionCompleteCallback onComplete = null, bool includeGlobalFade = true) {
			_baseVolume = volume;
			_mgr = mgr;
			_includeGlobalFade = includeGlobalFade;
    		UpdateVolume();
			audio.Play();
			StartCoroutine(DestroyOnComplete(onComplete));
		}

    	/// <summary>
    	/// Reapplying the volume every frame lets a change in the manager's effect volume reach a
    	/// clip that is already playing. Unity's Destroy takes effect at the end of the frame, so
    	/// the callback after it still runs.
    	/// </summary>
    	public IEnumerator DestroyOnComplete(ApplicationActionCompleteCallback onComplete = null) {
			while(audio.isPlaying) {
				UpdateVolume();
				yield return new WaitForEndOfFrame();
			}
    		Destroy(gameObject);
    		if(onComplete != null) onComplete(ApplicationActionResult.Success);
    	}

    	private void UpdateVolume() {
    		// For example, a base volume of 0.5 and an effect volume of 0.8 give 0.4.
    		audio.volume = _baseVolume * _mgr.GetEffectVolume(_includeGlobalFade);
    	}
	}
}
