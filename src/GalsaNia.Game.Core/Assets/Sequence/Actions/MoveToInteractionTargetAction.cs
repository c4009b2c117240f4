/*
 * Moves the avatar to the target item of the owning sequence and finishes when the avatar reports
 * that it stopped moving. Tolerance, the distance kept from the target, is stored in the XML.
 */
using System;
using System.Xml;
using System.Globalization;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// This Action moves the player character to the target item of its sequence.
    /// </summary>
    [ActionType("MoveToInteractionTargetAction")]
    [ActionCategory("MoveTo")]
    public class MoveToInteractionTargetAction : BaseMoveToAction
    {
        /// <summary>
        /// distance to the target
        /// </summary>
        public float Tolerance { get; set; }

        public override string Type
        {
            get { return "MoveToInteractionTargetAction"; }
        }

        public MoveToInteractionTargetAction()
            : base()
        {
            // LeaveAction overrides this default with zero.
            Tolerance = 0.3f;
        }

        protected override void Start()
        {
            ItemAsset target = OwnerSequence.TargetItem != null ? OwnerSequence.TargetItem.ReferencedAsset as ItemAsset : null;
            // With no target item, or with one already in the inventory, the action is done at
            // once; ActionSequence.Update then skips its Update and removes it.
            if (target == null || context.Inventory.Contains(target))
            {
                Done = true;
                return;
            }

            context.Avatar.Stop();
            context.Avatar.StopMoving += OnAvatarStopMoving;
            context.Avatar.MoveToTarget(target, Tolerance);
        }

        void OnAvatarStopMoving(object sender, EventArgs e)
        {
            Done = true;
            // The handler removes itself, so a later stop of the avatar does not touch this action
            // again.
            context.Avatar.StopMoving -= OnAvatarStopMoving;
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            if (node.Attributes["tolerance"] != null)
            {
                Tolerance = float.Parse(node.Attributes["tolerance"].Value, CultureInfo.InvariantCulture);
            }
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            // Tolerance is written even when it still has the default value.
            node.SetAttribute("tolerance", Tolerance.ToString(CultureInfo.InvariantCulture));
        }
    }
}
