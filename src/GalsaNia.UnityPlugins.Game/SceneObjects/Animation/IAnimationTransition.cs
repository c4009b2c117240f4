/*
 * Abstract tree node that also acts as a transition, declaring whether it may follow a given node,
 * when it has finished, and hooks for its begin and end.
 */
namespace GalsaNia.UnityPlugins.Game.SceneObjects.Animation
{
    public abstract class IAnimationTransition : IAnimationTreeNode
    {
        public IAnimationTransition(UnityEngine.Animation anim)
            : base(anim)
        { }

        public abstract bool IsTransitionPossible(IAnimationTreeNode prev);

        public abstract bool IsTransitionComplete();

        public abstract void BeginTransition(IAnimationTreeNode current);

        public abstract void EndTransition(IAnimationTreeNode next);
    }
}
