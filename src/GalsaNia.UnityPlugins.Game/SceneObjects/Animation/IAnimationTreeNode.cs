/*
 * Abstract base of the animation tree's nodes: it keeps the Unity Animation component it is given
 * for subclasses, which define time, weight, enabling and playing state.
 */
namespace GalsaNia.UnityPlugins.Game.SceneObjects.Animation
{
    public abstract class IAnimationTreeNode
    {
        protected UnityEngine.Animation _anim;

        public IAnimationTreeNode(UnityEngine.Animation anim)
        {
            _anim = anim;
        }

        public abstract float GetCurrentTime();

        public abstract void SetCurrentTime(float time);

        public abstract void AddWeight(float parentWeight);

        public abstract void ClearWeight();

        public abstract void SetEnabled(bool enabled);

        public abstract bool IsPlaying();
    }
}
