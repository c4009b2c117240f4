/*
 * Event data carrying a before value and an after value of any type, fixed at construction and
 * exposed through get-only properties.
 */
using System;

namespace GalsaNia.Game.Core.Util.EventArguments
{
    public class ItemChangedEventArgs< T > : EventArgs
    {
        private readonly T _oldValue;
        private readonly T _newValue;

        public ItemChangedEventArgs(T oldValue, T newValue)
        {
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public T OldValue { get { return _oldValue; } }

        public T NewValue { get { return _newValue; } }
    }
}
