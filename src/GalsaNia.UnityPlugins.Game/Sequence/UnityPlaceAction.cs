/*
 * Sequence action that, on Start, places the character named by Character at the move transform of
 * the scene object named by Position. If the character, the object or its move transform is
 * missing, it does nothing. SetApplication must be called first.
 */
using UnityEngine;

using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Assets.Sequence;

using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityPlaceAction : PlaceAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            var character = _application.SceneManager.GetCharacter(Character);
            var keyObj = _application.SceneManager.GetObject(Position);
            if (character != null && keyObj != null)
            {
                var moveTransform = keyObj.GetMoveTransform();
                if (moveTransform != null)
                    character.PlaceAt(moveTransform);
            }

        }
    }
}
