using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.StateMachine;

namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// Interface for loggers to implement the necessary logging methods.
    /// </summary>
    public interface ISequencePlayerLogger
    {
        /// <summary>
        /// Both calls carry the channel, so a start and a done entry for one sequence can be
        /// matched per channel.
        /// </summary>
        void SequenceStarted(ActionSequence seq, int channel);
        void SequenceDone(ActionSequence seq, int channel);
    }
}
