using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// This action is completed either with a success 
    /// or with a failure. This is determined internally
    /// by the 'Result'-flag. The superclass provides
    /// the basic mechanisms for the succesful or
    /// unsuccesful execution events as well as the
    /// flag to determine upon execution that the action
    /// either has finished or not.
    /// </summary>
    public abstract class BranchedAction : SeqAction
    {
        public bool Result
        {
            get;
            set;
        }


        /// <summary>
        /// Results in a success event if actions subscribes to this event
        /// </summary>
        public EventUtil<SeqAction.ActionEventHandler> ActionSuccess = new EventUtil<ActionEventHandler>();

        /// <summary>
        /// Results in a failure event if actions subscribes to this event
        /// </summary>
        public EventUtil<SeqAction.ActionEventHandler> ActionFailed = new EventUtil<ActionEventHandler>();


        /// <summary>
        /// Evokes the success event.
        /// </summary>
        protected void RaiseActionSuccess()
        {
            // EventUtil catches and logs listener exceptions, so a failing listener does not stop
            // the branch.
            ActionSuccess.Invoke(this);
        }

        /// <summary>
        /// Evokes the failure event.
        /// </summary>
        protected void RaiseActionFailed()
        {
            ActionFailed.Invoke(this);
        }

        /// <summary>
        /// Resets the Result-flag in addition to the 
        /// superclass functions.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // A rerun starts as a failure until the subclass sets Result again.
            Result = false;
        }

        /// <summary>
        /// Performs the superclass start-function and
        /// immediately sets the flag Done to true.
        /// </summary>
        protected override void _Start()
        {
            base._Start();
            // The action is finished as soon as it starts, so Result has to be decided before
            // _Complete reads it.
            Done = true;
        }

        /// <summary>
        /// Establish the result flag and calls
        /// the corresponding event execution 
        /// function.
        /// </summary>
        protected override void _Complete()
        {
            base._Complete();
            // Exactly one of the two events fires. A false Result, including the value left by
            // Reset, fires ActionFailed.
            if (Result)
            {
                RaiseActionSuccess();
            }
            else
            {
                RaiseActionFailed();
            }
        }
    }
}
