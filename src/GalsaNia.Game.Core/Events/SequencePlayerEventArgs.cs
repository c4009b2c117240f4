/*
 * Event argument types that carry the new active or blocking status of the sequence player; each
 * constructor accepts a sender parameter but does not store it.
 */
using System;

namespace GalsaNia.Game.Core.Events
{
    public class SequencePlayerActiveChangedEventArgs : EventArgs
    {
        public bool Active
        {
            get;
            private set;
        }

        public SequencePlayerActiveChangedEventArgs(object sender, bool newStatus)
        {
            this.Active = newStatus;
        }
    }
    public class SequencePlayerBlockingChangedEventArgs : EventArgs
    {
        public bool Blocking
        {
            get;
            private set;
        }
        public SequencePlayerBlockingChangedEventArgs(object sender, bool newStatus)
        {
            this.Blocking = newStatus;
        }

    }
}
