namespace GalsaNia.UnityPlugins.Game.Savegame
{
    /// <summary>
    /// Parameters to <see cref="LoadOperationResultReceived"/>.
    /// </summary>
    public enum LoadOperationResult
    {
        /// <summary>
        /// Implicit values: Success is 0, so the default value is Success.
        /// </summary>
        Success,
        Failure
    }
}
