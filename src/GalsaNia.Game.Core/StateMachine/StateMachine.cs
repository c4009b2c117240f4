using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.StateMachine
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A finite state machine.
    /// </summary>
    public class StateMachine
    {
        /// <summary>
        /// A struct for execution within the transition table.
        /// </summary>
        private struct STS
        {
            /// <summary>
            /// Previous state.
            /// </summary>
            public IState From;

            /// <summary>
            /// Following state.
            /// </summary>
            public IState To;

            /// <summary>
            /// Firing transition.
            /// </summary>
            public ITransition Transition;

            /// <summary>
            /// A struct for execution within the transition table.
            /// </summary>
            public STS(IState from, ITransition transition, IState to)
            {
                // default(STS) has all fields null. It marks both "no transition found" in _GetSTS
                // and "no transition running" in Update.
                From = from;
                To = to;
                Transition = transition;
            }
        }

        /// <summary>
        /// Indicates the machine's change.
        /// </summary>
        public enum MachineStatus
        {
            /// <summary>
            /// No status available.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Machine is in states.
            /// </summary>
            State = 1,
            /// <summary>
            /// Machine is in transitions.
            /// </summary>
            Transition = 2,
        }

        /// <summary>
        /// Status of transition execution.
        /// </summary>
        public enum TransitionStatus
        {
            /// <summary>
            /// No status available.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Transition has started executing.
            /// </summary>
            Begin = 1,
            /// <summary>
            /// Transition is currently executing.
            /// </summary>
            Busy = 2,
            /// <summary>
            /// Transition has finished executing, but no
            /// state change has occured.
            /// </summary>
            Done = 3,
        }

        private MachineStatus _status;
        private IState _current;
        private STS _currentSTS;
        /// <summary>
        /// Lookups scan this list linearly, matching on the (From, To) pair.
        /// </summary>
        private List<STS> _transitions = new List<STS>();

        /// <summary>
        /// Gets the status of this sequence.
        /// </summary>
        public MachineStatus Status
        {
            get
            {
                return _status;
            }
        }

        /// <summary>
        /// Invoked with the previous and the new state after a state change.
        /// </summary>
        public EventUtil<Action<IState, IState>> OnStateChanged = new EventUtil<Action<IState, IState>>();

        /// <summary>
        /// Gets the current state.
        /// </summary>
        public IState Current
        {
            get
            {
                return _current;
            }
        }

        /// <summary>
        /// Constructs this state machine with specified start-up state.
        /// </summary>
        /// <param name="start"></param>
        public StateMachine(IState start)
        {

            // The start state is not entered here; OnEnter and the State status wait for Start,
            // and Status is Unknown until then.
            _current = start;
        }

        /// <summary>
        /// Adds a transition, unless one between the two states already exists.
        /// </summary>
        /// <param name="from">Previous state.</param>
        /// <param name="transition">Transition.</param>
        /// <param name="to">Following state.</param>
        /// <returns>always 0</returns>
        /// <exception cref="System.NullReferenceException">If a parameter is null.</exception>
        public int AddTransition(IState from, ITransition transition, IState to)
        {
            // Null is rejected because a null Transition is what marks a missing entry.
            if (from == null || transition == null || to == null)
                throw new NullReferenceException();

            // At most one transition exists per ordered pair of states; a later one for the same
            // pair is ignored.
            if (_GetSTS(from, to).Transition == null)
                _transitions.Add(new STS(from, transition, to));

            return 0;
        }

        /// <summary>
        /// Starts the machine with current state.
        /// </summary>
        /// <returns>status</returns>
        public bool Start()
        {
            // Without a start state the machine cannot run, so nothing is entered and false is
            // returned.
            if (_current == null)
                return false;

            _current.OnEnter();
            _status = MachineStatus.State;

            return true;
        }

        /// <summary>
        /// Input to trigger a new state.
        /// </summary>
        /// <param name="destination">Requested state.</param>
        /// <returns>always 0</returns>
        public int Input(IState destination)
        {
            // With no transition from the current state to destination, the request is ignored.
            // While a transition runs, _current is still the old state, so a further Input looks
            // up from it, can call OnExit again, and replaces the running transition.
            STS sts = _GetSTS(_current, destination);

            if (sts.Transition != null)
            {
                // The old state exits before the transition starts. The target's OnEnter only runs
                // once the transition reports Done.
                _current.OnExit();
                _currentSTS = sts;
                _currentSTS.Transition.Start();
                _status = MachineStatus.Transition;
            }

            return 0;
        }

        /// <summary>
        /// Updates the machine. This needs to be call regularly.
        /// </summary>
        public virtual void Update()
        {
            if (_status == MachineStatus.Transition)
            {
                // _ChangeState resets _currentSTS to default, so this check stops updates once a
                // transition has completed.
                if (!_currentSTS.Equals(default(STS)))
                {
                    // Update runs before GetStatus, so the status reflects this call. Done
                    // switches the state within the same Update.
                    _currentSTS.Transition.Update();

                    if (_currentSTS.Transition.GetStatus() == TransitionStatus.Begin)
                    {
                        _TransitionBegin();
                    }
                    else if (_currentSTS.Transition.GetStatus() == TransitionStatus.Busy)
                    {
                        _TransitionBusy();
                    }
                    else if (_currentSTS.Transition.GetStatus() == TransitionStatus.Done)
                    {
                        _TransitionDone();
                    }
                }
            }
        }

        /// <summary>
        /// What to do if a transition begins.
        /// </summary>
        private void _TransitionBegin()
        {
        }

        /// <summary>
        /// What to do if a transition is busy.
        /// </summary>
        private void _TransitionBusy()
        {
        }

        /// <summary>
        /// What to do if a transition has done. You most likely want to change the state.
        /// </summary>
        private void _TransitionDone()
        {
            _ChangeState(_currentSTS);
        }

        /// <summary>
        /// Returns the corresponding STS for two states.
        /// </summary>
        /// <param name="from">Previous state.</param>
        /// <param name="to">Following state.</param>
        /// <returns>the corresponding STS.</returns>
        private STS _GetSTS(IState from, IState to)
        {
            // Find returns default(STS) when nothing matches; callers test Transition for null.
            // States are compared by reference.
            return _transitions.Find(delegate(STS s) { return s.From == from && s.To == to; });
        }

        /// <summary>
        /// Change to state specified in STS.
        /// </summary>
        /// <param name="sts">Transition container which states to change.</param>
        private void _ChangeState(STS sts)
        {
            // Save previous state (for events only)
            IState prevState = _current;

            // Current is already the new state before OnEnter runs and before the event fires.
            // Listener exceptions are caught by EventUtil.
            _current = sts.To;
            _current.OnEnter();

            // Clear STS for next transition
            _currentSTS = default(STS);

            // Invoke event
            OnStateChanged.Invoke(prevState, _current);
        }
    }
}
