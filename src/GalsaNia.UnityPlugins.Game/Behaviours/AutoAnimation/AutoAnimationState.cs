/*
 * Keeps a state's animations in three lists and exposes them together in the order specials,
 * idles, transitions. Random play draws only from specials and idles that allow random playback,
 * weighted by PlayChance; while another animation is pending, only abortable ones qualify. Copy
 * and Merge duplicate items with CopyItem, which keeps each item's runtime type and copies its
 * identity fields before ApplySettings copies the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation
{
    /// <summary>
    /// A visual state: its special, idle and transition animations.
    /// </summary>
    [Serializable]
    public class AutoAnimationState
    {
        public string name;
        public List<AutoAnimationItem> specials = new List<AutoAnimationItem>();
        public List<AutoAnimationIdleItem> idles = new List<AutoAnimationIdleItem>();
        public List<AutoAnimationTransitionItem> transitions = new List<AutoAnimationTransitionItem>();

        public List<AutoAnimationItem> Specials { get { return specials; } }
        public List<AutoAnimationIdleItem> Idles { get { return idles; } }
        public List<AutoAnimationTransitionItem> Transitions { get { return transitions; } }

        /// <summary>
        /// Gets all animations of this state.
        /// </summary>
        public IEnumerable<AutoAnimationItem> Animations
        {
            // Concat is evaluated lazily, so the result reflects the lists as they are when it is
            // enumerated.
            get { return specials.Concat(idles.Cast<AutoAnimationItem>()).Concat(transitions.Cast<AutoAnimationItem>()); }
        }

        public AutoAnimationItem GetAnimation(string animationName)
        {
            foreach (AutoAnimationItem item in Animations)
            {
                // The first item with the exact name wins, searching specials, then idles, then
                // transitions.
                if (item.name == animationName)
                    return item;
            }
            return null;
        }

        public bool HasAnimation(string animationName)
        {
            return GetAnimation(animationName) != null;
        }

        /// <summary>
        /// Gets whether an animation may be played randomly now; while an animation is pending only abortable ones may.
        /// </summary>
        public bool HasRandomAnimation(bool animationPending)
        {
            return GetRandomCandidates(animationPending).Any();
        }

        /// <summary>
        /// Picks one of the random animations, weighted by their play chance.
        /// </summary>
        public AutoAnimationItem GetRandomAnimation(bool animationPending)
        {
            List<AutoAnimationItem> candidates = GetRandomCandidates(animationPending).ToList();
            if (candidates.Count == 0)
                return null;

            float total = candidates.Sum(item => item.PlayChance);
            // When the candidates' chances do not add up to more than zero, every candidate is
            // equally likely.
            if (total <= 0f)
                return candidates[UnityEngine.Random.Range(0, candidates.Count)];

            // Example: chances of 1 and 3 give a total of 4. A random value of 0.5 gives a pick of
            // 2, which stays above 0 after the first item (2 - 1 = 1) and drops to -2 after the
            // second, so the second item is chosen; overall it is three times as likely as the
            // first.
            float pick = UnityEngine.Random.value * total;
            foreach (AutoAnimationItem item in candidates)
            {
                pick -= item.PlayChance;
                if (pick <= 0f)
                    return item;
            }
            // Only reached if float rounding leaves pick slightly above zero after the last item.
            return candidates[candidates.Count - 1];
        }

        private IEnumerable<AutoAnimationItem> GetRandomCandidates(bool animationPending)
        {
            return specials.Concat(idles.Cast<AutoAnimationItem>())
                .Where(item => item.MayPlayRandomly() && (!animationPending || item.Abortable));
        }

        internal AutoAnimationState Copy()
        {
            AutoAnimationState copy = new AutoAnimationState();
            copy.name = name;
            copy.specials = specials.Select(item => CopyItem(item)).ToList();
            copy.idles = idles.Select(item => CopyItem(item)).ToList();
            copy.transitions = transitions.Select(item => CopyItem(item)).ToList();
            return copy;
        }

        /// <summary>
        /// Takes the animations of another state: known ones take its settings, new ones are added.
        /// </summary>
        internal void Merge(AutoAnimationState other)
        {
            MergeItems(specials, other.specials);
            MergeItems(idles, other.idles);
            MergeItems(transitions, other.transitions);
        }

        private static void MergeItems<T>(List<T> items, List<T> others) where T : AutoAnimationItem, new()
        {
            foreach (T other in others)
            {
                // Items are matched by exact name. A matching item keeps its identity fields and
                // only takes other's settings through ApplySettings.
                T item = items.Find(i => i.name == other.name);
                if (item != null)
                    item.ApplySettings(other);
                else
                    items.Add(CopyItem(other));
            }
        }

        private static T CopyItem<T>(T item) where T : AutoAnimationItem, new()
        {
            // Creating the copy from the runtime type keeps a subclass intact even when T is the
            // base AutoAnimationItem, as it is for specials.
            T copy = (T)Activator.CreateInstance(item.GetType());
            copy.db_id = item.db_id;
            copy.name = item.name;
            copy.preload = item.preload;
            copy.isLocal = item.isLocal;
            copy.reference = item.reference;
            copy.resourceInfo = item.resourceInfo;
            // The remaining settings come from ApplySettings, the same call Merge uses.
            copy.ApplySettings(item);
            return copy;
        }
    }
}
