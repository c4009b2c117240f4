/*
 * Tracks which operations block player interaction as a BlockOperations flag set: sequence player
 * and dialog system events each set or clear their own flag, every real change raises
 * InteractableChanged with the old and new sets, and MayInteract tests the set. Avatar movement
 * requests go to the application's AvatarView. Destroy undoes the constructor's subscriptions and
 * drops the listeners of InteractableChanged.
 */
using System;
using GalsaNia.Game.Core.Events;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game
{
    public class UnityGameControl : BaseGameControl
    {
        /// <summary>
        /// Tolerance handed to AvatarView.MoveCloseTo on every call.
        /// </summary>
        private const float MOVE_TOLERANCE = 0.1f;

        private AbstractGameApplication _application;
        private GameContext _context;
        private ActionSequencePlayer _sequencePlayer;
        private DialogSystem _dialogSystem;
        /// <summary>
        /// Starts empty, so interaction is allowed until a block is set.
        /// </summary>
        private BlockOperations _blocks = BlockOperations.None;

        /// <summary>
        /// Raised when an operation starts or stops blocking the interaction.
        /// </summary>
        public EventUtil<EventHandler<InteractionBlockEventArgs>> InteractableChanged = new EventUtil<EventHandler<InteractionBlockEventArgs>>();

        public UnityGameControl(AbstractGameApplication application, GameContext context)
            : base(context)
        {
            _application = application;
            _context = context;
            _sequencePlayer = context.SequencePlayer;
            _dialogSystem = context.DialogSystem;

            _sequencePlayer.ActiveChanged += OnSequencePlayerActiveChanged;
            _sequencePlayer.BlockingChanged += OnSequencePlayerBlockingChanged;
            _dialogSystem.ActiveChanged += OnDialogSystemActiveChanged;
        }

        public void Destroy()
        {
            // the application destroys the context (and its systems) before the control
            _sequencePlayer.ActiveChanged -= OnSequencePlayerActiveChanged;
            _sequencePlayer.BlockingChanged -= OnSequencePlayerBlockingChanged;
            _dialogSystem.ActiveChanged -= OnDialogSystemActiveChanged;
            InteractableChanged.Clear();
        }

        #region interaction blocking

        public void BlockInteraction(BlockOperations operations)
        {
            // Bitwise OR adds the flags; blocking one already set changes nothing and raises no
            // event.
            SetBlocks(_blocks | operations);
        }

        public void UnblockInteraction(BlockOperations operations)
        {
            // Clears only the given flags, leaving blocks set by other sources in place.
            SetBlocks(_blocks & ~operations);
        }

        public override bool MayInteract()
        {
            return MayInteract(BlockOperations.None);
        }

        /// <summary>
        /// True if nothing but the ignored operations blocks the interaction.
        /// </summary>
        public bool MayInteract(BlockOperations ignored)
        {
            // Example: with ActiveSequence and DialogSystem set and DialogSystem ignored,
            // ActiveSequence remains, so the result is false.
            return (_blocks & ~ignored) == BlockOperations.None;
        }

        private void SetBlocks(BlockOperations blocks)
        {
            // No event when the set is unchanged, so listeners see only real transitions.
            if (blocks == _blocks)
                return;

            BlockOperations prevBlocks = _blocks;
            _blocks = blocks;
            InteractableChanged.Invoke(this, new InteractionBlockEventArgs(prevBlocks, _blocks));
        }

        /// <summary>
        /// Maps a source's on or off state onto its flag.
        /// </summary>
        private void SetBlock(BlockOperations operation, bool blocking)
        {
            if (blocking)
                BlockInteraction(operation);
            else
                UnblockInteraction(operation);
        }

        private void OnSequencePlayerActiveChanged(object sender, SequencePlayerActiveChangedEventArgs e)
        {
            // The sequence player's active and blocking states use separate flags, so ending one
            // does not clear the other.
            SetBlock(BlockOperations.ActiveSequence, e.Active);
        }

        private void OnSequencePlayerBlockingChanged(object sender, SequencePlayerBlockingChangedEventArgs e)
        {
            SetBlock(BlockOperations.BlockingSequence, e.Blocking);
        }

        private void OnDialogSystemActiveChanged(object sender, DialogSystemActiveChangedEventArgs e)
        {
            SetBlock(BlockOperations.DialogSystem, e.Active);
        }

        #endregion

        #region avatar

        public bool IsAvatarMoving()
        {
            return _context.Avatar.IsMoving;
        }

        public void MoveAvatarCloseTo(Vector3 position)
        {
            _application.AvatarView.MoveCloseTo(position, MOVE_TOLERANCE);
        }

        public void MoveAvatarDirectly(IControllerAxisProvider axis)
        {
            _application.AvatarView.MoveDirectly(axis);
        }

        #endregion
    }
}
