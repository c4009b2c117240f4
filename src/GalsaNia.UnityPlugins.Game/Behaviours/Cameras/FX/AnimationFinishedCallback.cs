namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX
{
    /// <summary>
    /// Callback which get called, when the animation has finished and did not loop;
    /// </summary>
    public delegate void AnimationFinishedCallback();
}
