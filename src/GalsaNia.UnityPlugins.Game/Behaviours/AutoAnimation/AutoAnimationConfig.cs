/*
 * Holds the list of visual states and answers lookups by state or animation name; searches run in
 * list order, so the first match wins. FindTransition runs a breadth-first search over the states'
 * transition items to build a path of animations between two states. Copy and Merge build
 * per-object configs from shared ones by copying states and items. UpdateTime advances the timers
 * of every item in every state.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation
{
    /// <summary>
    /// The visual states and animations of an auto animated object.
    /// </summary>
    public class AutoAnimationConfig : ScriptableObject
    {
        public List<AutoAnimationState> states = new List<AutoAnimationState>();

        public List<AutoAnimationState> States { get { return states; } }

        public AutoAnimationState GetState(string stateName)
        {
            // Names are compared exactly, and with duplicate names only the first state is found.
            return states.Find(state => state.name == stateName);
        }

        public bool HasState(string stateName)
        {
            return GetState(stateName) != null;
        }

        public AutoAnimationItem GetAnimation(string animationName)
        {
            foreach (AutoAnimationState state in states)
            {
                // Within a state the search order is specials, then idles, then transitions, as
                // given by AutoAnimationState.Animations.
                AutoAnimationItem item = state.GetAnimation(animationName);
                if (item != null)
                    return item;
            }
            return null;
        }

        public bool HasAnimation(string animationName)
        {
            return GetAnimation(animationName) != null;
        }

        public string GetStateNameContainingAnimation(string animationName)
        {
            AutoAnimationState state = states.Find(s => s.HasAnimation(animationName));
            return state != null ? state.name : null;
        }

        /// <summary>
        /// Finds the shortest chain of transition animations leading from one state to another, or null.
        /// </summary>
        public AutoAnimationItem[] FindTransition(string fromState, string toState)
        {
            Dictionary<string, AutoAnimationTransitionItem> reachedBy = new Dictionary<string, AutoAnimationTransitionItem>();
            Dictionary<string, string> previous = new Dictionary<string, string>();
            Queue<string> open = new Queue<string>();
            // The start gets a null predecessor, which marks it as visited and stops the path
            // rebuild below.
            previous[fromState] = null;
            open.Enqueue(fromState);

            while (open.Count > 0)
            {
                string current = open.Dequeue();
                // If fromState equals toState, the result is an empty array rather than null.
                if (current == toState)
                {
                    List<AutoAnimationItem> chain = new List<AutoAnimationItem>();
                    // Walks predecessors back to the start, inserting at the front so the chain
                    // runs from fromState onward. Example: for A to B to C, previous[C] is B and
                    // previous[B] is A, so the chain is [A→B item, B→C item].
                    for (string step = current; previous[step] != null; step = previous[step])
                        chain.Insert(0, reachedBy[step]);
                    return chain.ToArray();
                }

                AutoAnimationState state = GetState(current);
                // A target that has no state of its own can still end the search when it is
                // toState, but no path continues past it.
                if (state == null)
                    continue;

                foreach (AutoAnimationTransitionItem transition in state.transitions)
                {
                    // Each state is queued once, the first time it is reached. Breadth-first order
                    // makes that path the one with the fewest transitions, with ties going to
                    // transitions listed earlier.
                    if (!previous.ContainsKey(transition.targetState))
                    {
                        previous[transition.targetState] = current;
                        reachedBy[transition.targetState] = transition;
                        open.Enqueue(transition.targetState);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an independent copy, so objects sharing a config do not share animation items.
        /// </summary>
        public AutoAnimationConfig Copy()
        {
            AutoAnimationConfig copy = (AutoAnimationConfig)ScriptableObject.CreateInstance(typeof(AutoAnimationConfig));
            copy.name = name;
            // Each state is copied through AutoAnimationState.Copy, which copies its items, so
            // changing the copy's items leaves this config untouched.
            copy.states = states.Select(state => state.Copy()).ToList();
            return copy;
        }

        /// <summary>
        /// Adds the states and animations of another config; those known already take its settings.
        /// </summary>
        public void Merge(AutoAnimationConfig other)
        {
            foreach (AutoAnimationState otherState in other.states)
            {
                AutoAnimationState state = GetState(otherState.name);
                if (state != null)
                    state.Merge(otherState);
                else
                    states.Add(otherState.Copy());
            }
        }

        public void UpdateTime(float deltaTime)
        {
            foreach (AutoAnimationState state in states)
            {
                // Every item ticks, not only the items of one state.
                foreach (AutoAnimationItem item in state.Animations)
                    item.UpdateTime(deltaTime);
            }
        }
    }
}
