/*
 * Wraps one named clip of a Unity Animation as a tree node, forwarding time, weight, enabled and
 * play queries to the AnimationState under AnimationRef.
 */
namespace GalsaNia.UnityPlugins.Game.SceneObjects.Animation
{
    public class AnimationTreeLeaf : IAnimationTreeNode
    {
        public string AnimationRef;

        public AnimationTreeLeaf(string animationRef, UnityEngine.Animation anim) : base(anim)
        {
            AnimationRef = animationRef;
        }

        public override float GetCurrentTime()
        {
            // While playing, time is wrapped into one clip length, so 5.5 on a 2-second clip gives
            // 1.5. A stopped clip reports its full length.
            if(_anim.IsPlaying(AnimationRef))
                return _anim[AnimationRef].time % _anim[AnimationRef].length;
            else
                return _anim[AnimationRef].length;
        }

        public override void AddWeight(float parentWeight)
        {
            // Weights accumulate, so ClearWeight must run before a new round of AddWeight calls or
            // old contributions remain.
            _anim[AnimationRef].weight += parentWeight;
        }

        public override void ClearWeight()
        {
            _anim[AnimationRef].weight = 0;
        }

        public override void SetCurrentTime(float time)
        {
            _anim[AnimationRef].time = time;
        }

        public override void SetEnabled(bool enabled)
        {
            _anim[AnimationRef].enabled = enabled;
        }
        
        public override bool IsPlaying()
        {
            return _anim.IsPlaying(AnimationRef);
        }
    }
}
