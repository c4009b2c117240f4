/*
 * Method-only attribute that holds a kind and a message. Both are set once by the constructor and
 * are read-only afterwards through private setters.
 */
using System;

namespace GalsaNia.Game.Core.Scripting
{
    [AttributeUsage(AttributeTargets.Method)]
    public class StateChartDeprecatedAttribute : Attribute
    {
        public string Kind { get; private set; }
        public string Message { get; private set; }

        public StateChartDeprecatedAttribute(string kind, string message)
        {
            Kind = kind;
            Message = message;
        }
    }
}
