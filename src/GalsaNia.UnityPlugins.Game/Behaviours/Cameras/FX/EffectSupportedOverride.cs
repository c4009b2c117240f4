namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX
{
    /// <summary>
    /// Overrides whether an image effect counts as supported.
    /// </summary>
    public enum EffectSupportedOverride
    {
        /// <summary>
        /// Leaves the decision to the effect's own default flag.
        /// </summary>
        Default,
        Supported,
        NotSupported
    }
}
