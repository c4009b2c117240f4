using System;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.Overrides
{
    /// <summary>
    /// Camera override provider.
    /// </summary>
    /// <typeparam name="T">Type of the provided override.</typeparam>
    public interface IOverrideProvider<T>
    {
        /// <summary>
        /// gets the override of the provider.
        /// </summary>
        /// <returns>Camera override.</returns>
        T GetOverride();
    }
}
