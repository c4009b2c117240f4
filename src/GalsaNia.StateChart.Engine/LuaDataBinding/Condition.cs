/*
 * Holds one condition expression as a plain string. Export returns it unchanged, Update replaces
 * it in place, and the identifier is always the fixed tag "Condition".
 */
namespace GalsaNia.StateChart.Engine.LuaDataBinding
{
    /// <summary>
    /// Lua条件表达式, LuaBinding以 "return " + 表达式 求值
    /// </summary>
    public class Condition : ICondition
    {
        public string ConditionString { get; set; }

        public Condition(string condition)
        {
            ConditionString = condition;
        }

        public string ExportToString()
        {
            return ConditionString;
        }

        public string GetIdentifierString()
        {
            return "Condition";
        }

        public void Update(string newCondition)
        {
            ConditionString = newCondition;
        }
    }
}
