/*
 * Method-only attribute that stores a function name, a doc string and parameter descriptions,
 * exposed through getter methods that return the values exactly as they were passed.
 */
using System;

namespace GalsaNia.StateChart.Engine.LuaDataBinding
{
    /// <summary>
    /// 标记要注册到LuaVM的函数, 见 LuaBinding.RegisterLuaFunctions
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class LuaFunctionAttribute : Attribute
    {
        private string _funcName;
        private string _funcDoc;
        private string[] _funcParams;

        /// <summary>
        /// Because funcParams is a params array, leaving the parameters out yields an empty array,
        /// not null. Passing null explicitly stores null.
        /// </summary>
        public LuaFunctionAttribute(string funcName, string funcDoc, params string[] funcParams)
        {
            _funcName = funcName;
            _funcDoc = funcDoc;
            _funcParams = funcParams;
        }

        public string getFuncName()
        {
            return _funcName;
        }

        public string getFuncDoc()
        {
            return _funcDoc;
        }

        public string[] getFuncParams()
        {
            return _funcParams;
        }
    }
}
