/*
 * Wraps the player's character around an optional view that does the actual movement. Move
 * requests go to the view, whose completion callback raises StopMoving. Without a view, each move
 * completes at once inside the call, so listeners hear StopMoving before the move method returns.
 * The character is kept here and pushed to whichever view gets attached.
 */
using System;
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// The character the player controls. Movements are carried out by the avatar view;
    /// without a view the avatar arrives at once.
    /// </summary>
    public class Avatar : GameComponent
    {
        private Character _character;
        private IAvatarView _view;

        /// <summary>
        /// Raised when a movement has ended (done or canceled).
        /// </summary>
        public event EventHandler StopMoving;

        public Avatar(GameContext context) : base(context)
        {
        }

        public IAvatarView View
        {
            get { return _view; }
            set
            {
                if (_view != null)
                {
                    // Unhooking the old view first keeps a replaced view from still raising
                    // StopMoving for this avatar.
                    _view.UnregisterMovementComplete(OnMovementComplete);
                }
                _view = value;
                if (_view != null)
                {
                    _view.RegisterMovementComplete(OnMovementComplete);
                    // Hands over a character that was set before this view was attached.
                    _view.SetCharacter(_character);
                }
            }
        }

        public Character Character
        {
            get { return _character; }
            set
            {
                _character = value;
                if (_view != null)
                {
                    _view.SetCharacter(value);
                }
            }
        }

        public bool IsMoving
        {
            get { return _view != null && _view.IsMoving; }
        }

        public void Stop()
        {
            if (_view != null)
            {
                _view.Stop();
            }
        }

        public void MoveToPosition(MovePosition pos)
        {
            if (_view != null)
            {
                _view.MoveToPosition(pos);
            }
            else
            {
                // Reports Done synchronously, so code waiting for StopMoving is not left hanging
                // when no view is attached.
                OnMovementComplete(MovementResult.Done);
            }
        }

        public void MoveToTarget(Asset target, float maxDistance)
        {
            if (_view != null)
            {
                _view.MoveToInteractionTarget(target, maxDistance);
            }
            else
            {
                OnMovementComplete(MovementResult.Done);
            }
        }

        public void Reset()
        {
            Stop();
            Character = null;
        }

        private void OnMovementComplete(MovementResult result)
        {
            // The result is not inspected: done and canceled movements both raise StopMoving.
            if (StopMoving != null)
            {
                StopMoving(this, EventArgs.Empty);
            }
        }

        public override void Destroy()
        {
            // Going through the View setter unregisters the movement callback from the view.
            View = null;
            StopMoving = null;
            _character = null;
            base.Destroy();
        }
    }
}
