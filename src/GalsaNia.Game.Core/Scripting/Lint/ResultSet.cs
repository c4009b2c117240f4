using System;
using System.Collections.Generic;

using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core.Scripting.Lint
{
    /// <summary>
    /// Collects lint results and sorts them lazily, only when Results is read after an Add.
    /// </summary>
    public class ResultSet
    {
        /// <summary>
        /// Container for an indivial result
        /// </summary>
        public class Result
            : IComparable
        {
            /// <summary>
            /// Declaration order is the sort order, Unknown first and Error last, so reordering
            /// members changes how results are listed.
            /// </summary>
            public enum TypeEnum
            {
                Unknown,
                Info,
                Warning,
                Error
            }

            /// <summary>
            /// Gets the type of result
            /// </summary>
            public TypeEnum Type { get; private set; }

            /// <summary>
            /// Gets a reference back to the object which generated this result.
            /// </summary>
            /// <remarks>
            /// The lifetime of this type of object may be limited to the time of the Lint pass
            /// that was discovered during.
            /// 
            /// The object could be a LintObject.
            /// Or it could be a StateRepresentation.
            /// Or it could be a Transition.
            /// Or it could be something else, new, and completely unexpected.
            /// </remarks>
            public object Source { get; private set; }

            /// <summary>
            /// Gets an instance id from the state chart which seems to be involved with this result
            /// </summary>
            public InstanceId Owner { get; private set; }

            /// <summary>
            /// Gets a human readable message which attempts to describe the result
            /// </summary>
            public string Message { get; private set; }


            /// <summary>
            /// ctor
            /// </summary>
            public Result(TypeEnum type, object source, InstanceId owner, string message)
            {
                Type = type;
                Source = source;
                Owner = owner;
                Message = message;
            }

            /// <summary>
            /// Compares this result against another to facilitate ordered lists
            /// </summary>
            public int CompareTo(object obj)
            {
                // obj must be a Result. Anything else leaves other null, and the next comparison
                // throws.
                Result other = obj as Result;
                if (this.Type != other.Type)
                    return this.Type.CompareTo(other.Type);
                // Owners are compared by their ToString text using culture-sensitive comparison,
                // so owners with equal text count as the same.
                if (this.Owner.ToString() != other.Owner.ToString())
                    return this.Owner.ToString().CompareTo(other.Owner.ToString());
                if (this.Message != other.Message)
                    return this.Message.CompareTo(other.Message);
                // Source is ignored, so results that differ only in Source compare equal. Because
                // List.Sort is unstable, it may order such results either way.
                return 0;
            }
        }

        /// <summary>
        /// Adds a new result to the result-list
        /// </summary>
        public void Add(Result result)
        {
            _results.Add(result);
            _dirty = true;
        }

        /// <summary>
        /// Gets an enumeration of the results in the result set.
        /// </summary>
        /// <remarks>
        /// If the result list has been adjusted since the last time this method was called,
        /// the list will be re-sorted before the iterator is returned.
        /// </remarks>
        public IEnumerable<Result> Results
        {
            get
            {
                //re-sort if dirty
                if (_dirty)
                    _results.Sort();

                // Returns the live list, not a copy. Calling Add while enumerating it makes the
                // enumerator throw.
                return _results;
            }
        }

        /// <summary>
        /// Queries whether any results exist.
        /// </summary>
        public bool HasResults()
        {
            return _results.Count > 0;
        }


        /// <summary>
        /// underlying result list
        /// </summary>
        private List<Result> _results = new List<Result>();

        /// <summary>
        /// flag set to indicate whether more results have been added, indicating the need to re-sort
        /// </summary>
        private bool _dirty = false;
    }
}
