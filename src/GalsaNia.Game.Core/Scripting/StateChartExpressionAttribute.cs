/*
 * Method-only attribute that pairs a kind with an expression string. Both values are fixed by the
 * constructor, because the property setters are private.
 */
using System;

namespace GalsaNia.Game.Core.Scripting
{
    [AttributeUsage(AttributeTargets.Method)]
    public class StateChartExpressionAttribute : Attribute
    {
        public string Kind { get; private set; }
        public string Expression { get; private set; }

        public StateChartExpressionAttribute(string kind, string expression)
        {
            Kind = kind;
            Expression = expression;
        }
    }
}
