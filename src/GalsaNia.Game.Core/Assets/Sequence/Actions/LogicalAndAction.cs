/*
 * Instant action that passes only after it has been activated as many times as its sequence has
 * input triggers for it.
 */
using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("LogicalAndAction")]
    public class LogicalAndAction : InstantAction
    {
        private int neededActivations;

        public override string Type
        {
            get
            {
                return "LogicalAndAction";
            }
        }

        public LogicalAndAction()
            : base()
        {
        }

        public override void Reset()
        {
            base.Reset();

            // The countdown is refilled on each Reset. For example, 3 triggers count down 2, 1, 0,
            // and only the third Activate reaches base.Activate. With 0 triggers, the first call
            // passes at once.
            neededActivations = OwnerSequence.GetInputTriggerCount(this);
        }

        public override bool Activate(GameContext gameContext)
        {
            neededActivations--;
            return (neededActivations <= 0 && base.Activate(gameContext));
        }
    }
}
