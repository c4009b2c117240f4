namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// This Action moves the player character onto the exit it leaves the scene by.
    /// </summary>
    [ActionType("LeaveAction")]
    [ActionCategory("MoveTo")]
    public class LeaveAction : MoveToInteractionTargetAction
    {
        public override string Type
        {
            get { return "LeaveAction"; }
        }

        public LeaveAction()
            : base()
        {
            // Zero makes the avatar stop on the target itself instead of within the base default
            // of 0.3.
            Tolerance = 0.0f;
        }
    }
}
