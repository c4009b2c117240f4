/*
 * Runs a statechart template. It keeps the set of active states, enters and exits states in
 * hierarchy order, and fires Messenger events for each change. Events sent through SendEvent are
 * queued and offered to the active states depth first, innermost first. A matching transition
 * calls TakeTransition, which exits states up to the common ancestor, runs the transition action,
 * then enters the targets and follows initial and eventless transitions. Exiting a state records
 * its active children in histories so a later transition into a history state can restore them.
 * Scripts and guards run in the IDataBinding data model with merged state properties, and
 * executionBlock suppresses actions while stopping or restoring.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GalsaNia.StateChart.Engine
{
    public class StateChartInterpreter
    {
        public InstanceId InstanceId { get; private set; }

        /// <summary>
        /// Registers itself as the template's interpreter. InstanceId stays null until
        /// StartInstance, and that null is what StartInstance checks to reject a second start.
        /// </summary>
        public StateChartInterpreter(IDataBinding dm, StateChartTemplate statechart)
        {
            this.activeStates = new List<BasicState>();
            this.eventqueues = new Queue<QueuedEvent>();
            this.eventHandler = new Messenger();
            this.histories = new Dictionary<BasicState, List<BasicState>>();
            this.datamodel = dm;
            this.sct = statechart;
            sct.Interpreter = this;
            executionBlock = false;
        }


        /// <summary>
        /// Matches by id against active states only, so with repeated ids any active state with
        /// that id gives true.
        /// </summary>
        public bool IsInState(string name)
        {
            foreach (BasicState state in activeStates)
            {
                if (state.Id == name)
                    return true;
            }
            return false;
        }

        public bool IsInState(BasicState state)
        {
            return activeStates.Contains(state);
        }

        public Messenger GetMessenger()
        {
            return eventHandler;
        }

        public void Stop()
        {
            // executionBlock is set while tearing down, so the exit actions of the deactivated
            // states are not executed. Only the last active top-level state found is deactivated,
            // its descendants before itself.
            executionBlock = true;
            BasicState active = null;
            foreach (BasicState state in this.StateChartTemplate.StateChartRoot.States)
            {
                if (IsActive(state))
                    active = state;
            }
            if (active != null)
            {
                DeactivateSubstates(active);
                Deactivate(active);
            }

            // reset states
            histories.Clear();
            executionBlock = false;

            if (datamodel != null)
            {
                datamodel.StopInstance(this.InstanceId);
            }
            // Clearing InstanceId lets StartInstance be called again. Since the data model is
            // cleared too, a new one has to be assigned through DataModel before that call.
            this.InstanceId = null;
            datamodel = null;
        }

        public void ResetHistory()
        {
            histories.Clear();
        }

        public bool IsActive(BasicState state)
        {
            if (state == null)
                return false;

            return this.IsInState(state);
        }

        /// <summary>
        /// Records, for a state about to be exited, which states its history child should restore.
        /// A shallow history child is preferred over a deep one, and a state without either records
        /// nothing.
        /// </summary>
        private void SnapHistory(BasicState state)
        {
            if (!IsActive(state))
            {
                return;
            }

            BasicState history = state.GetFirstChildOfType(StateType.SHALLOW_HISTORY);

            if (history == null)
                history = state.GetFirstChildOfType(StateType.DEEP_HISTORY);

            if (history == null)
                return;

            List<BasicState> snap = new List<BasicState>();

            // Deep history keeps the active atomic DEFAULT or FINAL leaves anywhere below the
            // state; shallow history keeps only the active direct children.
            if (history.StateType == StateType.DEEP_HISTORY)
            {
                CollectActiveAtomicSubstateIds(state, ref snap);
            }
            else if (history.StateType == StateType.SHALLOW_HISTORY)
            {
                foreach (BasicState substate in state.SubStates)
                {
                    if ((substate != null) && IsActive(substate))
                    {
                        snap.Add(substate);
                    }
                }
            }
            // An empty snapshot is stored as null so CheckTransitions falls back to the history
            // state's own transitions.
            if (snap.Count == 0)
            {
                histories[history] = null;
                return;
            }
            histories[history] = snap;
        }

        /// <summary>
        /// Descends only through active children and stops at active atomic DEFAULT or FINAL
        /// states; an active atomic state of another type adds nothing. The ref list is never
        /// reassigned, so results land in the caller's list.
        /// </summary>
        private void CollectActiveAtomicSubstateIds(BasicState state, ref List<BasicState> snap)
        {
            foreach (BasicState substate in state.SubStates)
            {
                if (substate != null && IsActive(substate))
                {
                    if (substate.Atomic
                        && (substate.StateType == StateType.DEFAULT
                            || substate.StateType == StateType.FINAL))
                    {
                        snap.Add(substate);
                        continue;
                    }
                    CollectActiveAtomicSubstateIds(substate, ref snap);
                }
            }
        }

        /// <summary>
        /// Exits every active descendant of the state, innermost first, taking a history snapshot
        /// for each child before it is exited. The state itself stays active.
        /// </summary>
        private void DeactivateSubstates(BasicState state)
        {
            // In a parallel state, all regions are snapshotted and emptied first, and only then
            // are the region states themselves exited. This way no region is exited while another
            // still has active descendants.
            if (state.StateType == StateType.PARALLEL)
            {
                if (state.SubStates != null)
                {
                    foreach (BasicState substate in state.SubStates)
                    {
                        if (substate != null)
                        {
                            SnapHistory(substate);
                            DeactivateSubstates(substate);
                        }
                    }
                    foreach (BasicState substate in state.SubStates)
                    {
                        if (substate != null)
                        {
                            Deactivate(substate);
                        }
                    }
                }
            }
            else
            {
                if (state.SubStates != null)
                {
                    // For a compound state the children are handled one by one. Deactivate skips
                    // inactive children, so only the active branch runs exit actions.
                    for (int i = 0; i < state.SubStates.Count; i++)
                    {
                        if (state.SubStates[i] != null)
                        {
                            SnapHistory(state.SubStates[i]);
                            DeactivateSubstates(state.SubStates[i]);
                            Deactivate(state.SubStates[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An inactive state is ignored. Otherwise the state is removed from the active set and
        /// listeners are notified before its exit action runs.
        /// </summary>
        private void Deactivate(BasicState state)
        {
            if (!IsActive(state))
                return;

            StateDeactivated(state);
            OnDeactivated(state);
        }

        private void OnDeactivated(BasicState state)
        {
            ExecuteExecutableContent(state.OnExitAction, null, state.CollectProperties());
        }

        private void Activate(BasicState state)
        {
            // Ancestors are activated first, so entry actions run from the outermost state inward.
            if (state.Parent != null && !IsActive(state.Parent))
            {
                Activate(state.Parent);
            }

            // Needed because activating a parallel parent already activates all of its regions,
            // which can include this state.
            if (IsActive(state))
                return;


            StateActivated(state);
            OnActivated(state);
        }

        /// <summary>
        /// A FINAL state is final when active. A parallel state is final when every region is
        /// final, which holds trivially when it has no regions. Any other state is final when one
        /// of its direct children is an active FINAL state.
        /// </summary>
        private bool IsInFinalState(BasicState state)
        {
            if (state.StateType == StateType.FINAL && IsActive(state))
            {
                return true;
            }
            else if (state.StateType == StateType.PARALLEL)
            {
                bool allchildrenfinal = true;
                foreach (BasicState child in state.SubStates)
                {
                    if (!IsInFinalState(child))
                    {
                        allchildrenfinal = false;
                        break;
                    }
                }
                if (allchildrenfinal)
                    return true;
                else
                    return false;
            }
            else
            {
                bool anychildfinal = false;
                foreach (BasicState child in state.SubStates)
                {
                    if (child.StateType == StateType.FINAL && IsActive(child))
                    {
                        anychildfinal = true;
                        break;
                    }
                }
                if (anychildfinal)
                    return true;
                else
                    return false;
            }
        }

        private void OnActivated(BasicState state)
        {
            // Runs the entry action with merged properties first, then handles done events, then
            // activates parallel regions.
            ExecuteExecutableContent(state.OnEntryAction, null, state.CollectProperties());

            // An active FINAL state announces that its parent finished by sending the parent id
            // plus .Done, e.g. Load.Done. When the grandparent is parallel and all its regions are
            // now final, the grandparent's done event follows. SendEvent queues both behind the
            // event currently being processed.
            if (state.StateType == StateType.FINAL)
            {
                if (state.Parent != null)
                {
                    SendEvent(state.Parent.Id + ".Done", null); // custom done event
                    BasicState parent = state.Parent.Parent;
                    if (parent != null && parent.StateType == StateType.PARALLEL)
                    {
                        bool allsubstatesfinal = true;
                        for (int i = 0; i < parent.SubStates.Count; i++)
                        {
                            if (!IsInFinalState(parent.SubStates[i]))
                            {
                                allsubstatesfinal = false;
                                break;
                            }
                        }
                        if (allsubstatesfinal)
                        {
                            SendEvent(parent.Id + ".Done", null); // ECMA done event.state.id
                        }
                    }
                }
                else
                {
                    // A FINAL state without a parent ends the whole run.
                    Stop();
                }
            }
            ActivateSubstates(state);
        }

        /// <summary>
        /// Follows initial transitions downward. A parallel state recurses into every region, and a
        /// compound state with no active child takes the transitions of its first INITIAL child.
        /// The INITIAL state itself is not activated; its transitions lead to the real default
        /// child.
        /// </summary>
        private void ActivateInitial(BasicState state)
        {
            if (state.StateType == StateType.PARALLEL)
            {
                foreach (BasicState child in state.SubStates)
                {
                    if (child != null)
                    {
                        ActivateInitial(child);
                    }
                }
            }
            else
            {
                // No Substates are active (as Hierarchy is not a parallel one) ---> look for and activate initial child
                bool allSubStatesInactive = true;
                for (int i = 0; i < state.SubStates.Count; i++)
                {
                    if (IsActive(state.SubStates[i]))
                    {
                        allSubStatesInactive = false;
                        break;
                    }
                }

                if (allSubStatesInactive)
                {
                    // The compound State called Activate uses an AND relation between the substates: ALL substates need to be active, and no more than one substate can be active!
                    //            => that's why we do not have to consider activated substates and can just activate the initial state (as it will activate all it's parents and substates afterwards) 
                    BasicState initialChild = state.GetFirstChildOfType(StateType.INITIAL);
                    if (initialChild != null)
                    {
                        CheckTransitions(initialChild, null, null);
                    }
                }
            }
        }
        /// <summary>
        /// Only parallel states enter children here: all regions first, then their nested regions.
        /// Compound states get their child through ActivateInitial or a transition.
        /// </summary>
        private void ActivateSubstates(BasicState state)
        {
            // Activate all active child states
            if (state.StateType == StateType.PARALLEL)
            {
                foreach (BasicState child in state.SubStates)
                {
                    if (child != null)
                    {
                        Activate(child);
                    }
                }
                foreach (BasicState child in state.SubStates)
                {
                    if (child != null)
                    {
                        ActivateSubstates(child);
                    }
                }
            }
        }


        /// <summary>
        /// Offers the event to active children first, in list order, and falls back to this state's
        /// transitions only when no descendant took one, so the innermost active state wins. Once
        /// any child takes a transition, the remaining siblings, parallel regions included, do not
        /// see this event.
        /// </summary>
        private bool HandleEvent(BasicState state, string eventstring, object eventdata)
        {
            if (!IsActive(state))
            {
                return false;
            }

            if (state.SubStates != null)
            {
                for (int i = 0; i < state.SubStates.Count; i++)
                {
                    if (state.SubStates[i] != null && HandleEvent(state.SubStates[i], eventstring, eventdata))
                    {
                        return true;
                    }
                }
            }

            return CheckTransitions(state, eventstring, eventdata);
        }


        /// <summary>
        /// A transition with no event string matches any call, including the null event used after
        /// activation, as long as its condition holds. The condition sees only the start state's
        /// own properties, not merged ones.
        /// </summary>
        private bool MatchesEvent(Transition t, string eventstring, object _eventdata)
        {
            // evaluate transitions in "document order" (order of definition) 
            if (!string.IsNullOrEmpty(t.EventString))
            {
                return MatchEventStrings(t.EventString, eventstring) && (t.Condition == null || EvaluateCondition(t.Condition, _eventdata, t.StartState.Properties));
            }
            else
            {
                return (t.Condition == null || EvaluateCondition(t.Condition, _eventdata, t.StartState.Properties));
            }
        }


        private bool MatchEventStrings(string transitionEventString, string eventString)
        {
            // A null or empty event never matches, so transitions with an event string are skipped
            // when eventless transitions are checked.
            if (string.IsNullOrEmpty(eventString))
                return false;

            // escape string for use in regex (readd escape for our wildcards)
            string regex = "^" + Regex.Escape(transitionEventString).Replace("\\*", ".*").Replace("\\?", ".") + "$";  // special char: "*", "."

            // The pattern is escaped, then * is reopened as any run of characters and ? as one
            // character. For example, door.* becomes ^door\..*$, which matches DOOR.open because
            // matching ignores case.
            Regex re = new Regex(regex, RegexOptions.IgnoreCase);
            return re.IsMatch(eventString);
        }


        /// <summary>
        /// Throws if this interpreter already has an instance. The data model starts the instance
        /// before any entry action runs, and histories are emptied. The root's initial state is
        /// activated with its ancestors, initial children are followed downward, and the state's
        /// eventless transitions are checked last.
        /// </summary>
        public void StartInstance(InstanceId instance)
        {
            if (this.InstanceId != null)
                throw new Exception("Statechart " + instance.ToString() + " is already started");

            this.InstanceId = instance;

            datamodel.StartInstance(instance);

            // History states should be empty at the beginning
            histories.Clear();

            BasicState state = sct.StateChartRoot.InitialState;
            if (state != null)
            {
                Activate(state);
                // activate all initial states
                ActivateInitial(state);
                CheckTransitions(state, null, null);
            }
        }

        /// <summary>
        /// Restores a saved configuration. historyIds maps each history state id to the ids of the
        /// states it should restore, and each state in targets is re-entered.
        /// </summary>
        public void StartInstance(InstanceId instance, List<BasicState> targets, Dictionary<string, List<string>> historyIds)
        {
            if (this.InstanceId != null)
                throw new Exception("Statechart " + instance.ToString() + " is already started");

            this.InstanceId = instance;

            datamodel.StartInstance(instance);

            // History states should be empty at the beginning
            histories.Clear();
            foreach (string historyStateId in historyIds.Keys)
            {
                BasicState historystate = sct.GetStateByName(historyStateId);
                histories.Add(historystate, new List<BasicState>());
                List<BasicState> targetstates = histories[historystate];
                List<string> historyTargetStateIds = historyIds[historyStateId];
                foreach (string targetId in historyTargetStateIds)
                {
                    targetstates.Add(sct.GetStateByName(targetId));
                }
            }

            foreach (BasicState state in targets)
            {
                // Entry actions are suppressed only while the saved state and its ancestors are
                // activated. Initial children and eventless transitions reached afterwards run
                // their actions normally.
                executionBlock = true;
                Activate(state);
                executionBlock = false;
                // activate all initial states
                ActivateInitial(state);
                CheckTransitions(state, null, null);
            }
        }

        /// <summary>
        /// Resolves every id before starting and throws StateUnknownException for the first unknown
        /// one, so no state is activated when an id is unknown.
        /// </summary>
        public void StartInstance(InstanceId instance, List<string> targetIds, Dictionary<string, List<string>> historyIds)
        {
            List<BasicState> targets = new List<BasicState>();
            foreach (string targetId in targetIds)
            {
                BasicState state = this.StateChartTemplate.GetStateByName(targetId);
                if (state == null)
                    throw new StateUnknownException(this, targetId, instance);
                targets.Add(state);
            }

            StartInstance(instance, targets, historyIds);
        }

        /// <summary>
        /// Together with SnapHistoryIds, this yields the arguments StartInstance needs to restore
        /// the current configuration.
        /// </summary>
        public List<string> SnapStateIds()
        {
            List<string> result = new List<string>();
            List<BasicState> states = SnapStates();
            foreach (BasicState state in states)
            {
                result.Add(state.Id);
            }
            return result;
        }

        public Dictionary<string, List<string>> SnapHistoryIds()
        {
            Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();
            Dictionary<BasicState, List<BasicState>> snaps = histories;
            foreach (BasicState historyState in snaps.Keys)
            {
                List<string> v = new List<string>();
                // A history recorded as null becomes an empty list of ids.
                if (snaps[historyState] != null)
                {
                    foreach (BasicState state in snaps[historyState])
                    {
                        v.Add(state.Id);
                    }
                }
                result[historyState.Id] = v;
            }
            return result;
        }

        /// <summary>
        /// Collects active leaves under each child of the root, the same way deep history does, so
        /// only atomic DEFAULT or FINAL states are returned.
        /// </summary>
        public List<BasicState> SnapStates()
        {
            List<BasicState> snap = new List<BasicState>();
            foreach (BasicState substate in this.StateChartTemplate.StateChartRoot.GetSubStates())
            {
                if (substate != null && IsActive(substate))
                {
                    if (substate.Atomic
                        && (substate.StateType == StateType.DEFAULT
                            || substate.StateType == StateType.FINAL))
                    {
                        snap.Add(substate);
                        continue;
                    }
                    CollectActiveAtomicSubstateIds(substate, ref snap);
                }
            }
            return snap;
        }

        /// <summary>
        /// Events are processed run-to-completion under a lock on the queue, and only the call that
        /// finds the queue empty processes it. A send made during processing on the same thread,
        /// such as a done event from an entry action, re-enters the lock, sees more than one entry
        /// and only enqueues; the outer loop handles it next.
        /// </summary>
        public void SendEvent(string eventstring, object eventdata)
        {
            QueuedEvent queuedevent;
            queuedevent.eventstring = eventstring;
            queuedevent._eventdata = eventdata;

            lock (eventqueues)
            {
                eventqueues.Enqueue(queuedevent);
                if (eventqueues.Count == 1)
                {
                    // only one top level event:
                    // Send until last event has been processed:
                    try
                    {
                        while (eventqueues.Count > 0)
                        {
                            // The event stays queued until handled, so the count never drops to
                            // one during processing and nested sends keep queuing.
                            queuedevent = eventqueues.Peek();

                            bool transitionfound = false;
                            // Top-level states are tried in order until one of them takes a
                            // transition.
                            for (int i = 0; i < sct.StateChartRoot.States.Count && !transitionfound; i++)
                            {
                                if (sct.StateChartRoot.States[i] != null)
                                {
                                    BasicState state = sct.StateChartRoot.States[i];
                                    if (HandleEvent(state, queuedevent.eventstring, queuedevent._eventdata))
                                    {
                                        transitionfound = true;
                                    }
                                }
                            }
                            eventqueues.Dequeue();
                        }
                    }
                    finally
                    {
                        // Clearing in finally leaves the queue empty even if a handler throws, so
                        // the next SendEvent starts processing again.
                        eventqueues.Clear();
                    }
                }
                // else another event chain is already being processed!
            }
        }

        /// <summary>
        /// Exits states, runs the action, then enters the targets. parent is the lowest state that
        /// is or contains every target, and parent2 the lowest that is or contains both the source
        /// and parent. For siblings S1 and S2 under P, parent is S2 and parent2 is P, so P's
        /// children are exited while P stays active and S2 is entered.
        /// </summary>
        internal void TakeTransition(BasicState state, List<BasicState> targets, IAction action, object eventdata)
        {
            // find lowest level compound state whith are parent of every target state EXCEPT if source is target or child
            BasicState parent = FindCommonParent(targets, targets[0]);

            // and between start state (from)
            List<BasicState> states = new List<BasicState>();
            states.Add(state);
            states.Add(parent);
            BasicState parent2 = FindCommonParent(states, state);

            // deactivate to start state
            if (parent2 == null)
            {
                // deactivate everything

                BasicState a = null;
                // With no common ancestor, the active top-level state is exited completely, with
                // its history recorded, before the targets are entered.
                foreach (BasicState s in sct.StateChartRoot.States)
                {
                    if (IsActive(s))
                        a = s;
                }

                if (a == null) // There is no active top-level state -->  we are probably running into a transition from FINAL State which can be triggered several times!
                    return;

                SnapHistory(a);
                DeactivateSubstates(a);
                Deactivate(a);
            }
            else if (targets.Count == 1 && targets[0] == parent2)
            {
                // No compound transition
                // first two are not actually needed but bugfix if they are not set...
                SnapHistory(parent2);
                // When the single target is the common ancestor itself, as in a transition from a
                // child to its parent, the ancestor is exited and re-entered, so its exit and
                // entry actions both run.
                DeactivateSubstates(parent2);
                Deactivate(parent2);
            }
            else
            {
                // Otherwise the common ancestor stays active and only its descendants are exited.
                // A transition from S to its own child leaves S active and runs no exit or entry
                // action for S.
                DeactivateSubstates(parent2);
            }

            if (action != null)
            {
                // The action runs after all exit actions and before any entry action, using the
                // source state's merged properties.
                ExecuteExecutableContent(action, eventdata, state.CollectProperties());
            }

            // we also need to check third option: History state in that state itself    ---> this is  handled implicitly in CheckTransitions
            foreach (BasicState s in targets)
            {
                // Each target is entered with its ancestors, then its initial children, then its
                // eventless transitions, which may chain further transitions.
                Activate(s);
                ActivateInitial(s);
                CheckTransitions(s, null, null);
            }
        }

        /// <summary>
        /// Starting at suggestion, climbs through parents until one is or contains every listed
        /// state. Returns null once the climb passes a state without a parent.
        /// </summary>
        private BasicState FindCommonParent(List<BasicState> states, BasicState suggestion)
        {
            if (suggestion == null)
                return null;

            foreach (BasicState state in states)
            {
                if (suggestion.HasDescendantState(state) == false
                    && state != suggestion)
                    return FindCommonParent(states, suggestion.Parent);
            }
            return suggestion;
        }

        internal void StateDeactivated(BasicState state)
        {
            // Only updates the active list and notifies listeners; entry and exit actions and
            // their ordering come from Activate and Deactivate.
            activeStates.Remove(state);
            eventHandler.FireStateDeactivated(state, this.InstanceId);
        }

        internal void StateActivated(BasicState state)
        {
            activeStates.Add(state);
            eventHandler.FireStateActivated(state, this.InstanceId);
        }


        internal void ExecuteExecutableContent(IAction action, object _eventdata, StateProperties properties)
        {
            // Nothing runs while executionBlock is set. The properties are installed on the data
            // model only for the duration of the action.
            if (executionBlock)
                return;

            if (action == null)
                return;
            datamodel.SetStateProperties(properties);
            datamodel.ExecuteAction(action, _eventdata, this.InstanceId);
            datamodel.RemoveStateProperties();
        }


        /// <summary>
        /// Unlike actions, conditions are evaluated even while executionBlock is set.
        /// </summary>
        internal bool EvaluateCondition(ICondition condition, object _eventdata, StateProperties properties)
        {
            datamodel.SetStateProperties(properties);
            bool result = datamodel.EvaluateCondition(condition, _eventdata, this.InstanceId);
            datamodel.RemoveStateProperties();
            return result;
        }


        /// <summary>
        /// Checks whether a transition can be taken based on the event and maybe a condition.
        /// Should be called after a state has been activated and its children as well to check
        /// transitions with empty eventid strings.
        /// </summary>
        /// <returns>True if transition was taken, false otherwise</returns>
        internal bool CheckTransitions(BasicState state, string eventstring, object eventdata)
        {
            // check for History state
            if (state.StateType == StateType.DEEP_HISTORY || state.StateType == StateType.SHALLOW_HISTORY)
            {
                // A history state with a non-empty snapshot transitions straight to the recorded
                // states, and the snapshot is kept for reuse. Without one, the history state's own
                // transitions act as its default.
                if (histories.ContainsKey(state))
                {
                    List<BasicState> snap = histories[state];
                    if (snap != null && snap.Count > 0)
                    {
                        TakeTransition(state, snap, null, null);
                        // no need to reset history until restored
                        return true;
                    }
                }
            }

            List<Transition> transitions = state.Transitions;

            // The first matching transition in list order is taken, so earlier transitions take
            // precedence.
            for (int i = 0; i < transitions.Count; i++)
            {
                if (MatchesEvent(transitions[i], eventstring, eventdata))
                {
                    // take the transition
                    TakeTransition(state, transitions[i].TargetStates, transitions[i].TransitionAction, eventdata);

                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Listeners are called synchronously on the thread that changes the state. Activation is
        /// reported before the entry action runs, and deactivation before the exit action.
        /// </summary>
        public class Messenger
        {
            public delegate void StateEventHandler(object sender, StateEventArgs args);

            public event StateEventHandler StateActivated;
            public event StateEventHandler StateDeactivated;

            public void FireStateActivated(BasicState state, InstanceId instance)
            {
                if (StateActivated != null)
                    StateActivated(this, new StateEventArgs(state, instance));
            }
            public void FireStateDeactivated(BasicState state, InstanceId instance)
            {
                if (StateDeactivated != null)
                    StateDeactivated(this, new StateEventArgs(state, instance));
            }

            public class StateEventArgs : EventArgs
            {
                public StateEventArgs(BasicState state, InstanceId instance)
                {
                    this.State = state;
                    this.Instance = instance;
                }

                private BasicState state;
                private InstanceId instance;

                public InstanceId Instance
                {
                    get { return instance; }
                    set { instance = value; }
                }

                public BasicState State
                {
                    get { return state; }
                    set { state = value; }
                }
            }
        }

        /// <summary>
        /// The current configuration in activation order; IsInState scans it linearly.
        /// </summary>
        private List<BasicState> activeStates;
        private Queue<QueuedEvent> eventqueues;
        private Messenger eventHandler;
        /// <summary>
        /// Maps each history state to the states it restores; a null value means nothing was active
        /// when its parent was exited.
        /// </summary>
        private Dictionary<BasicState, List<BasicState>> histories;

        // interpreter for action and condition expressions
        private IDataBinding datamodel;
        // statechart
        private StateChartTemplate sct;
        public StateChartTemplate StateChartTemplate { get { return sct; } }
        public IDataBinding DataModel
        {
            get { return datamodel; }
            set { datamodel = value; }
        }

        /// <summary>
        /// When true, ExecuteExecutableContent skips actions. It is set during Stop and while
        /// restoring states in StartInstance.
        /// </summary>
        private bool executionBlock = false;
        /// <summary>
        /// One pending event: the name matched against transition patterns, and the data passed to
        /// actions and conditions.
        /// </summary>
        private struct QueuedEvent
        {
            public string eventstring;
            public object _eventdata;
        }
    }

}
