namespace GalsaNia.UnityPlugins.Game.Savegame
{
	/// <summary>
	/// Parameters to <see cref="SaveOperationResultReceived"/>.
	/// </summary>
	public enum SaveOperationResult
	{
		/// <summary>
		/// Implicit values: Success is 0, so the default value is Success.
		/// </summary>
		Success,
		Failed,
	}
}
