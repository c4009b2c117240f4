using System.Linq;
using UnityEngine;

using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation
{
	/// <summary>
	/// A special behaviour for GameObjects, Derived from *AbstractAutoAnimationController* This behaviour uses an GameObjects location as the reference
	/// for the animation playback. Its usefull for e.g. Elevators.
	/// </summary>
	[AddComponentMenu( "GalsaNia/Animation/GameObject Animation" )]
	public class GameObjectAutoAnimation : AbstractAutoAnimationController
	{

		private GameObjectPlaybackProvider _player;
		
		public override void Awake ()
		{
			_player = new GameObjectPlaybackProvider( this.gameObject, this.gameObject.transform );
			
			base.Awake ();
		}
		
		public override IAnimationPlaybackProvider GetAnimationPlayer ()
		{
			return _player;
		}
		
		internal override bool IsPlayingLocalAnimation ()
		{
			return false;
		}
	}
}
