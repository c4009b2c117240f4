/*
 * Transition that is started, then updated; GetStatus reports its status.
 */
namespace GalsaNia.Game.Core.StateMachine
{
    public interface ITransition
    {
        void Start();
        void Update();
        StateMachine.TransitionStatus GetStatus();
    }
}
