using UnityEngine;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
  /// <summary>
  /// This is a depth of field effect script.
  /// </summary>
  public class UnityDepthOfFieldFXAction : DepthOfFieldFXAction, IUnityAction
  {
    private AbstractGameApplication _application;

    /// <summary>
    /// Must be called before Start, which dereferences the application without a null check.
    /// </summary>
    public void SetApplication(AbstractGameApplication application)
    {
      _application = application;
    }

    /// <summary>
    /// Gets invoked when this sequence action gets executed.
    /// </summary>
    protected override void Start()
    {
      var currentQuality = _application.QualityManager.CurrentQuality;
      // When the current quality does not support the effect, the action finishes at once so the
      // sequence does not wait.
      if (_application.EffectManager.IsEffectSupportedByQuality<DepthOfFieldScatter>(currentQuality))
        _application.EffectManager.PlayEffectAnimation<DepthOfFieldScatter>(
          _depthOfFieldEffectParameters, 
          TweenDuration, 
          AnimationFinished
        );
      else
        Done = true;
    }

    /// <summary>
    /// Gets invoked when this sequence action gets skipped.
    /// </summary>
    public override void Skip()
    {
    }

    /// <summary>
    /// Gets invoked when the DepthOfField animation is done.
    /// </summary>
    private void AnimationFinished()
    {
      Debug.Log("Depth of Field animation finished.");
      // Done is only set from this callback, so the action stays running until the animation ends.
      Done = true;
    }
  }
}
