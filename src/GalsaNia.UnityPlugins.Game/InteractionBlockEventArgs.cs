using System;

namespace GalsaNia.UnityPlugins.Game
{
    /// <summary>
    /// Raised by the UnityGameControl when the set of operations blocking the interaction changes.
    /// </summary>
    public class InteractionBlockEventArgs : EventArgs
    {
        public BlockOperations PrevFlags { get; private set; }
        public BlockOperations Flags { get; private set; }

        public InteractionBlockEventArgs(BlockOperations prevFlags, BlockOperations flags)
        {
            PrevFlags = prevFlags;
            Flags = flags;
        }

        public bool MayInteract()
        {
            // True only when no operation at all blocks.
            return MayInteract(BlockOperations.None);
        }

        /// <summary>
        /// True if nothing but the ignored operations blocks the interaction.
        /// </summary>
        public bool MayInteract(BlockOperations ignored)
        {
            // If Flags holds only Minigame and Minigame is ignored, the result is true. Any other
            // set bit makes it false.
            return (Flags & ~ignored) == BlockOperations.None;
        }
    }
}
