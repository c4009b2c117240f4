/*
 * Plays an intermediate animation, chosen by the previous animation's playback time, when moving
 * between animation tree nodes. Each entry maps a reference time or time range to an optional
 * animation. The code needs this call order: IsTransitionPossible, then BeginTransition to pick
 * and start the matching entry, then polling IsTransitionComplete, then EndTransition to start the
 * next node at the entry's follow-up time. While an entry is active, time, weight, enabled and
 * playing calls are forwarded to its animation; otherwise they do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects.Animation
{
    public class AnimationTransitionSet : IAnimationTransition
    {
        /// <summary>
        /// Entry chosen by BeginTransition; null when no transition is running.
        /// </summary>
        private TransitionEntry _currentTransition = null;
        private List<TransitionEntry> _transitionSet = new List<TransitionEntry>();

        public class TransitionEntry
        {
            public IAnimationTreeNode Animation;
            /// <summary>
            /// Start time given to the entry's animation on BeginTransition; both AddTransition
            /// overloads set it to 0.
            /// </summary>
            public float TransitionStartTime;
            public float MinReferenceTime;
            public float MaxReferenceTime;
            /// <summary>
            /// Time the next node starts from on EndTransition; AddTransition also sets it to 0.
            /// </summary>
            public float FollowUpStartTime;

            public TransitionEntry(IAnimationTreeNode animation, float minReferenceTime, float maxReferenceTime, float transitionStartTime, float followUpStartTime)
            {
                this.Animation = animation;
                this.MinReferenceTime = minReferenceTime;
                this.MaxReferenceTime = maxReferenceTime;
                this.TransitionStartTime = transitionStartTime;
                this.FollowUpStartTime = followUpStartTime;
            }

            /// <summary>
            /// Used for logging: the animation reference for a leaf, the node's type name for any
            /// other node, or "NONE" for an entry with no animation.
            /// </summary>
            public String AnimationName
            {
                get
                {
                    if(Animation != null)
                    {
                        if(Animation is AnimationTreeLeaf)
                        {
                            return (Animation as AnimationTreeLeaf).AnimationRef;
                        }
                        else
                        {
                            return Animation.GetType().ToString();
                        }
                    }
                    else
                    {
                        return "NONE";
                    }
                }
            }
        }

        public AnimationTransitionSet(UnityEngine.Animation anim)
            : base(anim)
        { }

        /// <summary>
        /// A single reference time is stored as a zero-width range.
        /// </summary>
        public void AddTransition(IAnimationTreeNode animation, float referenceTime)
        {
            _transitionSet.Add(new TransitionEntry(animation, referenceTime, referenceTime, 0.0f, 0.0f));
        }

        public void AddTransition(IAnimationTreeNode animation, float minReferenceTime, float maxReferenceTime)
        {
            _transitionSet.Add(new TransitionEntry(animation, minReferenceTime, maxReferenceTime, 0.0f, 0.0f));
        }

        /// <summary>
        /// Matches entries whose range overlaps the last frame's window, from referenceTime minus
        /// deltaTime up to referenceTime, so a reference time crossed between frames still counts.
        /// The first match in insertion order wins. E.g. at time 1.0 with deltaTime 0.02 the window
        /// is 0.98 to 1.0, so an entry at 0.99 or one spanning 1.0 to 1.5 matches, while an entry
        /// at 1.01 does not.
        /// </summary>
        private TransitionEntry FindMatchingTransition(float referenceTime)
        {
            float rangeMin = referenceTime - UnityEngine.Time.deltaTime;
            float rangeMax = referenceTime;

            foreach (TransitionEntry entry in _transitionSet)
            {
                if (entry.MaxReferenceTime >= rangeMin && entry.MinReferenceTime <= rangeMax)
                {
                    return entry;
                }
            }
            return null;
        }

        public override bool IsTransitionPossible(IAnimationTreeNode prev)
        {
            if (FindMatchingTransition(prev.GetCurrentTime()) != null)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Returns false before any transition starts. An entry with no animation completes at
        /// once; other entries complete once their animation stops playing.
        /// </summary>
        public override bool IsTransitionComplete()
        {
            if (_currentTransition == null)
            {
                return false;
            }

            if (_currentTransition.Animation == null)
            {
                return true;
            }

            return !_currentTransition.Animation.IsPlaying();
        }

        /// <summary>
        /// Needs a matching entry at the current time, which IsTransitionPossible checks, because
        /// the result is used without a null check. The animation is moved to TransitionStartTime
        /// before it is enabled.
        /// </summary>
        public override void BeginTransition(IAnimationTreeNode current)
        {
            _currentTransition = FindMatchingTransition(current.GetCurrentTime());
            UnityEngine.Debug.Log("Start Transition " + _currentTransition.AnimationName);
            if (_currentTransition.Animation != null)
            {
                _currentTransition.Animation.SetCurrentTime(_currentTransition.TransitionStartTime);
                _currentTransition.Animation.SetEnabled(true);
            }
        }

        /// <summary>
        /// Needs an active transition. Sets the next node's time before disabling the entry's
        /// animation, then clears the entry so IsTransitionComplete reports false again.
        /// </summary>
        public override void EndTransition(IAnimationTreeNode next)
        {
            UnityEngine.Debug.Log("End Transition " + _currentTransition.AnimationName);
            next.SetCurrentTime(_currentTransition.FollowUpStartTime);

            if (_currentTransition.Animation != null)
            {
                _currentTransition.Animation.SetEnabled(false);
            }

            _currentTransition = null;
        }

        /// <summary>
        /// Returns 0 when no transition or animation is active. SetCurrentTime, the weight methods,
        /// SetEnabled and IsPlaying below follow the same forwarding rule.
        /// </summary>
        public override float GetCurrentTime()
        {
            if (_currentTransition != null && _currentTransition.Animation != null)
            {
                return _currentTransition.Animation.GetCurrentTime();
            }

            return 0.0f;
        }

        public override void SetCurrentTime(float time)
        {
            if (_currentTransition != null && _currentTransition.Animation != null)
            {
                _currentTransition.Animation.SetCurrentTime(time);
            }
        }

        public override void AddWeight(float parentWeight)
        {
            if (_currentTransition != null && _currentTransition.Animation != null)
            {
                _currentTransition.Animation.AddWeight(parentWeight);
            }
        }

        public override void ClearWeight()
        {
            if (_currentTransition != null && _currentTransition.Animation != null)
            {
                _currentTransition.Animation.ClearWeight();
            }
        }

        public override void SetEnabled(bool enabled)
        {
            if (_currentTransition != null && _currentTransition.Animation != null)
            {
                _currentTransition.Animation.SetEnabled(enabled);
            }
        }

        public override bool IsPlaying()
        {
            if (_currentTransition != null && _currentTransition.Animation != null)
            {
                return _currentTransition.Animation.IsPlaying();
            }

            return false;
        }
    }
}
