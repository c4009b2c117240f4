/*
 * Event arguments that carry an item value, handled by the base class, together with an integer
 * index fixed at construction.
 */
using System;

namespace GalsaNia.Game.Core.Util.EventArguments
{
    public class IndexedItemEventArgs<T> : ItemEventArgs<T>
    {
        private readonly int _index;

        public IndexedItemEventArgs(int index, T value)
            : base(value)
        {
            _index = index;
        }

        public int Index
        {
            get { return _index; }
        }
    }
}
