namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    /// <summary>
    /// Platform groups.
    /// </summary>
    public enum PlatformTagType
    {
        /// <summary>
        /// Explicit values keep the numbers stable if members are reordered.
        /// </summary>
        Standalone = 0,
        Consoles = 1
    }
}
