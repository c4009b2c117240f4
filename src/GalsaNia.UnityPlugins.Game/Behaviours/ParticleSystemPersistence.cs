/*
 * Saves and restores whether a ParticleSystem is playing. SetPersistence must run first: it keeps
 * the state and plays the system if the stored flag is true. That flag defaults to the current
 * isPlaying. ActivateParticleSystem plays the system and writes the flag back.
 */
using UnityEngine;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
[RequireComponent( typeof( ParticleSystem ) )]
public class ParticleSystemPersistence : MonoBehaviour, IPersistenceBehaviour {
	private const string PERSISTENCE_IS_PLAYING = "ParticleSystemIsPlaying"; 

	PersistenceState _state;

	/// <summary>
	/// Set the loaded PersistenceState.
	/// </summary>
	/// <param name="state">State.</param>
	public void SetPersistence( PersistenceState state){
		_state = state;
		bool emit = _state.GetData<bool>( PERSISTENCE_IS_PLAYING, "value", particleSystem.isPlaying );
		if( emit ) {
			particleSystem.Play();
		}
	}

	public void ActivateParticleSystem () {
		particleSystem.Play();
        _state.SetData<bool>( PERSISTENCE_IS_PLAYING, "value", particleSystem.isPlaying );
	}
}
}
