using System;

namespace GalsaNia.Game.Core.Util.EventArguments
{
    /// <summary>
    /// General class for events which have a value
    /// </summary>
    /// <typeparam name="T">Contained Type</typeparam>
    public class ItemEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Fixed at construction. A reference-type value can still change internally.
        /// </summary>
        private readonly T _value;

        public ItemEventArgs(T value)
        {
            this._value = value;
        }

        /// <summary>
        /// Gets value.
        /// </summary>
        public T Value
        {
            get
            {
                return this._value;
            }
        }
    }
}
