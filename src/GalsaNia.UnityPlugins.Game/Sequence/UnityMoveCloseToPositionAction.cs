/*
 * Sequence step that walks the target character to within DistanceTolerance of a scene object's
 * move position, using the SceneManager of the application given through SetApplication.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
	public class UnityMoveCloseToPositionAction : MoveCloseToPositionAction, IUnityAction
	{
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

		protected override void Start()
		{
            SceneCharacter character = _application.SceneManager.GetCharacter(GetTargetCharacterId());
            SceneObjectBase obj = _application.SceneManager.GetObject(Position);
            // A missing character or position object is logged and ends the step at once.
            if (character != null)
			{
				if (obj != null)
				{
					character.MoveCloseTo(obj.GetMovePosition(), DistanceTolerance, OnMoveCloseToComplete);
				}
				else
				{
					Debug.LogWarning("unable to find position '"+Position+"'");
					Done = true;
				}
			}
			else
			{
				Debug.LogWarning("unable to find character!");
				Done = true;
			}
		}

		public override void Abort()
		{
			// Aborting also halts the character, which is looked up again by id.
			base.Abort();
            SceneCharacter character = _application.SceneManager.GetCharacter(GetTargetCharacterId());
			if (character != null)
				character.StopMove();
		}

        /// <summary>
        /// The result is ignored; the step counts as done whatever the outcome of the move.
        /// </summary>
        private void OnMoveCloseToComplete(ApplicationActionResult result)
		{
			Done = true;
		}
	}
}
