/*
 * Sequence action that calls PlaceAtAnimation with AnimationName on the scene character named by
 * SceneObjectId, then runs the base Start.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityPlaceAtAnimoAction : PlaceAtAnimoAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            var character = _application.SceneManager.GetCharacter(SceneObjectId);
            // An unknown character is skipped without error, and base.Start still runs.
            if (character!=null)
            {
                    character.PlaceAtAnimation(AnimationName);
            }
            base.Start();
        }
    }
}
