using System;

namespace GalsaNia.UnityPlugins.Game.Savegame {

    /// <summary>
    /// Event object for EventHandler progress meters.
    /// </summary>
    public class SavegameLoadOperationEventArgs : EventArgs {

        /// <summary>
        /// Get the operation result value.
        /// </summary>
        public LoadOperationResult Result { get; private set; }

        /// <summary>
        /// Create a new object.
        /// </summary>
        /// <param name="result">The result value.</param>
        public SavegameLoadOperationEventArgs(LoadOperationResult result) {
            // Fixed at construction; the private setter keeps handlers from changing it.
            Result = result;
        }
    }
}
