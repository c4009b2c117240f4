/*
 * Declares the contract for moving an avatar view: callers register completion and progress
 * handlers, then start a move toward an asset, a position or from controller stick input, and can
 * stop it.
 */
using Pixelpracht.Geometry2D;
namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// Receives whether a move finished or was canceled.
    /// </summary>
    public delegate void MoveCompleteHandler(MovementResult e);
    public delegate void MoveProgressHandler(float distanceToTarget);
    public enum MovementResult
    {
        Done,
        Canceled
    }
    public interface IAvatarView
    {
        void RegisterMovementComplete(MoveCompleteHandler handler);
        void UnregisterMovementComplete(MoveCompleteHandler handler);
        void RegisterMoveProgress(MoveProgressHandler handler);
        void UnregisterMoveProgress(MoveProgressHandler handler);
        void SetCharacter(GalsaNia.Game.Core.Assets.Character avatarCharacter);
        void MoveToInteractionTarget(GalsaNia.Game.Core.Assets.Asset target, float maxDistance);
        void MoveToPosition(MovePosition pos);
        void MoveCloseToPosition(MovePosition pos);
        void Stop();
        void MoveDirectly(IControllerAxisProvider axis);
        bool IsMoving { get; }
    }
    public interface IControllerAxisProvider
    {
        Vector2D QueryLeftStick();
        Vector2D QueryRightStick();
        bool Enabled();
    }
}
