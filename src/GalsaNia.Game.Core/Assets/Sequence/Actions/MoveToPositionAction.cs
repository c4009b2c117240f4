using System;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// This Action moves the player character to the target item of its sequence.
    /// </summary>
    [ActionType("MoveToPositionAction")]
    [ActionCategory("MoveTo")]
    public class MoveToPositionAction : BaseMoveToAction
    {
        #region Properties

        /// <summary>
        /// The name of the position id
        /// </summary>
        public string Position { get; set; }

        /// <summary>
        /// Gets the type of the action (MoveToPositionAction)
        /// </summary>
        public override string Type
        {
            get
            {
                return "MoveToPositionAction";
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The default constructor
        /// </summary>
        public MoveToPositionAction()
            : base()
        {
        }

        /// <summary>
        /// The constructor using a position object
        /// </summary>
        public MoveToPositionAction(Location pos)
            : base()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Stopping before subscribing keeps a StopMoving raised by Stop from marking this action
        /// Done at once.
        /// </summary>
        protected override void Start()
        {
            context.Avatar.Stop();
            context.Avatar.StopMoving += OnAvatarStopMoving;
            // Moves to the sequence's target item; Position is not used here.
            context.Avatar.MoveToTarget(OwnerSequence.TargetItem.ReferencedAsset,0.3f);
        }

        /// <summary>
        /// Unsubscribing here means the handler completes the action once per Start.
        /// </summary>
        void OnAvatarStopMoving(object sender, EventArgs e)
        {
            Done = true;
            context.Avatar.StopMoving -= OnAvatarStopMoving;
        }

        /// <summary>
        /// Done is set only by OnAvatarStopMoving, so this action ends only when the avatar stops.
        /// </summary>
        public override void Skip()
        {
            // do not skip because skipping leaves the avatar in a strange position
        }

        /// <summary>
        /// positionId is optional; when it is absent, Position keeps its current value.
        /// </summary>
        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            if (node.Attributes["positionId"] != null)
            {
                Position = node.Attributes["positionId"].Value;
            }
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("positionId", Position);
        }

        #endregion
    }
}
