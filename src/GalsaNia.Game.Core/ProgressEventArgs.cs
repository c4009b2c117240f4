/*
 * Event data carrying one progress value as a double, which can also be changed after creation.
 */
using System;

namespace GalsaNia.Game.Core
{
    public class ProgressEventArgs : EventArgs
    {
        public double Progress { get; set; }

        public ProgressEventArgs(double progress)
        {
            Progress = progress;
        }
    }
}
