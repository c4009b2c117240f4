using System;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems
{
    /// <summary>
    /// Class for AutoHide/AutoShow.
    /// </summary>
    [Serializable]
    public class AutoAnimationTransitionItem : AutoAnimationItem
    {
        /// <summary>
        /// Name of the state to move to.
        /// </summary>
        public string targetState;

        internal override void ApplySettings(AutoAnimationItem autoAnimationItem)
        {
            base.ApplySettings(autoAnimationItem);

            // Base settings are always copied; targetState is taken only from another transition
            // item, otherwise this item keeps its own.
            if (autoAnimationItem is AutoAnimationTransitionItem)
            {
                targetState = (autoAnimationItem as AutoAnimationTransitionItem).targetState;
            }
        }
    }
}
