/*
 * Sequence action that looks up a character and the avatar in the scene and has the character
 * retire in favour of the avatar. A blocking action finishes when the character becomes idle, and
 * a non-blocking one finishes at once.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    /// <summary>
    /// Provides functionality to let a character retire in favour of the avatar.
    /// </summary>
    public class UnityRetireAction : RetireAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        /// <summary>
        /// Performs the action.
        /// </summary>
        protected override void Start()
        {
            _targetReached = false;

            _character = _application.SceneManager.GetCharacter(Character);
            SceneCharacter avatar = _application.SceneManager.GetAvatarCharacter();

            // If either lookup fails, the action logs a warning and ends immediately.
            if (_character != null && avatar != null)
                _character.RetireFor(avatar);
            else
            {
                Debug.LogWarning("unable to find character!");
                Done = true;
            }

            // A non-blocking action completes here without waiting for the character.
            if (!Blocking)
                Done = true;
        }

        public override void Update(int milliseconds)
        {
            // A blocking action ends once the retiring character is idle again.
            if (_character.IsIdle)
                Done = true;

            base.Update(milliseconds);
        }

        protected override void Complete()
        {
            base.Complete();
            // Released so the action holds no scene character after it completes.
            _character = null;
        }

        private bool _targetReached = false;
        private SceneCharacter _character = null;
    }
}
