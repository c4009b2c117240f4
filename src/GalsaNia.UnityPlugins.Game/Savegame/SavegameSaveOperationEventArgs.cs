using System;

namespace GalsaNia.UnityPlugins.Game.Savegame
{
  /// <summary>
  /// Event args passed through the Savegame.OnSaveOperation event.
  /// </summary>
  public class SavegameSaveOperationEventArgs : EventArgs
  {
    /// <summary>
    /// The associated result.
    /// </summary>
    public SaveOperationResult Result { get; private set; }

    /// <summary>
    /// Initializes a new instance of the SavegameSaveOperationEventArgs class.
    /// </summary>
    /// <param name="result">The associated operation result.</param>
    public SavegameSaveOperationEventArgs(SaveOperationResult result)
    {
      // Result has a private setter, so handlers receive the value fixed at construction and
      // cannot replace it.
      this.Result = result;
    }
  }
}
