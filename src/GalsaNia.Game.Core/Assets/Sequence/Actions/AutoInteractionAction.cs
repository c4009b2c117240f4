/*
 * An instant action that replays the owning sequence's interaction. It resolves the target item
 * and, if set, the hand item, then sends the sequence's interaction event to the target item's
 * logic with the hand item's id as the argument.
 */
using System;

using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets;



namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
	/// Forces an interaction event of the sequences TargetItem
    /// </summary>
    [ActionCategory("Logic")]
    [ActionType("AutoInteractionAction")]
    public class AutoInteractionAction : InstantAction
    {

        public override string Type
        {
            get { return "AutoInteractionAction"; }
        }

        public AutoInteractionAction()
        { }

        protected override void Start()
        {
            // Each link is checked in turn, and any missing link makes Start do nothing: no owner
            // sequence, no target reference, a target that isn't an ItemAsset, or an empty event.
            if (OwnerSequence != null && OwnerSequence.TargetItem != null)
            {
                ItemAsset target_item = OwnerSequence.TargetItem.ReferencedAsset as ItemAsset;
                if (target_item != null)
                {

                    ItemAsset hand_item = null;
                    if (OwnerSequence.HandItem != null)
                    {
                        hand_item = OwnerSequence.HandItem.ReferencedAsset as ItemAsset;
                    }

                    if (!string.IsNullOrEmpty(OwnerSequence.InteractionEvent))
                    {
                        // A null argument stands for no hand item, and a hand reference that isn't
                        // an ItemAsset also ends up as null.
                        target_item.Logic.Send(OwnerSequence.InteractionEvent, hand_item == null ? null : hand_item.Id);
                    }
                }

            }
        }
    }
}
