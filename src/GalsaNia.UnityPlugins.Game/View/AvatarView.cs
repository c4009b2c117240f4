/*
 * Bridges the game core's avatar and its character in the Unity scene: the core calls the
 * IAvatarView methods, which look up the scene character of the set Character and start walks on
 * it. Each walk gets a job number from StartJob, and its callback reports through Complete, which
 * passes the result to the registered completion handlers only while that number is still current.
 * While a walk is pending, OnUpdate sends the remaining distance to the progress handlers each
 * frame, and a context change registers this view with the new context's avatar.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View
{
    /// <summary>
    /// The avatar of the game core in the scene: moves the scene character of the current avatar and reports back.
    /// </summary>
    public class AvatarView : AbstractApplicationComponent, IAvatarView
    {
        private MoveCompleteHandler _movementComplete;
        private MoveProgressHandler _moveProgress;
        private Character _character;

        /// <summary>
        /// Id of the current walk. StartJob increments it to start a walk, and Complete increments
        /// it again on finishing, so a walk's callback matches only until the next walk starts or
        /// any completion is reported. Example: two walks get ids 1 and 2; the late callback of
        /// walk 1 is ignored, walk 2's callback matches, _job becomes 3 and the handlers are told
        /// once.
        /// </summary>
        private int _job = 0;
        private bool _moving = false;

        public AvatarView(AbstractGameApplication application)
            : base(application)
        {
        }

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

            // Drops any pending walk flag so that OnUpdate stops sending progress for a character
            // of the old context.
            _moving = false;
            if (newContext != null)
                newContext.Avatar.View = this;
        }

        public override void OnSceneChanged(SceneChangeRequest request)
        {
            base.OnSceneChanged(request);

            SceneCharacter avatar = GetSceneAvatar();
            if (avatar != null && request.SpawnPoint != null)
                avatar.SpawnAt(request.SpawnPoint);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            SceneCharacter avatar = GetSceneAvatar();
            if (_moving && avatar != null && _moveProgress != null)
                _moveProgress(avatar.DistanceToTarget);
        }

        #region IAvatarView

        public void RegisterMovementComplete(MoveCompleteHandler handler)
        {
            _movementComplete += handler;
        }

        public void UnregisterMovementComplete(MoveCompleteHandler handler)
        {
            _movementComplete -= handler;
        }

        public void RegisterMoveProgress(MoveProgressHandler handler)
        {
            _moveProgress += handler;
        }

        public void UnregisterMoveProgress(MoveProgressHandler handler)
        {
            _moveProgress -= handler;
        }

        public void SetCharacter(Character avatarCharacter)
        {
            _character = avatarCharacter;
        }

        public void MoveToInteractionTarget(Asset target, float maxDistance)
        {
            // A null target, or an asset with no object in the current scene, is reported as
            // Canceled right away.
            SceneObjectBase targetObject = target != null ? Application.SceneManager.GetObject(target.Id) : null;
            if (targetObject == null)
            {
                Complete(_job, MovementResult.Canceled);
                return;
            }
            MoveCloseTo(targetObject.GetMovePosition(), maxDistance);
        }

        public void MoveToPosition(MovePosition pos)
        {
            MoveToScreenPosition(pos, 0f);
        }

        public void MoveCloseToPosition(MovePosition pos)
        {
            MoveToScreenPosition(pos, 0.5f);
        }

        public void Stop()
        {
            SceneCharacter avatar = GetSceneAvatar();
            if (avatar != null)
                avatar.StopMove();

            // Reports Canceled only while a walk is pending, so stopping an idle avatar does not
            // notify listeners.
            if (_moving)
                Complete(_job, MovementResult.Canceled);
        }

        public void MoveDirectly(IControllerAxisProvider axis)
        {
            SceneCharacter avatar = GetSceneAvatar();
            if (avatar == null)
            {
                Complete(_job, MovementResult.Canceled);
                return;
            }

            int job = StartJob();
            avatar.MoveDirectly(axis, result => Complete(job, ToMovementResult(result)));
        }

        public bool IsMoving
        {
            get
            {
                SceneCharacter avatar = GetSceneAvatar();
                return avatar != null && avatar.IsMoving;
            }
        }

        #endregion

        /// <summary>
        /// Walks the avatar to a point in the scene, stopping within the tolerance.
        /// </summary>
        public void MoveCloseTo(Vector3 position, float tolerance)
        {
            SceneCharacter avatar = GetSceneAvatar();
            if (avatar == null)
            {
                Complete(_job, MovementResult.Canceled);
                return;
            }

            int job = StartJob();
            avatar.MoveCloseTo(position, tolerance, result => Complete(job, ToMovementResult(result)));
        }

        private void MoveToScreenPosition(MovePosition pos, float tolerance)
        {
            SceneCamera shot = Application.CameraManager.CurrentCamera;
            RaycastHit hit;
            // A bit mask with only the movement-picking layer set, so the ray ignores colliders on
            // all other layers.
            int layer = 1 << LayerMask.NameToLayer(AbstractGameApplication.LAYER_MOVEMENT_PICKING);

            // The screen point becomes a ray of unlimited length from the current camera; if there
            // is no camera or no hit, the walk is canceled instead.
            if (shot != null && Physics.Raycast(shot.Camera.ScreenPointToRay(new Vector3(pos.X, pos.Y, 0f)), out hit, float.PositiveInfinity, layer))
                MoveCloseTo(hit.point, tolerance);
            else
                Complete(_job, MovementResult.Canceled);
        }

        private SceneCharacter GetSceneAvatar()
        {
            // No scene character exists until SetCharacter has run, nor while there is no game
            // context.
            if (_character == null || Context == null)
                return null;
            return Application.SceneManager.GetCharacter(_character);
        }

        private int StartJob()
        {
            _moving = true;
            return ++_job;
        }

        private void Complete(int job, MovementResult result)
        {
            // Called with _job itself, as the failure paths do, it always matches; it then reports
            // Canceled at once and also makes the callback of any walk still running stale.
            if (job != _job)
                return;

            _moving = false;
            _job++;
            if (_movementComplete != null)
                _movementComplete(result);
        }

        private static MovementResult ToMovementResult(ApplicationActionResult result)
        {
            // Every result other than Success counts as Canceled, not only an explicit cancel.
            return result == ApplicationActionResult.Success ? MovementResult.Done : MovementResult.Canceled;
        }
    }
}
