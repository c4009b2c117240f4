/*
 * Lets auto-animation code query and steer an avatar's movement. IsMoving returns false when there
 * is no IRemoteControll, uses the stick position for a joystick, and uses the path steering's
 * current speed for any other remote. The disallow and pause checks test whether queues on the
 * avatar's input are non-empty. The invoke methods schedule the avatar's DisallowMove or AllowMove
 * by name after callRate seconds.
 */
using UnityEngine;

using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using GalsaNia.UnityPlugins.Game.Behaviours.Character.RemoteControlls;
using GalsaNia.UnityPlugins.Game.Behaviours.Navigation;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider
{
	
	/// <summary>
	/// Provides information about an avatar for the automation, this can be used for deactivating move overwriting or
	/// get the avatars current speed.
	/// </summary>
	public class AvatarPlaybackProvider : IAnimationPlaybackProvider
	{

		private AvatarController _avatarController;
		
		public AvatarPlaybackProvider( AvatarController avCon )
		{
			_avatarController = avCon;
		}
		
		public bool IsMoving ()
		{
			IRemoteControll remote = _avatarController.GetComponent<IRemoteControll>();
			if( remote == null )
				return false;

			if(remote is JoyStickControll)
			{
				// A squared length of 0.1 means the stick must be pushed past about 0.316.
				return ((JoyStickControll)remote).StickPosition.sqrMagnitude > 0.1f;
			}
			else
			{
				return _avatarController._pathSteering.CurrentSpeed > 0.1f;
			}
		}

		public bool IsDisallowed ()
		{
			return _avatarController.input.disallowMoveQueue.Size > 0;
		}
		
		public bool PausesAnimationOn ()
		{
			return _avatarController.input.pauseAutoAnimationQueue.Size > 0;
		}
		
		public void InvokeDisallowMove (float callRate)
		{
			_avatarController.Invoke( "DisallowMove", callRate );
		}
		
		public void InvokeAllowMove (float callRate)
		{
			_avatarController.Invoke( "AllowMove", callRate );
		}
	}
}
