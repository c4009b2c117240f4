/*
 * Plays the dream image effect for a sequence step and marks the step done when the effect
 * animation finishes. If the current quality does not support the effect, the step is marked done
 * at once. SetApplication must run before Start. Skip does nothing.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityDreamFXAction : DreamFXAction, IUnityAction
    {
        AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            if (_application.EffectManager.IsEffectSupportedByQuality<DreamEffect>(_application.QualityManager.CurrentQuality))
                _application.EffectManager.PlayEffectAnimation<DreamEffect>(_dreamEffectParameters, TweenDuration, AnimationFinished);
            else
                Done = true;
        }

        public override void Skip()
        {
        }

        void AnimationFinished()
        {
            Done = true;
        }
    }
}
