/*
 * Describes one statechart transition: its start state, target states, optional event pattern,
 * guard condition and action. The interpreter matches EventString and evaluates Condition to
 * decide whether to take it, then exits and enters states toward TargetStates and runs
 * TransitionAction between the two. Condition and action objects are created by the data binding
 * factory passed to the constructor.
 */
using System.Collections.Generic;

namespace GalsaNia.StateChart.Engine
{
    public class Transition
    {
        private StateChartInterpreter sm;
        private string id;
        private IDataBindingFactory dataBindingFactory;

        /// <summary>
        /// Should not be set directly. Only set by State.
        /// </summary>
        private BasicState startState;

        private List<BasicState> targetStates;
        private string eventString;
        private ICondition condition;
        private IAction transitionAction;
        private bool initial;

        public StateChartInterpreter StateChart
        {
            get { return sm; }
            set { sm = value; }
        }

        public string Id
        {
            get { return id; }
            set
            {
                // Assigning the current id again does nothing. Once attached to an interpreter,
                // the template's GetValidId decides the stored id.
                if (value != id)
                {
                    if (sm != null)
                    {
                        id = sm.StateChartTemplate.GetValidId(value);
                    }
                    else
                    {
                        id = value;
                    }
                }
            }
        }

        /// <summary>
        /// The interpreter reads this state's own properties, not merged ones, when evaluating the
        /// condition.
        /// </summary>
        public BasicState StartState
        {
            get { return startState; }
            set { startState = value; }
        }

        /// <summary>
        /// Starts empty. The interpreter uses the first entry as the starting point when finding
        /// the common ancestor, so a transition that is taken needs at least one target.
        /// </summary>
        public List<BasicState> TargetStates
        {
            get { return targetStates; }
            set { targetStates = value; }
        }

        /// <summary>
        /// Null or empty makes the transition eventless. Otherwise * and ? act as wildcards and
        /// matching ignores case.
        /// </summary>
        public string EventString
        {
            get { return eventString; }
            set { eventString = value; }
        }

        public ICondition Condition
        {
            get { return condition; }
            set { condition = value; }
        }

        public IAction TransitionAction
        {
            get { return transitionAction; }
            set { transitionAction = value; }
        }

        public bool Initial
        {
            get { return initial; }
            internal set { initial = value; }
        }

        public Transition(IDataBindingFactory factory)
        {
            targetStates = new List<BasicState>();
            this.dataBindingFactory = factory;
        }

        /// <summary>
        /// Null or empty removes the guard. An existing condition is updated in place; otherwise a
        /// new one is created.
        /// </summary>
        public void SetConditionString(string newCond)
        {
            if (string.IsNullOrEmpty(newCond))
            {
                this.Condition = null;
                return;
            }

            if (this.Condition != null)
            {
                this.Condition.Update(newCond);
            }
            else
            {
                this.Condition = dataBindingFactory.createCondition(newCond);
            }
        }


        /// <summary>
        /// Same rules as SetConditionString, applied to the transition action.
        /// </summary>
        public void SetTransitionScript(string script)
        {
            if (string.IsNullOrEmpty(script))
            {
                this.TransitionAction = null;
                return;
            }

            if (this.TransitionAction == null)
            {
                this.TransitionAction = dataBindingFactory.createActionFromScript(script);
            }
            else
            {
                this.TransitionAction.Update(script);
            }
        }

        /// <summary>
        /// Ids joined with single spaces in list order, e.g. A B for two targets; empty when there
        /// are none.
        /// </summary>
        public string GetTargetStateIdString()
        {
            string result = "";
            foreach (BasicState state in targetStates)
            {
                if (result != "")
                {
                    result += " ";
                }
                result += state.Id;
            }
            return result;
        }


    }
}
