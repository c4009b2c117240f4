namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// A placeholder for an action still to be made; it ends as soon as it starts.
    /// </summary>
    [ActionType("StubAction")]
    public class StubAction : DynamicTimeAction
    {
        /// <summary>
        /// Stands in for an action that is not made yet.
        /// </summary>
        public override string Type
        {
            get { return "StubAction"; }
        }

        protected override void Start()
        {
            Done = true;
        }
    }
}
