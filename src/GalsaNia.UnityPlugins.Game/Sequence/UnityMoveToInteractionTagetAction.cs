/*
 * Sequence action that walks a character to the sequence's target item. Start ends the action at
 * once if there is no target item, the character or the item's scene object is missing, or the
 * target is not an ItemAsset; an item already in the inventory also ends it and stops the
 * character. Otherwise Start begins a move within Tolerance and focuses on the target. Update
 * finishes once the move callback has fired and the character is idle, or as soon as it can no
 * longer move. SetApplication must run before Start.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using System;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityMoveToInteractionTagetAction : MoveToInteractionTargetAction, IUnityAction
    {
        SceneCharacter _char = null;
        bool _targetReached = false;

        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
          
            if (OwnerSequence == null || OwnerSequence.TargetItem == null)
            {
                Done = true;
                return;
            }

            _char = _application.SceneManager.GetCharacter(GetTargetCharacterId());
            if (_char == null) { Debug.LogWarning("Avatar not Found!"); Done = true; return; }

            var char_follow = OwnerSequence.TargetItem.ReferencedAsset as ItemAsset;
            if (char_follow == null) { Debug.LogWarning("OwnerItem not Found!"); Done = true; return; }
            if (context.Inventory.Contains(char_follow))
            {
                _char.StopMove();
                Done = true;
                return;
            }

            var target = _application.SceneManager.GetObject(char_follow.Id);
            if (target == null) { Debug.LogWarning("Target not Found!"); Done = true; return; }
            // The completion callback only raises a flag; Update waits for the character to be
            // idle as well.
            _char.MoveCloseTo(target.GetMovePosition(), Tolerance, result => _targetReached = true);

            _char.Focus(target, true);
        }

        public override void Update(int milliseconds)
        {
            base.Update(milliseconds);

            if ((_targetReached && _char.IsIdle) || !_char.IsMobile)
            {
                Done = true;
            }
        }

        protected override void Complete()
        {
            _char = null;
            // Reset so a reused instance starts with no target reached.
            _targetReached = false;
        }
    }
}
