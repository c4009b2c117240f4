/*
 * Runs a move-and-play sequence action on a scene character. PrepareActivation starts the move,
 * activation waits until the animation actually starts, and the action is done when the animation
 * finishes. If the character is missing or refuses the request, activation is allowed at once and
 * Start ends the action immediately. SetApplication must be called before PrepareActivation or
 * Abort.
 */
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.Behaviours;
using UnityEngine;
using GalsaNia.Game.Core.Assets.Sequence.Actions;


namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityMoveAndPlayAction : MoveAndPlayAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            this._application = application;
        }

        private bool _mayActivate = false;
        private bool _failed = false;
        public override void PrepareActivation()
        {
            this._mayActivate = false;
            SceneCharacter character = this._application.SceneManager.GetCharacter(this.MovingCharacterAsset.AssetId);
            
            this._failed = character == null || !character.MoveToAndPlayAnimation(this.AnimationName, this.OnAnimationDone, this.OnAnimationStarted);
            if (this._failed)
                this._mayActivate = true;
        }

        protected override void Start()
        {
            if (this._failed)
                this.Done = true;
        }

        private void OnAnimationStarted(GameObject gameObject, AbstractAnimationProvider sender, string animationName)
        {
            // Unregisters itself so that only the first start releases activation.
            sender.UnregisterAnimationStartedEvent(this.OnAnimationStarted);
            this._mayActivate = true;
        }

        private void OnAnimationDone(ApplicationActionResult result)
        {
			// The result is ignored, so a failed animation still completes the action.
			this.Done = true;
        }

        public override bool MayActivate()
        {
            return this._mayActivate;
        }

        public override void Abort()
        {
            // The character is looked up again; if it is no longer present, only the base abort
            // runs.
            SceneCharacter character = this._application.SceneManager.GetCharacter(this.MovingCharacterAsset.AssetId);
            if (character != null)
                character.AbortMoveToAndPlayAnimation(this.AnimationName);

            base.Abort();
        }
    }
}
