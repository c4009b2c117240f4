/*
 * Connects the auto-animation controller base to an avatar. Awake wraps the required
 * AvatarController in an AvatarPlaybackProvider, and GetAnimationPlayer returns that provider.
 * IsPlayingLocalAnimation reports the current animation's isLocal flag, or true when no animation
 * plays. Editor gizmos mark the object and, for a non-local animation with a reference, draw a
 * line to the reference position at the animation's normalized time.
 */
using System.Linq;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider;


namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation
{
	
	
	/// <summary>
	/// A special behaviour for Avatars. Derived from *AbstractAutoAnimationController* this behaviour takes care
	/// on local animations with *AvatarController*
	/// </summary>
	[AddComponentMenu( "GalsaNia/Animation/Avatar AutoAnimation Controller" )]
	[RequireComponent( typeof ( AvatarController ) )]
	public class AvatarAutoAnimationController : AbstractAutoAnimationController
	{

		private AvatarPlaybackProvider _player;
		
		public override void Awake ()
		{
			_player = new AvatarPlaybackProvider( GetComponent<AvatarController>() );
			
			// The provider is created first, so it is already set if base Awake reaches
			// GetAnimationPlayer.
			base.Awake ();
		}
		
		public override IAnimationPlaybackProvider GetAnimationPlayer ()
		{
			return _player;
		}
		
		internal override bool IsPlayingLocalAnimation ()
		{
			if( _currentAnimation != null )
				return _currentAnimation.isLocal;
			
			return true;
		}



		public void OnDrawGizmos()
		{
			Gizmos.color = Color.red;
			Gizmos.DrawSphere( this.gameObject.transform.position, 0.01f );
			
			if( _currentAnimation != null )
			{
				if( !_currentAnimation.isLocal && _currentAnimation.reference != null )
				{
					Vector3 v = _currentAnimation.reference.GetNormalizedReferencePosition( _currentAnimation.GetNormalizedTime() );

					Gizmos.DrawLine( this.gameObject.transform.position, v ); 
					Gizmos.color = Color.green;
					Gizmos.DrawSphere( v , 0.011f );
				}
			}
		}
	}
}
