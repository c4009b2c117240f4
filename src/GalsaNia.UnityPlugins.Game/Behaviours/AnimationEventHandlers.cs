using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    /// <summary>
    /// Raised when an animation event has been set.
    /// </summary>
    public delegate void AnimationEventSetEventHandler(GameObject gameObject, string eventName);

    /// <summary>
    /// Raised when an animation has started.
    /// </summary>
    public delegate void AnimationStartedEventHanlder(GameObject gameObject, AbstractAnimationProvider sender, string animationName);

    /// <summary>
    /// Raised when no animation is active anymore.
    /// </summary>
    public delegate void NoActiveAnimationEventHandler(AbstractAnimationProvider sender);

    /// <summary>
    /// Raised when the visual state has changed.
    /// </summary>
    public delegate void VisualStateChangedEventHandler(AbstractAnimationProvider sender, string newState);
}
