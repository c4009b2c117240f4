/*
 * Sequence action that turns a scene character's focus toward a target object and finishes once
 * the character is idle or playing a special animation.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
	public class UnityFocusAction : FocusAction, IUnityAction
	{
		#region IUnityAction implementation
		private AbstractGameApplication _application = null;

		public void SetApplication(AbstractGameApplication application)
		{
			_application = application;
		}
		#endregion

		private SceneCharacter _character = null;

		protected override void Start()
		{
			_character = _application.SceneManager.GetCharacter(Character);
			SceneObjectBase target = _application.SceneManager.GetObject(Target);
			// A missing character only logs a warning, and a found character with a missing target
			// drops its current focus; either way the action ends at once.
			if (_character != null && target != null)
			{
				_character.Focus(target, TurnAllowed);
			} else {
				if (_character == null)
				{
					Debug.LogWarning("unable to find character!");
					Done = true;
				}
				if (target == null && _character != null)
					_character.Unfocus();
				Done = true;
			}
		}

		public override void Update(int milliseconds)
		{
			base.Update(milliseconds);
			if (_character.IsIdle || _character.IsPlayingSpecialAnimation)
				Done = true;
		}
	}
}
