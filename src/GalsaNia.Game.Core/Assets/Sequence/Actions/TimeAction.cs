using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// An action that lasts some time: it reports its start and, once it is done, its end.
    /// </summary>
    public abstract class TimeAction : SeqAction
    {
        public EventUtil<ActionEventHandler> ActionStarted = new EventUtil<ActionEventHandler>();

        public EventUtil<ActionEventHandler> ActionDone = new EventUtil<ActionEventHandler>();

        /// <summary>
        /// ActionStarted is raised only after the base start runs, so listeners see the action
        /// already started.
        /// </summary>
        protected override void _Start()
        {
            base._Start();
            RaiseActionStarted();
        }

        protected void RaiseActionStarted()
        {
            // Listeners get this action as their only argument.
            ActionStarted.Invoke(new object[] { this });
        }

        protected void RaiseActionDone()
        {
            ActionDone.Invoke(new object[] { this });
        }

        /// <summary>
        /// ActionDone is raised after the base completion, so triggers listening with OnDone fire
        /// only once the action has completed.
        /// </summary>
        protected override void _Complete()
        {
            base._Complete();
            RaiseActionDone();
        }
    }
}
