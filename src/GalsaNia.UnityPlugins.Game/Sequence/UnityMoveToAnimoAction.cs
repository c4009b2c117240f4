/*
 * Sequence action that walks a scene character to the origin of a named animation and finishes
 * once it has arrived and is idle. SetApplication must be called before Start, which looks the
 * character up through the scene manager. The arrival callback sets a flag that Update checks on
 * every tick.
 */
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityMoveToAnimoAction : GalsaNia.Game.Core.Assets.Sequence.Actions.MoveToAnimoAction, IUnityAction
    {
        private AbstractGameApplication _application;
        private SceneCharacter _character;
        private bool _targetReached = false;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            _targetReached = false;
            _character = _application.SceneManager.GetCharacter(this.MovingCharacterAsset.AssetId);
            if (_character != null)
                _character.MoveToAnimationOrigin(this.AnimationName, (callback) => _targetReached = true);
            else
            {
                Debug.Log("unable to find character!");
                // With no character the action completes at once, so the sequence is not blocked.
                this.Done = true;
            }
        }

        public override void Update(int milliseconds)
        {
            // _targetReached is only set after a character was found, so _character is non-null
            // whenever IsIdle is read.
            if (_targetReached && _character.IsIdle)
                this.Done = true;

            base.Update(milliseconds);
        }

        protected override void Complete()
        {
            _targetReached = false;
            _character = null;

            base.Complete();
        }
    }
}
