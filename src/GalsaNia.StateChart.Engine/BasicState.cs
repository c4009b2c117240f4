/*
 * Represents one node of a statechart tree. Each state keeps its child states, outgoing
 * transitions, entry and exit actions and a property set, and links back to its parent and, once
 * attached, to an interpreter. Recursive helpers walk the subtree depth first to find states and
 * transitions by id or to gather them all, while CollectProperties walks upward through the
 * parents. When a state is attached to an interpreter, id changes and added subtrees go through
 * the interpreter's template instead of being applied directly. Entry and exit scripts become
 * actions through the data binding factory passed to the constructor.
 */
using System.Collections.Generic;

namespace GalsaNia.StateChart.Engine
{
    public class BasicState
    {
        private List<BasicState> substates;
        private List<Transition> transitions;
        private IAction onentryaction;
        private IAction onexitaction;
        private StateChartInterpreter sci;
        private string id;
        private BasicState parent;
        private StateType type;
        private StateProperties properties;
        private IDataBindingFactory dataBindingFactory;

        internal List<BasicState> SubStates
        {
            get { return substates; }
            set { substates = value; }
        }

        internal List<Transition> Transitions
        {
            get { return transitions; }
            set { transitions = value; }
        }

        public IAction OnEntryAction
        {
            get { return onentryaction; }
            set { onentryaction = value; }
        }

        public IAction OnExitAction
        {
            get { return onexitaction; }
            set { onexitaction = value; }
        }

        public StateType StateType
        {
            get { return type; }
            set { type = value; }
        }

        public string Id
        {
            get { return id; }
            set
            {
                // Assigning the current id again does nothing. Otherwise, once the state is
                // attached, the template's GetValidId decides the stored id, so the stored value
                // can differ from the one assigned.
                if (value != id)
                {
                    if (sci != null)
                    {
                        id = sci.StateChartTemplate.GetValidId(value);
                    }
                    else
                    {
                        id = value;
                    }
                }
            }
        }

        public StateProperties Properties
        {
            get { return properties; }
            set { properties = value; }
        }


        public StateChartInterpreter StateChart
        {
            get { return sci; }
            internal set { sci = value; }
        }

        public BasicState Parent
        {
            get { return parent; }
            internal set { parent = value; }
        }

        public bool Atomic
        {
            // A state with no children counts as atomic whatever its StateType. The interpreter
            // uses this to pick leaf states for history and snapshots.
            get { return substates.Count <= 0; }
        }



        public BasicState(IDataBindingFactory factory)
        {
            substates = new List<BasicState>();
            transitions = new List<Transition>();
            type = StateType.DEFAULT;
            this.dataBindingFactory = factory;
        }

        public void AddSubtree(BasicState subtree)
        {
            // When attached, the template performs the insertion and may adjust ids. When
            // detached, the subtree is appended unchanged and its Parent is set here.
            if (sci != null)
            {
                sci.StateChartTemplate.AddSubtree(subtree, this);
            }
            else
            {
                // add substates without changing ids
                substates.Add(subtree);
                subtree.Parent = this;
            }
        }

        /// <summary>
        /// Checks direct children first, then recurses into each child. The result is true for a
        /// state at any depth below this one, and false for this state itself.
        /// </summary>
        public virtual bool HasDescendantState(BasicState child)
        {
            //recursive
            if (substates.Contains(child))
                return true;
            foreach (BasicState state in substates)
                if (state.HasDescendantState(child))
                    return true;

            return false;
        }
        public virtual bool HasSubState(BasicState child)
        {
            if (substates.Contains(child))
                return true;
            return false;
        }

        public List<BasicState> GetSubStates()
        {
            // Returns a copy, so callers can change the list without altering the tree; the states
            // inside are the same objects.
            return new List<BasicState>(substates);
        }

        public List<Transition> GetTransitions()
        {
            return new List<Transition>(transitions);
        }

        /// <summary>
        /// Joins ids from the topmost ancestor down with dots; for example, a state B under A under
        /// Root yields Root.A.B.
        /// </summary>
        public string GetFullPath()
        {
            if (parent != null)
                return parent.GetFullPath() + "." + this.Id;
            return id;
        }

        public override string ToString()
        {
            return Id;
        }

        /// <summary>
        /// Only direct children are searched, in list order, and null is returned when none has
        /// that type.
        /// </summary>
        public BasicState GetFirstChildOfType(StateType stateType)
        {
            foreach (BasicState state in substates)
            {
                if (state.StateType == stateType)
                    return state;
            }
            return null;
        }

        internal void CollectAllTransitions(List<Transition> allTransitions)
        {
            allTransitions.AddRange(transitions);
            foreach (BasicState state in substates)
            {
                state.CollectAllTransitions(allTransitions);
            }
        }

        /// <summary>
        /// Pre-order: this state is added before its descendants.
        /// </summary>
        internal void CollectAllStates(List<BasicState> allStates)
        {
            allStates.Add(this);
            foreach (BasicState state in substates)
            {
                state.CollectAllStates(allStates);
            }
        }

        /// <summary>
        /// Depth-first, pre-order search comparing ids exactly, so the first match wins if ids
        /// repeat.
        /// </summary>
        internal BasicState GetStateByName(string name)
        {
            if (id == name)
                return this;
            foreach (BasicState state in substates)
            {
                BasicState s = state.GetStateByName(name);
                if (s != null)
                    return s;
            }
            return null;
        }

        /// <summary>
        /// Checks this state's own transitions before descending into children, in the same
        /// pre-order as GetStateByName.
        /// </summary>
        internal Transition GetTransitionByName(string name)
        {
            foreach (Transition transition in transitions)
            {
                if (transition.Id == name)
                    return transition;
            }
            foreach (BasicState state in substates)
            {
                Transition t = state.GetTransitionByName(name);
                if (t != null)
                    return t;
            }
            return null;
        }

        /// <summary>
        /// A null or empty script removes the entry action. Otherwise an existing action is updated
        /// in place rather than replaced, so holders of the old reference see the new script.
        /// </summary>
        public void SetOnEntryScript(string script)
        {
            if (string.IsNullOrEmpty(script))
            {
                this.OnEntryAction = null;
                return;
            }

            if (this.OnEntryAction == null)
            {
                this.OnEntryAction = dataBindingFactory.createActionFromScript(script);
            }
            else
            {
                this.OnEntryAction.Update(script);
            }
        }

        /// <summary>
        /// Same rules as SetOnEntryScript, applied to the exit action.
        /// </summary>
        public void SetOnExitScript(string script)
        {
            if (string.IsNullOrEmpty(script))
            {
                this.OnExitAction = null;
                return;
            }

            if (this.OnExitAction == null)
            {
                this.OnExitAction = dataBindingFactory.createActionFromScript(script);
            }
            else
            {
                this.OnExitAction.Update(script);
            }
        }


        /// <summary>
        /// Walks from this state up to the root. Because Merge never overwrites, the nearest state
        /// wins: this {color=red} under a parent {color=blue, size=2} yields color=red and size=2.
        /// </summary>
        public StateProperties CollectProperties()
        {
            StateProperties sp = new StateProperties();
            for (BasicState current = this; current != null; current = current.Parent)
            {
                sp.Merge(current.Properties);
            }
            return sp;
        }


    }
}
