namespace GalsaNia.Game.Core.StateMachine
{
    /// <summary>
    /// Represents a state within a state machine.
    /// </summary>
    public interface IState
    {
        /// <summary>
        /// Entry and exit hooks that bracket the time this state is current.
        /// </summary>
        void OnEnter();
        void OnExit();
    }
}
