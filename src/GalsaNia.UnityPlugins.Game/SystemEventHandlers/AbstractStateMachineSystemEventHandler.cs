/*
 * Provides a generic finite state machine for system event handlers, where ST identifies states
 * and ET identifies events. Subclasses register states with optional enter and exit callbacks,
 * then transitions between them, each optionally guarded by a condition. SendEvent asks the
 * current state for the first transition whose guard passes. It then runs the old state's exit
 * callback, switches state and runs the new state's enter callback. AddInitialState sets the
 * starting state but never calls its enter callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.Game.Core.Events;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.SystemEventHandlers;

namespace GalsaNia.UnityPlugins.Game.SystemEventHandlers
{
    public abstract class AbstractStateMachineSystemEventHandler<ST,ET> : AbstractSystemEventHandler
    {
        #region Public delegates

        public delegate bool SystemEventCondition();

        #endregion

        #region Private sub classes

        private class SystemEventState
        {
            #region Private members

            private Action _onEnter;
            private Action _onExit;

            private Dictionary<ET, List<SystemEventTransition>> _events;

            #endregion

            #region Public methods

            public SystemEventState( Action onEnter, Action onExit )
            {
                _onEnter = onEnter;
                _onExit = onExit;

                _events = new Dictionary<ET, List<SystemEventTransition>>();
            }

            public void Enter(){ if( _onEnter != null ) _onEnter(); }
            public void Exit() { if( _onExit != null ) _onExit(); }

            public void AddTransition( ET evt, ST target, SystemEventCondition condition )
            {
                if( !_events.ContainsKey( evt ) ) _events.Add( evt, new List<SystemEventTransition>() );

                _events[ evt ].Add( new SystemEventTransition( target, condition ) );
            }

            /// <summary>
            /// Transitions for an event are tried in the order they were added, and the first whose
            /// condition passes wins. For example, a guarded transition added before an unguarded
            /// one takes priority whenever its guard is true. Returns false with default ST when
            /// the event is unknown or no guard passes.
            /// </summary>
            public bool SendEvent( ET evt, out ST newTargetState )
            {
                if( _events.ContainsKey( evt ) )
                {
                    foreach( var transition in _events[ evt ] )
                    {
                        if( transition.MayTakeTransition() )
                        {                                
                            newTargetState = transition.TargetState;

                            return true;
                        }
                    }
                }

                newTargetState = default( ST );

                return false;
            }

            #endregion
        }

        private class SystemEventTransition
        {
            #region Private members

            private SystemEventCondition _condition;

            private ST _targetState;

            #endregion

            #region Public properties

            public ST TargetState { get { return _targetState; } }

            #endregion

            #region Public methods

            public SystemEventTransition( ST target,  SystemEventCondition condition )
            {
                _targetState = target;
                _condition = condition;
            }

            public bool MayTakeTransition()
            {
                // A transition registered without a condition can always be taken.
                if( _condition == null ) return true;
                return _condition();
            }

            #endregion
        }

        #endregion
        
        #region Private members

        private ST _currentState;

        private Dictionary<ST, SystemEventState> _states = new Dictionary<ST, SystemEventState>();

        #endregion

        #region Protected properties

        protected ST CurrentState { get { return _currentState; } }

        #endregion

        #region Protected methods

        /// <summary>
        /// Sets the current state without running its enter callback. Registering the same state
        /// again throws from Dictionary.Add.
        /// </summary>
        protected void AddInitialState( ST state, Action stateEnter = null, Action stateExit = null )
        {
            _currentState = state;            
            AddState( state, stateEnter, stateExit );
        }

        protected void AddState( ST state, Action stateEnter = null, Action stateExit = null )
        {
            _states.Add( state, new SystemEventState( stateEnter, stateExit ) );
        }

        /// <summary>
        /// The source state must already be registered, otherwise the dictionary lookup throws
        /// KeyNotFoundException.
        /// </summary>
        protected void AddTransition( ST from, ET evt, ST to, SystemEventCondition condition = null )
        {
            _states[from].AddTransition( evt, to, condition );
        }

        protected void SendEvent(ET evt)
        {
            ST newState;

            // An event with no applicable transition is ignored without any effect; the current
            // state must be registered or the lookup throws.
            if (_states[_currentState].SendEvent(evt, out newState))
            {
                UnityEngine.Debug.Log("[State] Transition from " + _currentState.ToString() + " to " + newState.ToString());

                // Exit runs while _currentState still names the old state, then Enter runs on the
                // new one; a transition to the same state runs its exit and enter again.
                _states[_currentState].Exit();
                _currentState = newState;
                _states[_currentState].Enter();
            }
        }

        #endregion
    }
}
